// Part of the stand-in for the Unity engine: Keyframe, one key of an AnimationCurve.
namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
	}
}
