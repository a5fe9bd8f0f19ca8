/*
 * Strikes enemies one after another, each time picking the eligible enemy nearest the world
 * origin. Update alternates on effectId. With no effect it counts down a delay and then strikes.
 * With an effect active it waits until the effect stops playing or fxTimeout runs out, then
 * deletes the effect and starts the next delay. Update reports completion once the strike count is
 * used up or no target is found.
 */
using UnityEngine;

public class LightingSpell : BaseSpell {
	private int				leftLightingCount;
	private float			leftTimeout = -1f;
	private int				effectId = -1;
	
	public LightingSpell(int spellPower) : base(-1f) {
		// A power of 2 picks medCount, a power above 2 picks hiCount, and any lower power picks
		// loCount.
		leftLightingCount = spellPower <= 2 ? (spellPower == 2 ? MagicManager.instance.lightingParams.medCount : MagicManager.instance.lightingParams.loCount) : MagicManager.instance.lightingParams.hiCount;
		// A zero timeout makes the first strike happen on the first Update.
		leftTimeout = 0f;
	}

	protected override bool Update() {
		if (effectId == -1) {
			if (leftLightingCount <= 0) return true;
			leftTimeout -= Time.deltaTime;
			if (leftTimeout <= 0f) {
				leftLightingCount--;
				BaseEnemy enemy = FindEnemyForSpell();
				if (enemy == null) return true;
				UseSpellOnEnemy(enemy);
			}
		}
		else {
			// controll spellEffect
			bool needClear = false;
			if (!EffectManager.instance.IsPlaying(effectId)) {
				needClear = true;
			}
			if (leftTimeout >= 0f) {
				leftTimeout -= Time.deltaTime;
				if (leftTimeout <= 0f) needClear = true;
			}
			if (needClear) {
				if (effectId != -1) {
					EffectManager.instance.DeleteEffect(effectId);
				}
				effectId = -1;
				leftTimeout = MagicManager.instance.lightingParams.delay;
			}
		}
		return false;
	}

	protected override void ReleaseSpell() {
		if (effectId != -1) {
			EffectManager.instance.DeleteEffect(effectId);
		}
		base.ReleaseSpell();
	}
	
	private BaseEnemy FindEnemyForSpell() {
		int enemyCount = 0;
		int nearestIndex = -1;
		float nearestDist = 100000000f;
		for (BaseEnemy enemy = EnemesManager.instance.enemyRoot; enemy != null; enemy = enemy.next) {
			// An enemy is eligible if it is paused, or if it is alive and vulnerable. nearestIndex
			// holds the 1-based position of the nearest eligible enemy. Enemies with a squared
			// distance of at least 1e8 are never chosen.
			if ((enemy.hits.Hp <= 0f || !enemy.IsVulnerability()) && !enemy.isPaused) continue;
			enemyCount++;
			float dist = enemy.GetPos().sqrMagnitude;
			if (dist >= nearestDist) continue;
			nearestDist = dist;
			nearestIndex = enemyCount;
		}
		if (nearestIndex < 0) return null;
		
		// This pass uses the same test in negated form and walks to that position. For example,
		// eligible A (50), B (20) and C (30) give index 2: A lowers it to 1, then B lowers it to 0
		// and is returned.
		for (BaseEnemy enemy = EnemesManager.instance.enemyRoot; enemy != null; enemy = enemy.next) {
			if (enemy.isPaused || (enemy.hits.Hp > 0f && enemy.IsVulnerability())) {
				if (--nearestIndex <= 0) return enemy;
			}
		}
		return null;
	}
	
	private void UseSpellOnEnemy(BaseEnemy enemy) {
		if (effectId != -1) EffectManager.instance.DeleteEffect(effectId);
		Vector3 fxPos = enemy.GetPos();
		// The y component is zeroed so the effect points horizontally away from the origin.
		Vector3 fxDir = fxPos;
		fxDir.y = 0f;
		fxDir.Normalize();
		effectId = EffectManager.instance.CreateEffect(MagicManager.instance.lightingParams.fx, fxPos, fxDir);
		
		// take enemy damage
		bool usualSpell = true;
		// For a paused enemy with an IceRock under its root bone, the ice is hit instead, and no
		// damage or score is given.
		if (enemy.isPaused) {
			Transform rootBone = enemy.RootBone;
			IceRock ice = rootBone.GetComponentInChildren<IceRock>();
            if (ice != null) {
                ice.Execute(eBaseEventType.hit, null);
                usualSpell = false;
            }
		}
        if (usualSpell) {
            enemy.MakeExternDamage(MagicManager.instance.lightingParams.damage, MagicManager.instance.lightingParams.killType, (int)MagicManager.eSpell.lighting);
            FloatingScoreGui.instance.AddScoreInWorld(enemy.colliderCenter, 50);
        }
		
		// fxTimeout caps how long the effect lives, and Update's active-effect branch counts it
		// down.
		leftTimeout = MagicManager.instance.lightingParams.fxTimeout;
	}
}
