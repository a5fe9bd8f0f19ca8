/*
 * Freezes enemies as a ring centred on the world origin spreads outward. After a real-time delay
 * the radius grows each frame, and each living enemy inside it that still carries this spell's
 * reserved enumeration bit is passed to UseSpellOnEnemy, which clears that bit so the enemy is
 * handled at most once.
 */
using UnityEngine;

public class FreezeSpell : BaseSpell {
    private int				enumerationMask;
    private int				effectId = -1;
    private float			wallDelay;
    private float			wallDistance;

    public FreezeSpell(int spellPower) : base(-1f) {
        enumerationMask = EnemesManager.instance.ReserveExcludeEnumerationMask();
        wallDelay = MagicManager.instance.freezeParams.wallDelay;
        wallDistance = MagicManager.instance.freezeParams.startDistance;
    }

    protected override bool Update() {
        if (effectId != -1) {
            if (!EffectManager.instance.IsPlaying(effectId)) {
                effectId = -1;
            }
        }
		
		// Setting wallDelay to -1 when it runs out stops this branch for good, and the radius only
		// starts growing on the next frame.
		if (wallDelay >= 0f) {
			wallDelay -= Timer.RealDelta;
			if (wallDelay <= 0f) {
				wallDelay = -1f;
			}
		}
		else {
			wallDistance += MagicManager.instance.freezeParams.wallSpeed * Timer.RealDelta;
		}
		// Distances are compared squared so no square root is needed. For example, a radius of 3
		// gives 9, so an enemy at (2,0,2) with squared magnitude 8 is frozen.
		float sqrDist = wallDistance*wallDistance;
		
		bool result = true;
		for (BaseEnemy enemy = EnemesManager.instance.enemyRoot; enemy != null; enemy = enemy.next) {
			if ((enemy.excludeEnumerationFlag & enumerationMask) == 0) continue;
            if (enemy.hits.Hp <= 0f) continue;
			float distance = enemy.GetPos().sqrMagnitude;
            // Any flagged living enemy still outside the ring makes the result false, which keeps
            // the spell running.
            if (distance < sqrDist) UseSpellOnEnemy(enemy); else result = false;
		}
		return result;
    }

    protected override void ReleaseSpell() {
        EnemesManager.instance.ClearExcludeEnumerationMask(enumerationMask);
        if (effectId != -1) {
            EffectManager.instance.DeleteEffect(effectId);
        }
        base.ReleaseSpell();
    }

	private void UseSpellOnEnemy(BaseEnemy enemy) {
        // The bit is clear before the paused and invisibility checks below, so enemies skipped by
        // those checks are not tried again on later frames.
        if ((enemy.excludeEnumerationFlag & enumerationMask) != 0) {
            enemy.excludeEnumerationFlag -= enumerationMask;
        }
        if (enemy.isPaused) return;
        bool cantlooksnow = false;
        BaseEnemy.eEnemyID enemyID = (BaseEnemy.eEnemyID) enemy.DescriberIndex;
        switch(enemyID) {
            case BaseEnemy.eEnemyID.nesferatu:
                if (((NesferatuEnemy) enemy).IsInvisible) cantlooksnow = true;
            break;
        }
        if (cantlooksnow) return;

        // The kill attribution is written even for the listed states that get no ice.
        enemy.killType = GameStats.eKillType.spell;
        enemy.killSubType = (int)MagicManager.eSpell.freeze;
        switch(enemy.State) {
            case BaseEnemy.EnemyState.none:
            case BaseEnemy.EnemyState.inactive:
            case BaseEnemy.EnemyState.init:
            case BaseEnemy.EnemyState.death:
            case BaseEnemy.EnemyState.disappear:
            case BaseEnemy.EnemyState.destroy:
            case BaseEnemy.EnemyState.deathContinue:
            case BaseEnemy.EnemyState.deathPrepare:
            break;
            default:	
                IceRock.CreateInstance(enemy, MagicManager.instance.freezeParams.iceTimeout);
                GameStats.instance.MagicOnEnemy(MagicManager.eSpell.freeze, enemy);
                FloatingScoreGui.instance.AddScoreInWorld(enemy.colliderCenter, 25);
                break;
        }
	}
}
