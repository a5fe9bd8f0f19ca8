// Part of the stand-in for the Unity engine: Instantiate's clone and the serializer's rules for fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		const int MaxDepth = 7;
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly engineAssembly = typeof(Object).Assembly;
		static readonly Dictionary<Type, bool> serializableTypes = new Dictionary<Type, bool>();
		static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, PropertyInfo[]> copiedProperties = new Dictionary<Type, PropertyInfo[]>();

		public static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The thing you want to instantiate is null.");
			Component srcComp = original as Component;
			GameObject srcRoot = ReferenceEquals(srcComp, null) ? original as GameObject : srcComp.go;
			if (ReferenceEquals(srcRoot, null))
			{
				Object asset = original.CloneAsset();
				asset.name = original.name + "(Clone)";
				return asset;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<Component> pairs = new List<Component>();
			List<GameObject> order = new List<GameObject>();
			GameObject root = CloneTree(srcRoot, null, map, pairs, order);
			root.name = srcRoot.name + "(Clone)";
			foreach (Component src in pairs)
				((Component)map[src]).CopyFrom(src, map);
			Transform rt = root.transform;
			rt.position = place ? position : srcRoot.transform.position;
			rt.rotation = place ? rotation : srcRoot.transform.rotation;

			// the clone is built and wired: now it wakes up like a loaded object
			foreach (GameObject g in order)
			{
				foreach (Component c in g.components.ToArray())
				{
					if (!g.activeSelf || g.destroyed)
						break;
					Engine.Activate(c);
				}
			}
			return ReferenceEquals(srcComp, null) ? (Object)root : map[srcComp];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> pairs, List<GameObject> order)
		{
			GameObject g = new GameObject(src.name, src.activeSelf);
			g.layer = src.layer;
			map[src] = g;
			order.Add(g);
			foreach (Component c in src.components)
			{
				Component n;
				if (c is Transform)
				{
					n = g.transform;
				}
				else
				{
					n = g.NewComponent(c.GetType());
					Behaviour b = c as Behaviour;
					if (!ReferenceEquals(b, null))
						((Behaviour)n).m_enabled = b.m_enabled;
				}
				map[c] = n;
				pairs.Add(c);
			}
			if (!ReferenceEquals(parent, null))
				g.transform.SetParentLocal(parent);
			foreach (Transform child in src.transform.children)
				CloneTree(child.go, g.transform, map, pairs, order);
			return g;
		}

		internal static T Remap<T>(T obj, Dictionary<Object, Object> map) where T : Object
		{
			Object res;
			if (!ReferenceEquals(obj, null) && map.TryGetValue(obj, out res))
				return (T)res;
			return obj;
		}

		// default Component.CopyFrom: serialized fields, and simple public properties of engine classes
		internal static void CopyMembers(Component src, Component dst, Dictionary<Object, Object> map)
		{
			// With seen, a plain object referenced by two fields gets one shared copy in the
			// clone, unlike Unity's serializer, which gives each field its own separate copy.
			Dictionary<object, object> seen = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Type type = src.GetType();
			foreach (FieldInfo f in SerializedFields(type))
				f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, seen, 0));
			if (type.Assembly != engineAssembly)
				return;
			foreach (PropertyInfo p in CopiedProperties(type))
				p.SetValue(dst, CopyValue(p.GetValue(src), p.PropertyType, map, seen, 0));
		}

		// like Unity's serializer: a null serialized field of a [Serializable] class, array or list type gets an empty one
		internal static void FillDefaults(Component c)
		{
			if (c.GetType().Assembly != engineAssembly)
				FillFields(c, 0);
		}

		static void FillFields(object obj, int depth)
		{
			foreach (FieldInfo f in SerializedFields(obj.GetType()))
			{
				object v = f.GetValue(obj);
				if (v == null)
					f.SetValue(obj, MakeDefault(f.FieldType, depth));
				else if (depth < MaxDepth && IsPlainClass(v.GetType()))
					FillFields(v, depth + 1);
				else if (depth < MaxDepth && v is IList && !(v is Object))
					FillElements((IList)v, depth + 1);
			}
		}

		// like Unity's serializer, elements of a serializable class are never null
		static void FillElements(IList list, int depth)
		{
			Type t = list.GetType();
			Type e = t.IsArray ? t.GetElementType() : (t.IsGenericType ? t.GetGenericArguments()[0] : null);
			if (e == null || !IsPlainClass(e))
				return;
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == null)
					list[i] = MakeDefault(e, depth);
				else
					FillFields(list[i], depth);
			}
		}

		static object MakeDefault(Type t, int depth)
		{
			if (depth > MaxDepth || !IsSerializableType(t))
				return null;
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t))
				return Activator.CreateInstance(t);
			// A null string field stays null in this stub, unlike Unity's serializer, which gives
			// it an empty string.
			if (!IsPlainClass(t))
				return null;
			object n = Create(t);
			FillFields(n, depth + 1);
			return n;
		}

		static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, Dictionary<object, object> seen, int depth)
		{
			if (v == null)
				return MakeDefault(declared, depth);
			Object o = v as Object;
			if (!ReferenceEquals(o, null))
				return Remap(o, map);
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || t == typeof(string))
				return v;
			if (t.IsValueType && (t.Assembly == engineAssembly || !HasSerializable(t)))
				return v;
			object res;
			if (seen.TryGetValue(v, out res))
				return res;
			if (t.IsArray)
			{
				Array a = (Array)v;
				Type et = t.GetElementType();
				if (a.Rank != 1 || et.IsPrimitive || et.IsEnum || et == typeof(string))
					return a.Clone();
				Array na = Array.CreateInstance(et, a.Length);
				seen[v] = na;
				for (int i = 0; i < a.Length; i++)
					na.SetValue(CopyValue(a.GetValue(i), et, map, seen, depth), i);
				return na;
			}
			if (IsList(t))
			{
				Type et = t.GetGenericArguments()[0];
				IList nl = (IList)Activator.CreateInstance(t);
				seen[v] = nl;
				foreach (object item in (IList)v)
					nl.Add(CopyValue(item, et, map, seen, depth));
				return nl;
			}
			if (!IsSerializableType(t))
				return v;
			object n = t.IsValueType ? v : Create(t);
			if (!t.IsValueType)
				seen[v] = n;
			FieldInfo[] fields = t.Assembly == engineAssembly ? AllFields(t) : SerializedFields(t);
			foreach (FieldInfo f in fields)
				f.SetValue(n, CopyValue(f.GetValue(v), f.FieldType, map, seen, depth + 1));
			return n;
		}

		static object Create(Type t)
		{
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		// a class (or struct) the serializer writes field by field
		static bool IsPlainClass(Type t)
		{
			return !t.IsArray && !IsList(t) && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && IsSerializableType(t);
		}

		static bool IsSerializableType(Type t)
		{
			bool res;
			lock (serializableTypes)
			{
				if (serializableTypes.TryGetValue(t, out res))
					return res;
			}
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				res = true;
			else if (t.IsArray)
				res = t.GetArrayRank() == 1 && IsElementType(t.GetElementType());
			else if (IsList(t))
				res = IsElementType(t.GetGenericArguments()[0]);
			else if (t.IsInterface || t.IsAbstract || t.IsGenericType || t.IsPointer || typeof(Delegate).IsAssignableFrom(t))
				res = false;
			else if (t.IsValueType && t.Assembly == engineAssembly)
				res = true;
			else
				res = HasSerializable(t) && t.Assembly != typeof(object).Assembly;
			lock (serializableTypes)
				serializableTypes[t] = res;
			return res;
		}

		static bool HasSerializable(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false);
		}

		static bool IsElementType(Type t)
		{
			return !t.IsArray && !IsList(t) && IsSerializableType(t);
		}

		static FieldInfo[] SerializedFields(Type type)
		{
			FieldInfo[] res;
			lock (serializedFields)
			{
				if (serializedFields.TryGetValue(type, out res))
					return res;
			}
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
						continue;
					if (IsSerializableType(f.FieldType))
						list.Add(f);
				}
			}
			res = list.ToArray();
			lock (serializedFields)
				serializedFields[type] = res;
			return res;
		}

		static FieldInfo[] AllFields(Type type)
		{
			List<FieldInfo> list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (!f.IsInitOnly && !f.IsLiteral)
						list.Add(f);
				}
			}
			return list.ToArray();
		}

		static PropertyInfo[] CopiedProperties(Type type)
		{
			PropertyInfo[] res;
			lock (copiedProperties)
			{
				if (copiedProperties.TryGetValue(type, out res))
					return res;
			}
			List<PropertyInfo> list = new List<PropertyInfo>();
			for (Type t = type; t != null && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (PropertyInfo p in t.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
				{
					if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null && IsSimple(p.PropertyType))
						list.Add(p);
				}
			}
			res = list.ToArray();
			lock (copiedProperties)
				copiedProperties[type] = res;
			return res;
		}

		static bool IsSimple(Type t)
		{
			if (t.IsArray)
				return IsSimple(t.GetElementType());
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
		}
	}
}
