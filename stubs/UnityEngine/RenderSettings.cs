// Part of the stand-in for the Unity engine: RenderSettings, holding the scene's lighting values.
namespace UnityEngine
{
	public sealed class RenderSettings
	{
		public static readonly Color defaultAmbientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color ambientLight = defaultAmbientLight;
	}
}
