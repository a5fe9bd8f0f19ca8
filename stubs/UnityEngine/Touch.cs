// Part of the stand-in for the Unity engine: a finger on the screen (pixels, origin bottom left).
namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;

		public Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.phase = phase;
		}
	}
}
