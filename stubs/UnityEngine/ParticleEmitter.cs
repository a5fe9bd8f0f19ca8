// Part of the stand-in for the Unity engine: ParticleEmitter (the legacy particles), holding its values.
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		public bool emit = true;
	}
}
