/*
 * Scales the transform relative to its starting size by a factor taken from the base class's
 * current mode: it rises from zero to baseScale during fade-in, moves in a triangle wave between
 * baseScale and baseScale+loopScale while looping, and shrinks to zero during fade-out.
 */
using UnityEngine;

public class EyeBurn : EffectByActivation
{
	public float baseScale = 1.0f;
	public float loopScale = 0.3f;
	public float loopPeriod = 0.5f;
	private Vector3 originalScale = Vector3.one;
	
	protected override void Awake ()
	{
		base.Awake ();
		originalScale = transform.localScale;
	}
	
	protected override void Update ()
	{
		base.Update ();
		float k = 1.0f;
		switch (curMode)
		{		
		case eMode.fadein:	k = baseScale * Mathf.Clamp01(1.0f - timeleft / inTimeout); break;
		case eMode.loop: 	
			while(time >= loopPeriod) time -= loopPeriod;
			if (time < loopPeriod * 0.5f) k = baseScale + loopScale * (time * 2 / loopPeriod);
			else k = baseScale + loopScale * (2 - time * 2 / loopPeriod);
			break;
		case eMode.fadeout:	k = baseScale * Mathf.Clamp01(timeleft / outTimeout); break;				
		}
		transform.localScale = originalScale * k;		
	}
}
