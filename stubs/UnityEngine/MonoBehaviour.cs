// Part of the stand-in for the Unity engine: MonoBehaviour, the base of the game's scripts (messages by name).
namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
	}
}
