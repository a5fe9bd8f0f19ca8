/*
 * Computes three per-frame deltas from the real clock and sets Time.timeScale from the game pause,
 * a freeze timer and a list of scale entries with ids. Each entry waits out its delay, then
 * multiplies into the scale until its timeout runs out or it is deleted; a negative timeout lasts
 * until DelTimeScale. Update counts delays, timeouts and the freeze down in RealDelta, so they
 * stop while paused, and then reapplies the scale. Each public method that changes these values
 * reapplies the scale at once.
 */
using UnityEngine;
using System.Collections.Generic;

// Game time: frame deltas and the time scales (slowmo, stops) by id; runs before the other scripts.
public class Timer : MonoBehaviour
{
	[System.Serializable]
	public class SlowmoData
	{
		public float delay = 0.0f;		// sec before the scale starts
		public float timeout = -1.0f;	// sec of the scale, -1 - till deleted
		public float scale = 1.0f;

		public SlowmoData()
		{
		}

		public SlowmoData(float delayVal, float timeoutVal, float scaleVal)
		{
			delay = delayVal;
			timeout = timeoutVal;
			scale = scaleVal;
		}
	}

	private class TimeScaleItem
	{
		public int id;
		public float delay;
		public float timeout;
		public float scale;
	}

	private static Timer _singleton;
	private static float delta;
	private static float realDelta;
	private static float absoluteDelta;
	private static bool gamePause;

	private List<TimeScaleItem> scales = new List<TimeScaleItem>();
	/// <summary>
	/// Ids start at 0 and only grow, so a deleted id is not handed out again.
	/// </summary>
	private int lastId = -1;
	private float freezeTimeleft = -1.0f;
	private float lastRealtime;

	public static Timer instance
	{
		get { return _singleton; }
	}

	// scaled game time of the frame
	public static float Delta
	{
		get { return delta; }
	}

	// unscaled time of the frame, 0 while game paused
	public static float RealDelta
	{
		get { return realDelta; }
	}

	// unscaled time of the frame, always running
	public static float AbsoluteDelta
	{
		get { return absoluteDelta; }
	}

	public static bool GamePause
	{
		get { return gamePause; }
		set
		{
			gamePause = value;
			if (_singleton != null)
				_singleton.ApplyTimeScale();
		}
	}

	// m:ss
	public static string TimeString(int seconds)
	{
		// For example, 125 gives 2:05.
		return (seconds / 60) + ":" + (seconds % 60).ToString("00");
	}

	void Awake()
	{
		_singleton = this;
		delta = 0.0f;
		realDelta = 0.0f;
		absoluteDelta = 0.0f;
		gamePause = false;
		lastRealtime = Time.realtimeSinceStartup;
		ApplyTimeScale();
	}

	void Update()
	{
		float realtime = Time.realtimeSinceStartup;
		absoluteDelta = realtime - lastRealtime;
		lastRealtime = realtime;
		// Pausing zeroes RealDelta, which holds every countdown below.
		realDelta = gamePause ? 0.0f : absoluteDelta;

		if (freezeTimeleft > 0.0f)
		{
			freezeTimeleft -= realDelta;
			if (freezeTimeleft <= 0.0f)
				freezeTimeleft = -1.0f;
		}

		// Walks backward so that RemoveAt does not skip the entry after a removed one.
		for (int i = scales.Count - 1; i >= 0; i--)
		{
			TimeScaleItem item = scales[i];
			if (item.delay > 0.0f)
			{
				item.delay -= realDelta;
				// An entry whose delay just reached zero applies its scale now, but its timeout
				// starts counting on the next frame.
				continue;
			}
			if (item.timeout < 0.0f)
				continue;
			item.timeout -= realDelta;
			if (item.timeout <= 0.0f)
				scales.RemoveAt(i);
		}

		ApplyTimeScale();
		delta = Time.deltaTime;
	}

	public int AddTimeScale(float delay, float timeout, float scale)
	{
		TimeScaleItem item = new TimeScaleItem();
		item.id = ++lastId;
		item.delay = delay;
		item.timeout = timeout;
		item.scale = scale;
		scales.Add(item);
		ApplyTimeScale();
		return item.id;
	}

	public int AddTimeScale(SlowmoData data)
	{
		return AddTimeScale(data.delay, data.timeout, data.scale);
	}

	public void ChangeTimeScale(int id, float timeout, float scale)
	{
		TimeScaleItem item = FindScale(id);
		if (item == null)
			return;
		item.timeout = timeout;
		item.scale = scale;
		ApplyTimeScale();
	}

	public void DelTimeScale(int id)
	{
		TimeScaleItem item = FindScale(id);
		if (item == null)
			return;
		scales.Remove(item);
		ApplyTimeScale();
	}

	public float GetScale(int id)
	{
		TimeScaleItem item = FindScale(id);
		// An unknown id reports the neutral scale 1.
		if (item == null)
			return 1.0f;
		return item.scale;
	}

	public bool HaveTimeScale(int id)
	{
		return FindScale(id) != null;
	}

	// stop the game time for timeout sec, negative - release
	public void FreezeTime(float timeout)
	{
		// Zero or a negative value releases the freeze. While the freeze runs, timeScale is 0
		// whatever the entries say.
		freezeTimeleft = (timeout > 0.0f) ? timeout : -1.0f;
		ApplyTimeScale();
	}

	private TimeScaleItem FindScale(int id)
	{
		foreach (TimeScaleItem item in scales)
		{
			if (item.id == id)
				return item;
		}
		return null;
	}

	private void ApplyTimeScale()
	{
		if (gamePause || freezeTimeleft > 0.0f)
		{
			Time.timeScale = 0.0f;
			return;
		}
		// Active entries multiply together. For example, 0.5 and 0.4 give 0.2, while entries still
		// in their delay are ignored.
		float scale = 1.0f;
		foreach (TimeScaleItem item in scales)
		{
			if (item.delay <= 0.0f)
				scale *= item.scale;
		}
		Time.timeScale = scale;
	}
}
