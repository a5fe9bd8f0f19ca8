// Part of the stand-in for the Unity engine: Component, the base of everything that sits on a GameObject.
// Instantiate clones a component with CopyFrom below. The default copies, by reflection, the
// serialized fields (public or [SerializeField], not [NonSerialized]; [Serializable] classes, arrays and lists
// deep-copied; Object references into the cloned hierarchy remapped) and, for engine (UnityEngine) classes,
// also their public read/write properties of simple kinds (value types, string, Object, arrays of those),
// declared below Component. A class keeping state in private fields (e.g. Animation's clips and states)
// overrides CopyFrom (call base first) and uses Cloner.Remap(obj, map) for its Object references.
// Engine classes get lifecycle through the internal virtual OnEngine* hooks (MonoBehaviours through messages).
// AddComponent creates a component with its parameterless constructor (Activator.CreateInstance(type, true)).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject go;
		internal int seq;
		internal bool awoken;
		internal bool isOn;
		internal bool started;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }

		public override string name
		{
			get { return go.name; }
			set { go.name = value; }
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }

		public T GetComponent<T>() where T : Component
		{
			return go.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return go.GetComponent(type);
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return go.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return go.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return go.GetComponentsInChildren<T>(includeInactive);
		}

		// lifecycle runs only for enabled behaviours; other components count as enabled
		internal virtual bool IsEnabledFlag()
		{
			return true;
		}

		internal virtual void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			Cloner.CopyMembers(source, this, map);
		}

		internal virtual void OnEngineAwake()
		{
		}

		internal virtual void OnEngineEnable()
		{
		}

		internal virtual void OnEngineDisable()
		{
		}

		// each frame after the Updates and before the LateUpdates, while active and enabled
		internal virtual void OnEngineUpdate()
		{
		}

		internal virtual void OnEngineDestroy()
		{
		}
	}
}
