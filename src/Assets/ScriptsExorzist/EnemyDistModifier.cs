/*
 * Distance-based animation modifier that follows an enemy's model transform and drops the target
 * once the enemy manager no longer holds it.
 */
using UnityEngine;

public class EnemyDistModifier : DistToAniModifier
{
	BaseEnemy targetEnemy;
	public EnemyDistModifier(BaseEnemy targEnemy, Vector3 targetPos, float minDistance, float maxDistance) : base(targEnemy == null ? null : targEnemy.ModelAnim.transform, targetPos, minDistance, maxDistance)
	{
		targetEnemy = targEnemy;
	}
	public override bool Process (ref Vector3 pos, ref Quaternion rot)
	{
		// The target is cleared before the base runs, so it never reads the transform of a removed
		// enemy.
		if(targetEnemy != null && EnemesManager.instance.IsHaveEnemy(targetEnemy) == false) {
			targetEnemy = null;
			targTransform = null;
		}
		return base.Process (ref pos, ref rot);
	}

	public void SetTargetEnemy(BaseEnemy targEnemy)
	{
		targetEnemy = targEnemy;
		if(targetEnemy != null) {
			targTransform = targetEnemy.ModelAnim.transform;
		} else {
			targTransform = null;
		}
	}
}
