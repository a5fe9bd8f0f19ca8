/*
 * Spins the camera pose around the world y axis, optionally turning enemy spawn directions too.
 * With a nonzero target speed, the speed eases toward that target and the angle accumulates. With
 * a zero target, the angle eases toward 370 and resets to 0 past 360, finishing the current turn.
 * The total angle, not a per-frame step, rotates both position and rotation about the origin.
 */
using UnityEngine;

public class RotationModifier : TransformMod
{
	float rotationSpeed;
	float rotationSpeedBlend;
	float rotationCurAngle;
	bool rotationEnemyRotate = true;

	public RotationModifier(float rotateSpeed) : base()
	{
		rotationSpeedBlend = rotateSpeed;
	}

	public override void Launch ()
	{
		rotationCurAngle = 0f;
		rotationSpeed = 0f;
		base.Launch();
	}

	public override bool Process (ref Vector3 pos, ref Quaternion rot)
	{
		if(isFinished) {
			return false;
		}
		if(IsRotate == false) {
			return base.Process (ref pos, ref rot);
		}

		if(rotationSpeedBlend == 0) {
			// Easing toward 370 crosses 360 in finite time. For example, 350 with deltaTime 0.02
			// becomes 350 + 20 * 0.06 = 351.2.
			rotationCurAngle = Mathf.Lerp(rotationCurAngle, 370, Time.deltaTime * 3);
			if(rotationCurAngle >= 360) {
				rotationCurAngle = 0;
			}
		} else {
			if(rotationSpeed != rotationSpeedBlend) {
				rotationSpeed = Mathf.Lerp(rotationSpeed, rotationSpeedBlend, Time.deltaTime * 2);
			}
			rotationCurAngle += rotationSpeed * Time.deltaTime;
		}
		if(rotationCurAngle >= 360) {
			rotationCurAngle -= 360;
		} else if(rotationCurAngle < 0) {
			rotationCurAngle += 360;
		}
		Quaternion dRot = Quaternion.identity;
		if(rotationCurAngle != 0) {
			dRot = Quaternion.AngleAxis(rotationCurAngle, Vector3.up);
			rot = dRot * rot;
			pos = dRot * pos;
		}
		if(rotationEnemyRotate) {
			// Every enemy gets the same total rotation each frame, which is identity when the
			// angle is zero.
			for(BaseEnemy e = EnemesManager.instance.enemyRoot; e != null; e = e.next) {
				e.movement.RotateEnemySpawn(dRot);
			}
		}

		return base.Process (ref pos, ref rot);
	}

	public override void Finish ()
	{
		base.Finish ();
	}

	public bool IsRotate
	{
		get
		{
			// IsRotate is false only when the target speed is zero and the angle is exactly zero;
			// Process then passes the pose through unchanged.
			if(rotationSpeedBlend != 0f) {
				return true;
			}
			if(rotationCurAngle != 0) {
				return true;
			}
			return false;
		}
	}
	public float CurAngle
	{
		get
		{
			return rotationCurAngle;
		}
	}

	public void ChangeRotation(float newSpeed, bool doEnemyRotate)
	{
		rotationEnemyRotate = doEnemyRotate;
		rotationSpeedBlend = newSpeed;
		// Resetting the current speed makes a later nonzero target ramp up from zero.
		if(newSpeed == 0) {
			rotationSpeed = 0f;
		}
	}

	public void ForceStop()
	{
		rotationSpeed = 0f;
		rotationSpeedBlend = 0f;
		rotationCurAngle = 0f;
	}
}
