// Part of the stand-in for the Unity engine: the base of every engine object.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		string m_name = "";
		internal bool destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		// Destroy takes effect at the end of the frame (or after the delay, in game time)
		public static void Destroy(Object obj)
		{
			Engine.QueueDestroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			Engine.QueueDestroy(obj, t);
		}

		public static void DestroyObject(Object obj)
		{
			Engine.QueueDestroy(obj, 0f);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, true, position, rotation);
		}

		// live scene objects of the type whose GameObject is active (prefabs excluded)
		public static Object[] FindSceneObjectsOfType(Type type)
		{
			List<Object> res = new List<Object>();
			foreach (GameObject go in Engine.AllObjects)
			{
				if (!go.activeSelf)
					continue;
				if (type.IsAssignableFrom(typeof(GameObject)))
					res.Add(go);
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c))
						res.Add(c);
				}
			}
			return res.ToArray();
		}

		// a shallow copy for assets (Material, Mesh...): arrays are copied, other references shared
		internal Object CloneAsset()
		{
			Object res = (Object)MemberwiseClone();
			res.destroyed = false;
			for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					Array a = f.GetValue(this) as Array;
					if (a != null)
						f.SetValue(res, a.Clone());
				}
			}
			return res;
		}

		internal static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a);
			bool bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}
	}
}
