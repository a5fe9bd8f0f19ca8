// Part of the stand-in for the Unity engine: Input answers what the host fed for this frame.
namespace UnityEngine
{
	public static class Input
	{
		public static int touchCount { get { return Engine.touches.Length; } }

		public static Touch[] touches { get { return (Touch[])Engine.touches.Clone(); } }

		public static bool GetKeyDown(KeyCode key)
		{
			return Engine.keysDown.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Engine.mouseDown.Contains(button);
		}
	}
}
