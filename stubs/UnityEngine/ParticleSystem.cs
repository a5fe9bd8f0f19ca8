// Part of the stand-in for the Unity engine: ParticleSystem (Shuriken). Emits nothing: it plays for its
// duration (then stops unless it loops), starting by itself on activation when playOnAwake (Unity's defaults:
// duration 5 s, looping, playOnAwake).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public float duration = 5f;
		public bool loop = true;
		public bool playOnAwake = true;
		float m_time;
		bool playing;
		bool paused;
		public float time { get { return m_time; } set { m_time = value; } }
		public bool isPlaying { get { return playing && !paused; } }

		public void Play()
		{
			if (!playing) m_time = 0f;
			playing = true;
			paused = false;
		}

		// removes the particles; the time and the playing state stay
		public void Clear()
		{
		}

		// restarts, fast-forwards t seconds and pauses there
		public void Simulate(float t)
		{
			m_time = 0f;
			playing = true;
			paused = false;
			Advance(t);
			if (playing) paused = true;
		}

		void Advance(float dt)
		{
			m_time += dt;
			if (m_time < duration) return;
			if (loop) { m_time = duration > 0f ? m_time % duration : 0f; }
			else
			{
				m_time = duration;
				playing = false;
			}
		}

		internal override void OnEngineEnable() { if (playOnAwake) Play(); }
		internal override void OnEngineUpdate() { if (playing && !paused) Advance(Time.deltaTime); }
	}
}
