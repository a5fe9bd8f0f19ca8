// Part of the stand-in for the Unity engine: the screen, 1024 x 768 pixels.
namespace UnityEngine
{
	public static class Screen
	{
		/// <summary>
		/// A fixed size in this stub; Unity reports the real display's size.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}
}
