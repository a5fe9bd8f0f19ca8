// Part of the stand-in for the Unity engine: Time, in fixed frames of 1/30 s.
namespace UnityEngine
{
	public static class Time
	{
		static float m_timeScale = 1f;
		static bool running;

		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get; private set; }
		public static float time { get; private set; }
		public static float timeSinceLevelLoad { get; private set; }
		public static float realtimeSinceStartup { get; private set; }

		public static float timeScale
		{
			get { return m_timeScale; }
			set
			{
				m_timeScale = value;
				deltaTime = Engine.frameTime * value;
			}
		}

		static Time()
		{
			Reset();
		}

		internal static void Reset()
		{
			running = false;
			m_timeScale = 1f;
			deltaTime = Engine.frameTime;
			smoothDeltaTime = deltaTime;
			time = 0f;
			timeSinceLevelLoad = 0f;
			realtimeSinceStartup = 0f;
		}

		// the first frame is at time 0; each later one a frame step further
		internal static void Advance()
		{
			deltaTime = Engine.frameTime * m_timeScale;
			if (running)
			{
				time += deltaTime;
				timeSinceLevelLoad += deltaTime;
				realtimeSinceStartup += Engine.frameTime;
			}
			running = true;
			smoothDeltaTime = smoothDeltaTime * 0.8f + deltaTime * 0.2f;
		}
	}
}
