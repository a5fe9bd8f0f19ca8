// Part of the stand-in for the Unity engine: Texture2D (holds its size only).
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		public Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}
}
