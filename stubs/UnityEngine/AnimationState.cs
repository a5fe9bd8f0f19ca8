// Part of the stand-in for the Unity engine: AnimationState, the playing state of one clip in an Animation.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationState
	{
		internal Animation owner;
		internal float m_time;
		internal float targetWeight;
		internal float fadeSpeed;
		internal bool fading;
		internal bool stopWhenFadedOut;
		internal List<Transform> mixingTransforms = new List<Transform>();
		AnimationClip m_clip;
		string m_name;
		bool m_enabled;
		public float speed = 1f;
		public float weight;
		public int layer;
		public AnimationBlendMode blendMode;

		internal AnimationState(Animation owner, AnimationClip clip, string name)
		{
			this.owner = owner;
			m_clip = clip;
			m_name = name;
		}

		public string name { get { return m_name; } set { m_name = value; } }
		public AnimationClip clip { get { return m_clip; } }
		public float length { get { return m_clip != null ? m_clip.length : 0f; } }
		public float time { get { return m_time; } set { m_time = value; } }
		public float normalizedTime { get { return length > 0f ? m_time / length : 0f; } set { m_time = value * length; } }

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				m_enabled = value;
				if (!value) fading = false;
			}
		}

		public void AddMixingTransform(Transform mix) { AddMixingTransform(mix, true); }
		/// <summary>
		/// In this stub, recursive is ignored and only mix itself is added, unlike Unity, where
		/// recursive true also mixes the children of mix.
		/// </summary>
		public void AddMixingTransform(Transform mix, bool recursive) { if (!mixingTransforms.Contains(mix)) mixingTransforms.Add(mix); }

		internal void Stop()
		{
			m_enabled = false;
			fading = false;
			m_time = 0f;
			weight = 0f;
		}

		internal void FadeTo(float target, float fadeLength, bool stopWhenFaded)
		{
			targetWeight = target;
			stopWhenFadedOut = stopWhenFaded;
			if (fadeLength <= 0f)
			{
				weight = target;
				fading = false;
				if (stopWhenFaded && target <= 0f) Stop();
				return;
			}
			fading = true;
			fadeSpeed = 1f / fadeLength;
		}

		// one frame of dt seconds while enabled
		internal void Advance(float dt)
		{
			m_time += dt * speed;
			if (fading)
			{
				weight = Mathf.MoveTowards(weight, targetWeight, fadeSpeed * dt);
				if (weight == targetWeight)
				{
					fading = false;
					if (stopWhenFadedOut && targetWeight <= 0f)
					{
						Stop();
						return;
					}
				}
			}
			if ((speed >= 0f && m_time >= length) || (speed < 0f && m_time <= 0f)) Stop();
		}
	}
}
