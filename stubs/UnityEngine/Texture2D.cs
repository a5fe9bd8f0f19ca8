// Part of the stand-in for the Unity engine: Texture2D (type only).
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		public Texture2D()
		{
		}
	}
}
