/*
 * Cyclop enemy that loops alarm → attack → hide → ambush → alarm and spawns a skull on every
 * attack. Each hide adds one more attack to the next cycle, up to ten, so attack repeats
 * attackQuantity times before hiding. ExitFromState refuses any move into kick, so a kick can only
 * weaken it. Spawned skulls are placed at the bone named by template.bornBone.
 */
using UnityEngine;

public class CyclopEnemy : BaseEnemy
{
    EnemyTemplateParam.CyclopTemplate template;
    /// <summary>
    /// Attacks made in the current cycle; reset on init and on every hide.
    /// </summary>
    int attackCount = 0;
    /// <summary>
    /// Attacks per cycle: 1 after init, then 2, 3 … after each hide, capped at 10.
    /// </summary>
    int attackQuantity = 1;
    public override void UpdMoving()
    {
        base.UpdMoving();
    }
    public override void UpdAction()
    {
        base.UpdAction();
    }

    protected override void InitTemplate()
    {
        template = (EnemyTemplateParam.CyclopTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.cyclop);
        attackQuantity = 1;
        attackCount = 0;
    }
    public override EnemyTemplateParam.BaseTemplate GetTemplate() { return template; }
    protected override void GotoState(EnemyState newState)
    {
        base.GotoState(newState);
        switch (newState)
        {
            case EnemyState.alarm:
                stateConditions.waitAnim = true; 
                break;
            case EnemyState.attack:
                {
                    stateConditions.waitAnim = true;
                    // Each entry into attack queues one skull spawn; GetInnerSpawnBone supplies
                    // its bone.
                    AddInnerSpawn(0.5f, eEnemyID.skull);
                }
                break;
            case EnemyState.ambush: stateConditions.timeout = template.ambushTimeout.GetRandom(); break;
            case EnemyState.hide:
                // Raised before the next cycle, so the cycle after the first hide needs two
                // attacks.
                attackQuantity++;
                if (attackQuantity > 10)
                    attackQuantity = 10;
                attackCount = 0;
                stateConditions.waitAnim = true;
                break;
        }
    }

    protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
    {
        if (newState == EnemyState.kick)
        {
            // Any positive HP becomes 0.1 and the transition is refused, so the cyclop never
            // enters kick.
            if (hits.Hp > 0)
                hits.Hp = 0.1f;
            return false;//need kill from hit
        }
        if (!base.ExitFromState(oldState, newState))
            return false;
        return true;
    }

    protected override EnemyState SwitchToNextState()
    {
        EnemyState newState = base.SwitchToNextState();
        switch (State)
        {
            case EnemyState.init: newState = EnemyState.alarm; break;
            case EnemyState.ambush: newState = EnemyState.alarm; break;
            case EnemyState.alarm: newState = EnemyState.attack; break;
            case EnemyState.attack:
                {
                    // Pre-increment counts this attack. With attackQuantity 3, counts 1 and 2
                    // repeat attack and count 3 goes to hide.
                    if (++attackCount >= attackQuantity)
                        newState = EnemyState.hide; 
                    else 
                    {
                        // eState is overwritten directly so that returning attack is not a repeat
                        // of the state recorded as current.
                        eState = EnemyState.forceReseting;
                        newState = EnemyState.attack; 
                    }
                    break;
                }
            case EnemyState.hide: newState = EnemyState.ambush; break;
            case EnemyState.pain: newState = EnemyState.attack; break;
        }
        return newState;
    }

    public override Transform GetInnerSpawnBone()
    {
        // Transform.Find returns null when no child has that name.
        return ModelAnim.transform.Find(template.bornBone);
    }
}
