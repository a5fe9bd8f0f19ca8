// Part of the stand-in for the Unity engine: AudioClip, a named sound of some length (no samples).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float m_length;

		public AudioClip()
		{
		}

		// stand-in only: a clip with its name and length in seconds
		public AudioClip(string name, float length)
		{
			this.name = name;
			m_length = length;
		}

		public float length { get { return m_length; } set { m_length = value; } }
	}
}
