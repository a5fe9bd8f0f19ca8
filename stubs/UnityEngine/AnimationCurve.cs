// Part of the stand-in for the Unity engine: AnimationCurve, evaluated by linear interpolation between keys
// (clamped to the first and last key outside them).
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_keys;
		public AnimationCurve() { m_keys = new Keyframe[0]; }

		public float Evaluate(float time)
		{
			Keyframe[] k = m_keys;
			if (k.Length == 0) return 0f;
			if (time <= k[0].time) return k[0].value;
			if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
			for (int i = 1; i < k.Length; i++)
			{
				if (time <= k[i].time)
				{
					float span = k[i].time - k[i - 1].time;
					float t = span > 0f ? (time - k[i - 1].time) / span : 1f;
					return k[i - 1].value + (k[i].value - k[i - 1].value) * t;
				}
			}
			return k[k.Length - 1].value;
		}
	}
}
