// Part of the stand-in for the Unity engine: AudioClip, a named sound of some length (no samples).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		float m_length;

		public AudioClip()
		{
		}

		/// <summary>
		/// Settable here, unlike Unity, where length is read-only.
		/// </summary>
		public float length { get { return m_length; } set { m_length = value; } }
	}
}
