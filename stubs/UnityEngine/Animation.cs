// Part of the stand-in for the Unity engine: Animation, named clip states whose time runs with the frames.
// No curves move transforms: a state only keeps its time, weight and enabled flag, and stops at the end of
// its clip.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4,
	}

	public class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> states = new List<AnimationState>();
		AnimationClip m_clip;
		public bool playAutomatically = true;
		public AnimationCullingType cullingType = AnimationCullingType.BasedOnRenderers;

		// the default clip; it gets a state of its own name
		public AnimationClip clip
		{
			get { return m_clip; }
			set
			{
				m_clip = value;
				if (value != null && GetState(value.name) == null) states.Add(new AnimationState(this, value, value.name));
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in states) { if (s.enabled) return true; }
				return false;
			}
		}

		public AnimationState this[string name] { get { return GetState(name); } }

		AnimationState GetState(string name)
		{
			foreach (AnimationState s in states) { if (s.name == name) return s; }
			return null;
		}

		public IEnumerator GetEnumerator() { return new List<AnimationState>(states).GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState old = GetState(newName);
			if (old != null) states.Remove(old);
			states.Add(new AnimationState(this, clip, newName));
		}

		public void RemoveClip(AnimationClip clip) { states.RemoveAll(delegate(AnimationState s) { return s.clip == clip; }); }

		public bool IsPlaying(string name)
		{
			AnimationState s = GetState(name);
			return s != null && s.enabled;
		}

		public bool Play() { return Play(PlayMode.StopSameLayer); }

		public bool Play(PlayMode mode)
		{
			if (m_clip == null) return false;
			return Play(m_clip.name, mode);
		}

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		// does not rewind a state that is already playing
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = GetState(animation);
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState s in states) { if (s != state && (mode == PlayMode.StopAll || s.layer == state.layer)) s.Stop(); }
			state.enabled = true;
			state.weight = 1f;
			return true;
		}

		public void CrossFade(string animation, float fadeLength) { CrossFade(animation, fadeLength, PlayMode.StopSameLayer); }

		public void CrossFade(string animation, float fadeLength, PlayMode mode)
		{
			AnimationState state = GetState(animation);
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return;
			}
			foreach (AnimationState s in states)
			{
				if (s != state && s.enabled && (mode == PlayMode.StopAll || s.layer == state.layer)) s.FadeTo(0f, fadeLength, true);
			}
			if (!state.enabled)
			{
				state.enabled = true;
				state.weight = 0f;
			}
			state.FadeTo(1f, fadeLength, false);
		}

		// other states are left as they are
		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = GetState(animation);
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return;
			}
			if (!state.enabled)
			{
				state.enabled = true;
				state.weight = 0f;
			}
			state.FadeTo(targetWeight, fadeLength, false);
		}

		public void Stop() { foreach (AnimationState s in states) s.Stop(); }

		public void Stop(string name)
		{
			AnimationState s = GetState(name);
			if (s != null) s.Stop();
		}

		public void Rewind() { foreach (AnimationState s in states) s.time = 0f; }

		// applies the current state times to the transforms: there are no curves to apply here
		public void Sample()
		{
		}

		internal override void OnEngineEnable() { if (playAutomatically && m_clip != null) Play(); }

		internal override void OnEngineUpdate()
		{
			float dt = Time.deltaTime;
			foreach (AnimationState s in states.ToArray()) { if (s.enabled) s.Advance(dt); }
		}

		// the clone gets fresh states of the same clips, as Unity's serializer keeps only the clip list
		internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
		{
			base.CopyFrom(source, map);
			Animation src = (Animation)source;
			states.Clear();
			foreach (AnimationState s in src.states) states.Add(new AnimationState(this, s.clip, s.name));
		}
	}
}
