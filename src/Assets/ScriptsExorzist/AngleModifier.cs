/*
 * Tilts the camera rotation by a deflection built from two inputs in [-1, 1], each mapped into a
 * per-axis min/max angle range. ChangeDeflection stores the deflection and Process prefixes it to
 * the incoming rotation each frame. After AutoDestroyByTime, the tilt fades to identity over t
 * seconds of absolute time, and Process then returns false.
 */
using UnityEngine;

public class AngleModifier : TransformMod
{
	float curDeflectionH = 0f;
	float curDeflectionV = 0f;

	Vector2 minDeflectAngle = Vector2.zero;
	Vector2 maxDeflectAngle = Vector2.zero;
	Quaternion curDeflection = Quaternion.identity;

	float autoDestroyTimeout = -1f;
	float autoDestroyTimemul = 1f;

	public AngleModifier(Vector2 minAngle, Vector2 maxAngle) : base()
	{
		minDeflectAngle = minAngle;
		maxDeflectAngle = maxAngle;
	}

	public override void Launch ()
	{
		curDeflection = Quaternion.identity;
		curDeflectionH = 0f;
		curDeflectionV = 0f;

		// Launching cancels any pending fade.
		autoDestroyTimeout = -1f;
		base.Launch();
	}

	public override bool Process (ref Vector3 pos, ref Quaternion rot)
	{
		if(isFinished) {
			return false;
		}
		if(autoDestroyTimeout >= 0f) {
			autoDestroyTimeout -= Timer.AbsoluteDelta;
			if(autoDestroyTimeout <= 0f) {
				autoDestroyTimeout = -1f;
				return false;
			}
			// The weight falls from 1 to 0 as the remaining time shrinks. For example, t = 2 with
			// 0.5 seconds left applies a quarter of the deflection.
			rot = Quaternion.Lerp(Quaternion.identity, curDeflection, autoDestroyTimeout * autoDestroyTimemul) * rot;
		} else {
			rot = curDeflection * rot;
		}

		return base.Process (ref pos, ref rot);
	}
	public override void Finish ()
	{
		base.Finish ();
	}

	public void ChangeDeflection(float hDeflection, float vDeflection)
	{
		curDeflectionH = hDeflection;
		curDeflectionV = vDeflection;
		Vector3 vec = Vector3.zero;
		// An input of -1 gives the minimum angle, 0 the midpoint and 1 the maximum. For example,
		// min -10, max 30 and h = 0.5 gives 20 degrees about y; Mathf.Lerp clamps inputs outside
		// the range.
		vec.y = Mathf.Lerp(minDeflectAngle.x, maxDeflectAngle.x, curDeflectionH * 0.5f + 0.5f);
		vec.z = Mathf.Lerp(minDeflectAngle.y, maxDeflectAngle.y, curDeflectionV * 0.5f + 0.5f);
		curDeflection = Quaternion.Euler(vec);
	}

	public void AutoDestroyByTime(float t)
	{
		autoDestroyTimeout = t;
		autoDestroyTimemul = t > 0 ? 1f/t : 1f;
	}
}
