// Part of the stand-in for the Unity engine: Texture (type only).
namespace UnityEngine
{
	public class Texture : Object
	{
	}
}
