// Part of the stand-in for the Unity engine: Light, holding its values.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color = new Color(1f, 1f, 1f, 1f);
		public float intensity = 1f;
	}
}
