/*
 * Counts a number on a TextMesh from one value to another over countTimeout seconds, with tick
 * sounds, a pulse and a finishing effect. CounterNumDelayed shows the start value at once through
 * BeginSetup, waits delay seconds, then calls StartCounter and forwards Update from then on.
 * CounterNum.Update drives the animation; when its timer runs out it writes the exact target
 * value, plays the finishing sounds and effect, and disables itself.
 */
using UnityEngine;

[System.Serializable]
public class CounterNumDelayed
{
	public float	delay;
	public CounterNum	counter = new CounterNum();

	private float timeout = -1.0f;

	private int		storedBeg;
	private int		storedEnd;
	
	public void Start(int beg, int end)
	{
		storedBeg = beg;
		storedEnd = end;
		counter.BeginSetup(beg);

		if (delay > 0.0f) {
			timeout = delay;
		} else {
			timeout = -1.0f;
			LaunchCounter();
		}
	}
	
	public void Update()
	{
		if (timeout < 0.0f) {
			counter.Update();
		} else {
			timeout -= Timer.AbsoluteDelta;
			if (timeout <= 0.0f) {
				timeout = -1.0f;
				LaunchCounter();
			}
		}
	}

	void LaunchCounter()
	{
		counter.StartCounter(storedBeg, storedEnd);
	}
}

[System.Serializable]
public class CounterNum
{
	public TextMesh		textRef;
	public string		preText = string.Empty;
	public float		countTimeout = 200.0f / 1000.0f;
	public ScalePulser	pulser = new ScalePulser();

	public float		scaleTime;

	public SoundSystem.SoundDescr	countSound = new SoundSystem.SoundDescr();
	public float		countSoundDelay = 100.0f / 1000.0f;
	public float		countSoundDelayAdd = 50.0f / 1000.0f;

	public EffectManager.FxDescribe	finishFx = new EffectManager.FxDescribe();
	public SoundSystem.SoundDescr	finishSound = new SoundSystem.SoundDescr();

	private int			countTo;
	private int			countFrom;

	private float		time = 0.0f;

	public Vector2		scaleNorm = Vector2.one;
	public Vector2		scaleMax = Vector2.one;
	public float		scaleTimeout = 100.0f / 1000.0f;

	private float		soundTimeLeft = 0;
	private float		soundTimeNext = 0;

	public SoundSystem.SoundDescr sndBeg = new SoundSystem.SoundDescr();
	public SoundSystem.SoundDescr sndEnd = new SoundSystem.SoundDescr();

	private float timeMul = -1.0f;
	public bool IsCounting { get { return enable && (timeMul >= 0.0f); } }

	private bool		enable = false;
	public bool IsEnable { get { return enable; } }

	private bool	havePulser;

	public void StartCounter(int nFrom, int nTo)
	{
		// A call made while a count is running is ignored; a new count can start only after
		// EndCount or ForceHide clears enable.
		if (enable) {
			return;
		}
		enable = true;

		countTo = nTo;
		countFrom = nFrom;

		SetText(countFrom);

		SetupTime(countTimeout);

		havePulser = (pulser.refTransform != null);

		if (sndBeg.clip != null) {
			SoundSystem.instance.PlaySound (sndBeg);
		}
	}
	
	public void ForceHide()
	{
		enable = false;
	}
	
	public void Update()
	{
		if (!enable) {
			return;
		}
		if (havePulser) {
			pulser.Update();
		}
		float mulVal = 0.0f;
		// time falls from countTimeout to 0 and timeMul is 1/countTimeout, so mulVal falls from 1
		// to 0; once time runs out timeMul becomes -1, mulVal stays 0 and the else branch finishes
		// the count.
		if (timeMul >= 0.0f) {
			time -= Timer.AbsoluteDelta;
			if (time <= 0.0f) {
				time = 0.0f;
				timeMul = -1.0f;
			} else {
				mulVal = time * timeMul;
			}
		}
		if (mulVal > 0.0f) {
			// Lerp gives countFrom at mulVal 1 and countTo at 0: counting 0 to 100 over 0.2 s,
			// after 0.05 s mulVal is 0.75 and the text shows 25.
			SetText(Mathf.FloorToInt(Mathf.Lerp((float)countTo, (float)countFrom, mulVal)));
			if (countSound.clip != null) {
				soundTimeLeft -= Timer.AbsoluteDelta;
				if (soundTimeLeft <= 0.0f) {
					// Each tick lengthens the next gap by countSoundDelayAdd, so with the defaults
					// ticks come after 0.1 s, then 0.15 s, then 0.2 s.
					soundTimeNext += countSoundDelayAdd;
					soundTimeLeft = soundTimeNext;
					SoundSystem.instance.PlaySound(countSound);
					if (havePulser) {
						pulser.PulseOne();
					}
				}
			}
		} else {
			EndCount();
		}
	}

	void EndCount()
	{
		SetText(countTo);
		if (finishSound.clip != null) {
			SoundSystem.instance.PlaySound(finishSound);
		}
		if (finishFx.prefab != null) {
			EffectManager.instance.CreateEffect(finishFx, textRef.transform.position, Vector3.forward);
		}
		enable = false;

		if (sndEnd.clip != null) {
			SoundSystem.instance.PlaySound(sndEnd);
		}
	}

	void SetText(int count)
	{
		if (textRef != null) {
			textRef.text = preText + count.ToString();
		}
	}

	void SetupTime(float t)
	{
		if (t > 0.0f) {
			time = t;
			timeMul = 1.0f / t;
		} else {
			// With a zero or negative duration, the first Update pushes time below zero and ends
			// the count at once.
			time = 0.0f;
			timeMul = 0.0f;
		}

		soundTimeNext = countSoundDelay;
		soundTimeLeft = countSoundDelay;
	}

	public void BeginSetup(int begValue)
	{
		SetText(begValue);
	}
}
