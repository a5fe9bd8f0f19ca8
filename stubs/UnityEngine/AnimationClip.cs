// Part of the stand-in for the Unity engine: AnimationClip, a named clip with a length (no curves).
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		float m_length;

		public AnimationClip()
		{
		}

		// stand-in only: a clip with its name and length
		public AnimationClip(string name, float length)
		{
			this.name = name;
			m_length = length;
		}

		// settable in the stand-in (Unity takes it from the curves)
		public float length { get { return m_length; } set { m_length = value; } }
	}
}
