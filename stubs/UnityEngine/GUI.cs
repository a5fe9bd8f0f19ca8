// Part of the stand-in for the Unity engine: GUI (immediate mode). No OnGUI pass is run and nothing is drawn:
// a button is never clicked.
namespace UnityEngine
{
	public class GUI
	{
		public static bool Button(Rect position, string text) { return false; }

		public static void Label(Rect position, string text)
		{
		}
	}
}
