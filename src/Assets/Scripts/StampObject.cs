using UnityEngine;

// stamp that falls on its place: from a big scale down to its own, with an effect and a sound at the hit
[System.Serializable]
public class StampObject
{
	public GameObject	refObj;
	public Vector3		beginScale = new Vector3(3.0f, 3.0f, 3.0f);
	public Vector3		endScale = Vector3.one;
	/// <summary>
	/// 0.2 s fall.
	/// </summary>
	public float		stampTime = 200.0f / 1000.0f;
	public EffectManager.FxDescribe	stampFx = new EffectManager.FxDescribe();
	public SoundSystem.SoundDescr	stampSound = new SoundSystem.SoundDescr();

	private float		delayTimeout = -1.0f;
	private float		stampTimeout = -1.0f;

	// stamps after a delay (hidden until then)
	public void Launch(float delay)
	{
		stampTimeout = -1.0f;
		if (delay > 0.0f)
		{
			delayTimeout = delay;
			// Hidden while the delay runs.
			refObj.SetActiveRecursively(false);
		}
		else
		{
			delayTimeout = -1.0f;
			StartStamp();
		}
	}

	public void Update()
	{
		// The delay and the fall run in sequence. The fall starts counting on the frame after the
		// delay ends.
		if (delayTimeout >= 0.0f)
		{
			delayTimeout -= Timer.AbsoluteDelta;
			if (delayTimeout <= 0.0f)
			{
				delayTimeout = -1.0f;
				StartStamp();
			}
		}
		else if (stampTimeout >= 0.0f)
		{
			stampTimeout -= Timer.AbsoluteDelta;
			if (stampTimeout <= 0.0f)
			{
				Stamp();
			}
			else
			{
				// The ratio goes from 1 to 0. For example, 0.05 s left of 0.2 s gives a scale 25%
				// of the way from endScale to beginScale.
				refObj.transform.localScale = Vector3.Lerp(endScale, beginScale, stampTimeout / stampTime);
			}
		}
	}

	// the stamp is at once on its place, without the hit
	public void StampEnd()
	{
		delayTimeout = -1.0f;
		stampTimeout = -1.0f;
		refObj.SetActiveRecursively(true);
		refObj.transform.localScale = endScale;
	}

	// no stamp
	public void ForceReset()
	{
		delayTimeout = -1.0f;
		stampTimeout = -1.0f;
		refObj.SetActiveRecursively(false);
	}

	void StartStamp()
	{
		refObj.SetActiveRecursively(true);
		// A zero stampTime hits at once.
		if (stampTime > 0.0f)
		{
			stampTimeout = stampTime;
			refObj.transform.localScale = beginScale;
		}
		else
		{
			Stamp();
		}
	}

	void Stamp()
	{
		// StampEnd runs first, so the effect appears on a visible object at its final scale.
		StampEnd();
		if (stampFx.prefab != null)
		{
			EffectManager.instance.CreateEffect(stampFx, refObj.transform.position, Vector3.forward);
		}
		if (stampSound.clip != null)
		{
			SoundSystem.instance.PlaySound(stampSound);
		}
	}
}
