/*
 * Drives a sampled animation's progress from how far a target transform is from a fixed point,
 * using k = (dist - minDist) / (maxDist - minDist) clamped to [0, 1].
 */
using UnityEngine;

public class DistToAniModifier : ManualAniModifier
{
	protected Transform targTransform;
	Vector3 targPos = Vector3.zero;
	float minDist = 600f;
	float maxDist = 1700f;
	float adaptationMinK = 1f;
	float distMultiply = 1f;

	public DistToAniModifier(Transform targetTransform, Vector3 targetPos, float minDistance, float maxDistance) : base()
	{
		targTransform = targetTransform;
		targPos = targetPos;
		minDist = minDistance;
		maxDist = maxDistance;
		adaptationMinK = 1f;
		distMultiply = maxDist - minDist;
		// A zero or negative range uses 10000, so k jumps from 0 to 1 almost immediately past
		// minDist.
		distMultiply = distMultiply > 0 ? 1f / distMultiply : 10000;
	}

	public override bool Process (ref Vector3 pos, ref Quaternion rot)
	{
		if(targTransform != null) {
			Vector3 targVector = targTransform.position - targPos;
			float dist = targVector.magnitude;
			float k = Mathf.Clamp01((dist - minDist) * distMultiply);
			// Only a smaller k is applied, so progress never moves back up. For example, min 600,
			// max 1700 and distance 1150 give k = 0.5.
			if(k < adaptationMinK) {
				adaptationMinK = k;
				SetAniProgress(k);
			}
		}
		return base.Process (ref pos, ref rot);
	}
}
