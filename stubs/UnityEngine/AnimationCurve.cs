// Part of the stand-in for the Unity engine: AnimationCurve. Nothing here gives a curve keys, so it evaluates as
// a curve without keys does: to 0.
using System;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		public float Evaluate(float time)
		{
			return 0f;
		}
	}
}
