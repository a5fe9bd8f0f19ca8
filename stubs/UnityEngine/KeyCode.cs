// Part of the stand-in for the Unity engine: the keys the game and the host use (Unity's values).
namespace UnityEngine
{
	public enum KeyCode
	{
		B = 98,
		K = 107,
		M = 109,
		N = 110
	}
}
