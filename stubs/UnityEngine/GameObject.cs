// Part of the stand-in for the Unity engine: GameObject with Unity 3 activation (the object's own flag).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool isPrefab;
		Transform m_transform;

		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.go = this;
			components.Add(m_transform);
			Engine.Register(this);
		}

		// clone building: no lifecycle until the clone is wired
		internal GameObject(string name, bool active)
		{
			this.name = name;
			activeSelf = active;
			m_transform = new Transform();
			m_transform.go = this;
			components.Add(m_transform);
			Engine.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public bool active
		{
			get { return activeSelf; }
			set
			{
				if (activeSelf == value)
					return;
				activeSelf = value;
				if (destroyed || isPrefab)
					return;
				foreach (Component c in components.ToArray())
				{
					if (activeSelf != value)
						break;
					if (value)
						Engine.Activate(c);
					else
						Engine.Deactivate(c);
				}
			}
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform.ChildrenCopy())
				child.gameObject.SetActiveRecursively(state);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = NewComponent(componentType);
			Cloner.FillDefaults(c);
			if (activeSelf && !isPrefab)
				Engine.Activate(c);
			return c;
		}

		internal Component NewComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.go = this;
			components.Add(c);
			if (!isPrefab)
				Engine.Register(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		// depth first, self included, active objects only
		public T GetComponentInChildren<T>() where T : Component
		{
			return (T)FindInChildren(typeof(T));
		}

		internal Component FindInChildren(Type type)
		{
			if (activeSelf)
			{
				Component c = GetComponent(type);
				if (!ReferenceEquals(c, null))
					return c;
			}
			foreach (Transform child in transform.children)
			{
				Component c = child.gameObject.FindInChildren(type);
				if (!ReferenceEquals(c, null))
					return c;
			}
			return null;
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			List<T> res = new List<T>();
			CollectInChildren<T>(res, includeInactive);
			return res.ToArray();
		}

		void CollectInChildren<T>(List<T> res, bool includeInactive) where T : Component
		{
			if (activeSelf || includeInactive)
			{
				foreach (Component c in components)
				{
					T t = c as T;
					if (!ReferenceEquals(t, null))
						res.Add(t);
				}
			}
			foreach (Transform child in transform.children)
				child.gameObject.CollectInChildren<T>(res, includeInactive);
		}
	}
}
