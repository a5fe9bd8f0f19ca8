/*
 * Moves the camera pose toward a target pose over timeMax seconds of real time, and can run back
 * out again. Each Process call advances time, or rewinds it in reverse mode, then blends the
 * incoming pose toward the target by time/timeMax, snapping to the target once time reaches
 * timeMax. ReturnToOriginal switches to reverse mode, and IsStandIn and IsStandOut report the two
 * end states.
 */
using UnityEngine;

public class ToPosModifier : TransformMod
{
	/**
	 * member variables
	 */
	Vector3 trgPos = Vector3.zero;
	Quaternion trgRot = Quaternion.identity;
	float timeMax = 1f;
	protected bool isReverse = false;
	protected float time = 0f;
	float timemul = 1f;

	public ToPosModifier(Vector3 toPos, Quaternion toRot, float timeout) : base()
	{
		time = 0f;
		ChangeTarget(toPos, toRot, timeout);
	}

	public ToPosModifier(Vector3 toPos, Vector3 toDir, float timeout) : base()
	{
		time = 0f;
		Quaternion toRot = GameUtils.GetRotateByDir(toDir);
		ChangeTarget(toPos, toRot, timeout);
	}
	public bool IsStandIn
	{
		get
		{
			return isReverse == false && time >= timeMax;
		}
	}
	public bool IsStandOut
	{
		get
		{
			return isReverse && time <= 0f;
		}
	}
	public override void Launch ()
	{
		time = 0f;
		base.Launch();
	}

	public override bool Process (ref Vector3 pos, ref Quaternion rot)
	{
		if(isFinished) {
			return false;
		}
		if(isReverse) {
			time -= Timer.RealDelta;
			if(time <= 0f) {
				time = 0f;
				// In reverse mode, reaching zero returns false and leaves the pose untouched.
				return false;
			}
		} else if(time < timeMax) {
			time += Timer.RealDelta;
			if(time >= timeMax) {
				time = timeMax;
			}
		}

		if(time >= timeMax) {
			pos = trgPos;
			rot = trgRot;
		} else {
			// The blend starts from whatever pose arrives this frame, not a stored start pose. For
			// example, with timeMax 2 and time 1, k is 0.5.
			float k = Mathf.Clamp01(time * timemul);
			pos = Vector3.Lerp(pos, trgPos, k);
			rot = Quaternion.Lerp(rot, trgRot, k);
		}
		return base.Process (ref pos, ref rot);
	}
	public override void Finish ()
	{
		base.Finish();
	}
	public void ChangeTarget(Vector3 toPos, Vector3 toDir, float timeout)
	{
		Quaternion toRot = GameUtils.GetRotateByDir(toDir);
		ChangeTarget(toPos, toRot, timeout);
	}
	public void ChangeTarget(Vector3 toPos, Quaternion toRot, float timeout)
	{
		timeMax = timeout;
		trgPos = toPos;
		trgRot = toRot;
		isReverse = false;
		timemul = 1f/timeout;
	}
	public void ReturnToOriginal(float timeout)
	{
		// A zero timeout marks the modifier finished at once. A negative timeout keeps the current
		// timing and only turns it around.
		if(timeout == 0) {
			isFinished = true;
			time = 0f;
		} else if(timeout > 0){
			// Elapsed time is rescaled so the same fraction is kept. For example, time 1 of 2 with
			// a new timeout of 4 becomes 1 * 0.5 * 4 = 2.
			time = Mathf.Clamp(time * timemul * timeout, 0f, timeout);
			timeMax = timeout;
			timemul = 1f/timeout;
		}
		isReverse = true;
	}
}
