/*
 * Expands a thunder wave from the world origin after a start delay and hits each enemy once as the
 * growing radius reaches it. The constructor starts the effect, reserves a mask bit, reads the
 * parameters and shakes the camera. Update handles enemies whose flags carry that bit.
 * ReleaseSpell frees the bit and the effect.
 */
using UnityEngine;

public class ThunderSpell : BaseSpell
{
    float thunderDistance;
    int enumerationMask = 0;
    int curSpellPower = 0;
    float thunderDelay = 0;
    int effectId = -1;

    public ThunderSpell(int spellPower)
        : base(-1)
    {
        // Power below 2 becomes 1 and anything else becomes 2, so 0 gives 1 and 5 gives 2.
        curSpellPower = spellPower < 2 ? 1 : 2;
        effectId = EffectManager.instance.CreateEffect(EffectManager.eEffectId.spellThunder, Vector3.zero, Vector3.forward);
        enumerationMask = EnemesManager.instance.ReserveExcludeEnumerationMask();
        thunderDelay = MagicManager.instance.thunderParams.thunderDelay;
        thunderDistance = MagicManager.instance.thunderParams.startDistance;
        CameraShaker.instance.LaunchShake(MagicManager.instance.thunderParams.camShake);
    }

    protected override bool Update()
    {
        // Если эффект проигрался - помечаем как проигранный
        if (effectId != -1 && !EffectManager.instance.IsPlaying(effectId))
            effectId = -1;

        // Отсчитываем задержку перед движением волны
        if (thunderDelay >= 0)
        {
            // When the countdown crosses zero it is pinned to -1, so the radius starts growing on
            // the next frame rather than this one.
            thunderDelay -= Timer.Delta;
            if (thunderDelay <= 0)
                thunderDelay = -1;
        }
        else
        {
            thunderDistance += MagicManager.instance.thunderParams.thunderSpeed * Timer.Delta;
        }

        // Определяем квадрат расстояния и проверяем врагов
        float sqrDist = thunderDistance * thunderDistance;
        // This stays true only when no marked, living enemy is left beyond the wave.
        bool allEnemyDaed = true;
        for (BaseEnemy enemy = EnemesManager.instance.enemyRoot; enemy != null; enemy = enemy.next)
        {
            // Если мы еще не использовали заклинания на этом враге
            // Получаем квадратное расстояние до врага
            // Если врагн больше 0 хитов, но его дистанция меньше, чем тот радиус, на котором мы должны были его
            // найти - то убиваем. В противном закидываем еще в обработку (и не убираем пока его не убъем)
            if ((enemy.excludeEnumerationFlag & enumerationMask) != 0)
            {
                if (enemy.hits.Hp > 0)
                {
                    // The squared distance from the origin is compared with the squared radius,
                    // which avoids a square root. With radius 3, an enemy at (2,0,2) gives 8 < 9
                    // and is hit.
                    float dist = enemy.GetPos().sqrMagnitude;
                    if (dist < sqrDist)
                    {
                        UseSpellOnEnemy(enemy);
                    }
                    else
                    {
                        allEnemyDaed = false;
                    }
                }
            }
        }
        // The spell ends only when both the wave work is done and the effect has stopped playing.
        return allEnemyDaed && effectId == -1;
    }

    protected override void ReleaseSpell()
    {
        EnemesManager.instance.ClearExcludeEnumerationMask(enumerationMask);
        EffectManager.instance.DeleteEffect(effectId);
        base.ReleaseSpell();
    }

    void UseSpellOnEnemy(BaseEnemy enemy)
    {
        // The bit is cleared first, so the enemy is never processed again, even when the ice or an
        // immune type stops the kill below.
        if ((enemy.excludeEnumerationFlag & enumerationMask) != 0)
            enemy.excludeEnumerationFlag -= enumerationMask;

        if (enemy.isPaused)
        {
            // For a paused enemy with an IceRock child, the ice takes the hit instead of the
            // enemy.
            IceRock ice = enemy.RootBone.GetComponentInChildren<IceRock>();
            if (ice != null)
            {
                ice.Execute(eBaseEventType.hit, null);
                return;
            }
        }

        bool skipKill = false;
        switch ((BaseEnemy.eEnemyID)enemy.DescriberIndex)
        {
            case BaseEnemy.eEnemyID.witch:
            case BaseEnemy.eEnemyID.portal:
                skipKill = true;
                break;
        }

        if (skipKill)
            return;

        // The kill source is tagged before any state change.
        enemy.killType = GameStats.eKillType.spell;
        enemy.killSubType = (int)MagicManager.eSpell.thunder;

        switch (enemy.State)
        {
            // Enemies in these states are left untouched, though they are already unmarked.
            case BaseEnemy.EnemyState.none:
            case BaseEnemy.EnemyState.inactive:
            case BaseEnemy.EnemyState.init:
            case BaseEnemy.EnemyState.death:
            case BaseEnemy.EnemyState.disappear:
            case BaseEnemy.EnemyState.destroy:
                break;
            default :
                if (curSpellPower == 2)
                {
                    enemy.ChangeState(BaseEnemy.EnemyState.death);
                }
                else
                {
                    enemy.ThrowOut();
                }
                break;
        }
    }
}
