/*
 * StartFlash activates the object and starts a countdown of inTimeout plus outTimeout. Alpha rises
 * over the first inTimeout seconds and falls over the last outTimeout seconds, then the object
 * deactivates.
 */
using UnityEngine;

public class SpriteFlash : MonoBehaviour
{
	public float inTimeout = 0;	
	public float outTimeout = 0.5f;
	
	private Renderer refRender;
	private float timeleft = -1;	
	
	private float inTimeMul = 1.0f;
	private float outTimeMul = 1.0f;
	
	void Awake()
	{
		refRender = renderer;
		timeleft = -1;
		// A zero timeout gets a multiplier of 1. With inTimeout 0, the countdown starts at
		// outTimeout, so the fade-in branch is never taken.
		inTimeMul = inTimeout > 0 ? (1.0f / inTimeout) : 1.0f;
		outTimeMul = outTimeout > 0 ? (1.0f / outTimeout) : 1.0f;
	}
	
	void Update()
	{
		if (timeleft >= 0)
		{
			timeleft -= Timer.RealDelta;
			if (timeleft <= 0)
			{
				gameObject.active = false;
			}
			else
			{
				UpdateAlpha();
			}
		}
	}
	
	private void UpdateAlpha()
	{
		float a;
		if (timeleft > outTimeout)
		{
			// With inTimeout 0.2 and outTimeout 0.5, a timeleft of 0.6 gives a = 1 - 0.1 * 5 =
			// 0.5.
			a = Mathf.Clamp01(1.0f - (timeleft - outTimeout)*inTimeMul);
		}
		else
		{
			a =  Mathf.Clamp01(timeleft*outTimeMul);
		}
		Color c = refRender.material.color;
		c.a = a;
		refRender.material.color = c;
	}
	
	public void StartFlash()
	{
		gameObject.active = true;
		timeleft = inTimeout + outTimeout;
		UpdateAlpha();
	}
}
