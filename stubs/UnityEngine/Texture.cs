// Part of the stand-in for the Unity engine: Texture (holds its size only).
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width;
		public int height;
	}
}
