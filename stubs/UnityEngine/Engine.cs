// Part of the stand-in for the Unity engine: the host's frame loop, input feed and world bookkeeping.
// AllObjects lists the live scene GameObjects (not destroyed, not prefabs; active or not). Reset() puts the world,
// the random generator and the engine's statics (OnReset, EngineScreen.cs) back to their first state.
// Host API: Reset, Step, Run, SetTouches, onFrameEnd, Quit/quitRequested, SetExecutionOrder, MarkPrefab (a prefab
// is kept out of the scene and never runs; it is cloned by Instantiate).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static partial class Engine
	{
		public const float frameTime = 1f / 30f;

		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly HashSet<Component> live = new HashSet<Component>();
		static Component[] frameList = new Component[0];
		static bool frameListDirty;
		static int nextSeq;
		static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();

		internal static Touch[] touches = new Touch[0];

		public static event Action onFrameEnd;
		public static bool quitRequested;

		static partial void OnReset();

		static bool inUpdatePass;
		static readonly HashSet<Component> enabledInPass = new HashSet<Component>();

		internal static IEnumerable<GameObject> AllObjects
		{
			get { return objects.ToArray(); }
		}

		// clears the world for a new scene or test: objects (unloaded like a level), time, input, Random's seed
		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (ReferenceEquals(go.transform.m_parent, null))
					DestroyNow(go);
			}
			objects.Clear();
			live.Clear();
			frameList = new Component[0];
			frameListDirty = false;
			pendingDestroy.Clear();
			touches = new Touch[0];
			onFrameEnd = null;
			quitRequested = false;
			Time.Reset();
			Random.ResetSeed();
			ReloadStatics();
			OnReset();
		}

		// one frame of 1/30 s
		public static void Step()
		{
			Time.Advance();
			RunStarts();
			Component[] list = frameList;
			// what is switched on during the pass gets its Update from the next frame on
			enabledInPass.Clear();
			inUpdatePass = true;
			foreach (Component c in list)
			{
				if (c.started && IsRunning(c) && !enabledInPass.Contains(c))
					Send(c, Msg.Update);
			}
			inUpdatePass = false;
			foreach (Component c in list)
			{
				if (IsRunning(c))
					Call(c, Msg.EngineUpdate);
			}
			foreach (Component c in list)
			{
				if (c.started && IsRunning(c) && !enabledInPass.Contains(c))
					Send(c, Msg.LateUpdate);
			}
			ApplyDestroys();
			touches = new Touch[0];
			if (onFrameEnd != null)
				onFrameEnd();
		}

		// runs frames for that many seconds (of frames, whatever the time scale); stops when quit is asked
		public static void Run(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / frameTime - 0.001);
			for (int i = 0; i < frames && !quitRequested; i++)
				Step();
		}

		// the touches seen during the next frame
		public static void SetTouches(params Touch[] list)
		{
			touches = (Touch[])list.Clone();
		}

		public static void Quit()
		{
			quitRequested = true;
		}

		// lower runs first; the type itself, not its subclasses
		public static void SetExecutionOrder(Type type, int order)
		{
			executionOrder[type] = order;
			frameListDirty = true;
		}

		// a prefab: an asset outside the scene; it gets no messages, Instantiate makes live clones of it
		public static void MarkPrefab(GameObject root)
		{
			root.isPrefab = true;
			objects.Remove(root);
			foreach (Component c in root.components)
			{
				if (live.Remove(c))
					frameListDirty = true;
			}
			foreach (Transform child in root.transform.children)
				MarkPrefab(child.go);
		}

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void Register(Component c)
		{
			c.seq = nextSeq++;
			live.Add(c);
			if (Messages.Get(c.GetType()).perFrame)
				frameListDirty = true;
		}

		static bool IsRunning(Component c)
		{
			return !c.destroyed && c.go.activeSelf && c.IsEnabledFlag() && !c.go.isPrefab && c.awoken;
		}

		// Start, once, before the first Update, while active and enabled; objects made in Start start too
		static void RunStarts()
		{
			bool again = true;
			while (again)
			{
				again = false;
				if (frameListDirty)
					RebuildFrameList();
				foreach (Component c in frameList)
				{
					if (!c.started && IsRunning(c))
					{
						c.started = true;
						Send(c, Msg.Start);
					}
				}
				again = frameListDirty;
			}
		}

		static void RebuildFrameList()
		{
			List<Component> list = new List<Component>();
			foreach (Component c in live)
			{
				if (Messages.Get(c.GetType()).perFrame)
					list.Add(c);
			}
			list.Sort(delegate(Component a, Component b)
			{
				int oa = OrderOf(a.GetType());
				int ob = OrderOf(b.GetType());
				if (oa != ob)
					return oa.CompareTo(ob);
				return a.seq.CompareTo(b.seq);
			});
			frameList = list.ToArray();
			frameListDirty = false;
		}

		static int OrderOf(Type t)
		{
			int res;
			return executionOrder.TryGetValue(t, out res) ? res : 0;
		}

		// Awake (once), then OnEnable, when the component's object becomes active
		internal static void Activate(Component c)
		{
			if (c.destroyed || c.go.isPrefab || !c.go.activeSelf)
				return;
			if (!c.awoken)
			{
				c.awoken = true;
				Call(c, Msg.EngineAwake);
				Send(c, Msg.Awake);
			}
			if (!c.isOn && c.IsEnabledFlag() && c.go.activeSelf && !c.destroyed)
			{
				c.isOn = true;
				if (inUpdatePass)
					enabledInPass.Add(c);
				Call(c, Msg.EngineEnable);
				Send(c, Msg.OnEnable);
			}
		}

		internal static void Deactivate(Component c)
		{
			if (!c.isOn)
				return;
			c.isOn = false;
			Call(c, Msg.EngineDisable);
			Send(c, Msg.OnDisable);
		}

		internal static void EnabledChanged(Behaviour b)
		{
			if (b.destroyed || ReferenceEquals(b.go, null) || b.go.isPrefab || !b.awoken || !b.go.activeSelf)
				return;
			if (b.m_enabled)
				Activate(b);
			else
				Deactivate(b);
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed)
				return;
			pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void ApplyDestroys()
		{
			List<Object> due = new List<Object>();
			for (int i = 0; i < pendingDestroy.Count; i++)
			{
				if (pendingDestroy[i].Value <= Time.time + 0.0001f)
				{
					due.Add(pendingDestroy[i].Key);
					pendingDestroy.RemoveAt(i);
					i--;
				}
			}
			foreach (Object o in due)
				DestroyNow(o);
		}

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
				return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (!ReferenceEquals(go, null))
			{
				List<GameObject> tree = new List<GameObject>();
				Collect(go, tree);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components.ToArray())
						Finish(c);
				}
				if (!ReferenceEquals(go.transform.m_parent, null))
					go.transform.m_parent.children.Remove(go.transform);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.components)
					{
						c.destroyed = true;
						live.Remove(c);
					}
					g.destroyed = true;
					objects.Remove(g);
				}
				frameListDirty = true;
			}
			else if (!ReferenceEquals(comp, null))
			{
				if (comp is Transform)
				{
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					return;
				}
				Finish(comp);
				comp.destroyed = true;
				comp.go.components.Remove(comp);
				live.Remove(comp);
				frameListDirty = true;
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void Collect(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.transform.children)
				Collect(child.go, tree);
		}

		static void Finish(Component c)
		{
			if (c.destroyed)
				return;
			Deactivate(c);
			if (c.awoken)
			{
				Call(c, Msg.EngineDestroy);
				Send(c, Msg.OnDestroy);
			}
		}

		// the engine hooks of the engine's own components
		static void Call(Component c, Msg m)
		{
			try
			{
				switch (m)
				{
					case Msg.EngineAwake: c.OnEngineAwake(); break;
					case Msg.EngineEnable: c.OnEngineEnable(); break;
					case Msg.EngineDisable: c.OnEngineDisable(); break;
					case Msg.EngineUpdate: c.OnEngineUpdate(); break;
					case Msg.EngineDestroy: c.OnEngineDestroy(); break;
				}
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		// a game message, found by name; an exception is logged and the frame goes on, as Unity does
		static void Send(Component c, Msg m)
		{
			MethodInfo mi = Messages.Get(c.GetType()).methods[(int)m];
			if (mi == null)
				return;
			try
			{
				mi.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException ?? e);
			}
		}

		static void LogException(Exception e)
		{
			string trace = e.StackTrace ?? "";
			int nl = trace.IndexOf('\n');
			if (nl >= 0)
				trace = trace.Substring(0, nl);
			Debug.LogError(e.GetType().Name + ": " + e.Message + " " + trace.Trim());
		}

		internal enum Msg
		{
			Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
			EngineAwake, EngineEnable, EngineDisable, EngineUpdate, EngineDestroy
		}

		// the messages of a type: private ones and those of base classes included, the most derived one winning
		internal class Messages
		{
			static readonly string[] names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
			static readonly Dictionary<Type, Messages> cache = new Dictionary<Type, Messages>();

			public MethodInfo[] methods = new MethodInfo[names.Length];
			public bool perFrame;

			public static Messages Get(Type type)
			{
				Messages res;
				if (cache.TryGetValue(type, out res))
					return res;
				res = new Messages();
				if (typeof(MonoBehaviour).IsAssignableFrom(type))
				{
					for (int i = 0; i < names.Length; i++)
					{
						for (Type t = type; t != typeof(MonoBehaviour) && res.methods[i] == null; t = t.BaseType)
							res.methods[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					}
					res.perFrame = res.methods[(int)Msg.Start] != null || res.methods[(int)Msg.Update] != null || res.methods[(int)Msg.LateUpdate] != null;
				}
				else
				{
					MethodInfo hook = type.GetMethod("OnEngineUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
					res.perFrame = hook != null && hook.DeclaringType != typeof(Component);
				}
				cache[type] = res;
				return res;
			}
		}
	}
}
