// Part of the stand-in for the Unity engine: Input answers the touches the host fed for this frame; the device has
// no keyboard or mouse, so no key or button is ever down.
namespace UnityEngine
{
	public static class Input
	{
		public static int touchCount { get { return Engine.touches.Length; } }

		public static Touch[] touches { get { return (Touch[])Engine.touches.Clone(); } }

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}
	}
}
