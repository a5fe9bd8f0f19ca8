// Part of the stand-in for the Unity engine: ParticleEmitter (the legacy particles), type only.
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
	}
}
