using UnityEngine;

// one scale pulse: up to scaleMax at once, then back to scaleNorm over pulseTime
[System.Serializable]
public class ScalePulser
{
	public Transform	refTransform;
	public Vector3		scaleNorm = Vector3.one;
	public Vector3		scaleMax = new Vector3(1.2f, 1.2f, 1.2f);
	public float		pulseTime = 100.0f / 1000.0f;

	private float		timeleft = -1.0f;

	public void PulseOne()
	{
		timeleft = pulseTime;
		refTransform.localScale = scaleMax;
	}

	public void Update()
	{
		if (timeleft < 0.0f)
		{
			return;
		}
		timeleft -= Timer.AbsoluteDelta;
		if (timeleft <= 0.0f)
		{
			timeleft = -1.0f;
			refTransform.localScale = scaleNorm;
		}
		else
		{
			refTransform.localScale = Vector3.Lerp(scaleNorm, scaleMax, timeleft / pulseTime);
		}
	}
}
