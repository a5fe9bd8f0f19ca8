// Part of the stand-in for the Unity engine: AudioSource. Plays no sound: after Play (with a clip) it is playing,
// its time runs with the frames (unscaled: sound ignores timeScale) and a clip that does not loop ends after its
// length; Stop or disabling ends it.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1f;
		public float pan;
		public float panLevel = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		float m_time;
		bool playing;
		bool paused;
		public bool isPlaying { get { return playing && !paused; } }
		public float time { get { return m_time; } set { m_time = value; } }

		public void Play()
		{
			if (clip == null) return;
			if (!paused) m_time = 0f;
			playing = true;
			paused = false;
		}

		public void Pause() { if (playing) paused = true; }

		public void Stop()
		{
			playing = false;
			paused = false;
			m_time = 0f;
		}

		internal override void OnEngineEnable() { if (playOnAwake) Play(); }
		internal override void OnEngineDisable() { Stop(); }

		internal override void OnEngineUpdate()
		{
			if (!playing || paused) return;
			if (clip == null)
			{
				Stop();
				return;
			}
			m_time += Engine.frameTime;
			if (m_time >= clip.length)
			{
				if (loop) m_time = clip.length > 0f ? m_time % clip.length : 0f;
				else Stop();
			}
		}
	}
}
