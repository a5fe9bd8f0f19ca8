// Part of the stand-in for the Unity engine: like the editor's domain reload on entering play mode, Reset()
// brings the static fields of the game's assemblies (those that use UnityEngine) back to their first values.
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace UnityEngine
{
	public static partial class Engine
	{
		static void ReloadStatics()
		{
			string self = typeof(Engine).Assembly.GetName().Name;
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (asm.IsDynamic || asm.GetName().Name == self || !UsesEngine(asm, self))
					continue;
				Type[] types;
				try { types = asm.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type t in types)
				{
					if (t == null || t.ContainsGenericParameters)
						continue;
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsLiteral || f.IsInitOnly)
							continue;
						f.SetValue(null, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
					}
					if (t.TypeInitializer != null)
						RunInitializer(t.TypeInitializer);
				}
			}
		}

		// reflection does not run a type initializer twice: call it as code would
		static void RunInitializer(ConstructorInfo cctor)
		{
			DynamicMethod m = new DynamicMethod("reload", null, Type.EmptyTypes, cctor.DeclaringType.Module, true);
			ILGenerator il = m.GetILGenerator();
			il.Emit(OpCodes.Call, cctor);
			il.Emit(OpCodes.Ret);
			((Action)m.CreateDelegate(typeof(Action)))();
		}

		static bool UsesEngine(Assembly asm, string self)
		{
			foreach (AssemblyName n in asm.GetReferencedAssemblies())
			{
				if (n.Name == self)
					return true;
			}
			return false;
		}
	}
}
