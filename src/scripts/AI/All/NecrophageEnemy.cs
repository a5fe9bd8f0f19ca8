/*
 * Drives a necrophage-type enemy's behaviour as a set of state-machine overrides on top of
 * BaseEnemy. GotoState sets up each state as it is entered, and SwitchToNextState picks the state
 * that follows it. MakePain turns incoming hits into pain, kick or staged-death states. UpdMoving
 * counts down the pre-explosion delay and runs a burn effect after death. The fields
 * isDeathAttack, tempKickoutDistance, deathBurnFx and burnModelTimeout carry choices from one of
 * these calls to a later one.
 */
using UnityEngine;

public class NecrophageEnemy : BaseEnemy
{
    /// <summary>
    /// Filled only by InitTemplate, so every member that reads it needs InitTemplate to have run
    /// first.
    /// </summary>
    EnemyTemplateParam.NecrophageTemplate template;
    /// <summary>
    /// Rolled on entering attack, then read again for the animation name and for choosing disappear
    /// over forceReseting.
    /// </summary>
    bool isDeathAttack;

    /// <summary>
    /// Handle of the burn effect; -1 means it has not been created yet, or creation failed.
    /// </summary>
    int deathBurnFx = -1;
    /// <summary>
    /// Seconds left before the model is hidden while the burn plays; set to -1 once the model is
    /// hidden so that it is hidden only once.
    /// </summary>
    float burnModelTimeout = 1f;

    public override void UpdMoving()
    {
        base.UpdMoving();

        switch (eState)
        {
                // timeLeft starts at slideExplodeDelay; once it reaches 0 or below, hits in this
                // state lead to death (see Execute and MakePain).
                case BaseEnemy.EnemyState.deathPrepare:
                {
                    if (timeLeft >= 0)
                        timeLeft -= Timer.RealDelta;
                }
                break;

                case BaseEnemy.EnemyState.deathContinue:
                {
                    // The burn sequence waits for the current effect system to stop and is skipped
                    // for fatality kills.
                    if (killType != GameStats.eKillType.fatality && myFxSystem.IsStoped)
                    {
                        bool last = false;

                        // With no burn prefab the state ends at once; otherwise the effect is
                        // created on the first pass and watched on later passes.
                        if (template.deathBurnFx.prefab == null)
                        {
                            last = true;
                        }
                        else if (deathBurnFx != -1)
                        {
                            // The state ends when the burn effect stops playing; until then the
                            // hide timer counts down.
                            if (EffectManager.instance.IsPlaying(deathBurnFx) == false)
                            {
                                last = true;
                            }
                            else if (burnModelTimeout >= 0)
                            {
                                burnModelTimeout -= Time.deltaTime;
                                if (burnModelTimeout <= 0)
                                {
                                    burnModelTimeout = -1;
                                    myFxSystem.SetModel(null);
                                }
                            }
                        }
                        else
                        {
                            // The effect is attached to the movement transform, and a -1 handle
                            // ends the state at once. For example, with deathModelHidetime 0.5 the
                            // model disappears about 0.5 s into the burn.
                            deathBurnFx = EffectManager.instance.CreateEffect(template.deathBurnFx, movement.transform, Vector3.zero);
                            if (deathBurnFx == -1)
                                last = true;

                            burnModelTimeout = template.deathModelHidetime;
                        }

                       if (last)
                           ChangeState(SwitchToNextState());
                    }
                }
                break;

        }
    }

    public override void UpdAction()
    {
        base.UpdAction();
    }

    protected override void InitTemplate()
    {
        // The cast requires the template registered for EnemyId to be a NecrophageTemplate.
        template = (EnemyTemplateParam.NecrophageTemplate)EnemyTemplateParam.GetTemplate(EnemyId);
    }

    public override EnemyTemplateParam.BaseTemplate GetTemplate()
    {
        return template;
    }

    protected override void GotoState(BaseEnemy.EnemyState newState)
    {
        base.GotoState(newState);

        switch (newState)
        {
            case EnemyState.born:
                EffectManager.instance.CreateEffect(template.dustFx, GameUtils.PositionOnHeight(GetPos(), 0), Vector3.forward);
                break;

            // Queues two butterfly spawns at different times with different final arguments; the
            // plain belch state uses earlier times.
            case EnemyState.belchSit:
                AddInnerSpawn(1.0f, eEnemyID.butterfly, 0);
                AddInnerSpawn(1.42f, eEnemyID.butterfly, 1);
                break;

            case EnemyState.belch:
                AddInnerSpawn(0.413f, eEnemyID.butterfly, 0);
                AddInnerSpawn(1.13f, eEnemyID.butterfly, 1);
                break;

            case EnemyState.coming:
                stateConditions.waitAnim = true;
                stateConditions.andAllConditions = false;
                // Sets a distance condition at 90% of explodeDistance, so with explodeDistance 10
                // the value is 9, a little inside the range that SwitchToNextState checks for
                // attack.
                stateConditions.minDist = template.explodeDistance * 0.9f;
                TakeMoveFromAni();
                break;

            case EnemyState.standing:
                stateConditions.timeout = template.idleTimeout.GetRandom();
                stateConditions.waitAnim = false;
                break;


            case EnemyState.death:
                modelWithParticle.EndingOnlyTimeout();
                break;

            case EnemyState.deathContinue:
                break;

            // The roll decides between a death attack and a normal one, and that choice sets the
            // deferred event's delay and value, the animation and the state that follows.
            case EnemyState.attack:
                isDeathAttack = GameUtils.ChanceIsSucessfull(template.deathAttackChance);

                movement.StopMovement();

                if (isDeathAttack)
                {
                    DefferedEvent ev = new DefferedEvent(template.deathAttackDelay, DefferedEvent.eType.playerAttack, 1.0f);
                    ev.AddToRoot(ref rootDefferedEvent);

                    movement.StartTargetSincAnim(Vector3.zero, 0.5f);
                }
                else
                {
                    DefferedEvent ev = new DefferedEvent(template.damageDelay, DefferedEvent.eType.playerAttack, 0.0f);
                    ev.AddToRoot(ref rootDefferedEvent);
                }

                stateConditions.waitAnim = true;
                break;

            case EnemyState.disappear:
                break;

            // Setting Hp to 0 here, with the countdown, starts the staged death that MakePain and
            // Execute finish.
            case EnemyState.deathPrepare:
                hits.Hp = 0;

                movement.StopMovement();
                timeLeft = template.slideExplodeDelay;
                stateConditions.timeout = template.tremorTimeout;
                break;

            case EnemyState.kick:
                stateConditions.waitAnim = true;
                // A distance of -10000 or less means no override, so template.kickoutDistance is
                // used; MakePain sets an override of 800 or 500 before a kick.
                movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, CalculateThrowDistance(tempKickoutDistance > -10000.0f ? tempKickoutDistance : template.kickoutDistance)), template.kickoutTime);
                EffectManager.instance.CreateEffect(template.dustKickFx, GameUtils.PositionOnHeight(GetPos(), 0), Vector3.forward);

        // Clears the override so that a later kick from another source falls back to the template
        // distance.
        tempKickoutDistance = -10000.0f;
        break;

        }
    }

/// <summary>
/// The base choice is kept for states not listed below; the listed states replace it.
/// </summary>
protected override BaseEnemy.EnemyState SwitchToNextState()
{
    BaseEnemy.EnemyState next = base.SwitchToNextState();

    switch (State)
    {
        case EnemyState.born:
            if (GameUtils.ChanceIsSucessfull(template.chanceOfSitBelch))
                next = EnemyState.belchSit;
            else
                next = EnemyState.standup;
            break;

        case EnemyState.belchSit:
            next = EnemyState.standup;
            break;

        case EnemyState.standup:
            next = BelchOrComing();
            break;

        case EnemyState.belch:
            next = BelchOrComing();
            break;

        // When the player is within explodeDistance the enemy attacks; otherwise it rolls again
        // between belch and coming.
        case EnemyState.coming:
            if (GetPlayerDistance() <= template.explodeDistance)
                next = EnemyState.attack;
            else
                next = BelchOrComing();
            break;

        case EnemyState.standing:
            next = BelchOrComing();
            break;

        case EnemyState.kick:
            next = BaseEnemy.EnemyState.standup;
            break;

        // A death attack ends in disappear; a normal attack ends in forceReseting.
        case EnemyState.attack:

            if (isDeathAttack)
                next = EnemyState.disappear;
            else
                next = EnemyState.forceReseting;
            break;

    }

    return next;
}

/// <summary>
/// Rolls chanceOfBelch to pick belch or coming. If the roll picks the state the enemy is already
/// in, it returns forceReseting, so neither state follows itself directly.
/// </summary>
BaseEnemy.EnemyState BelchOrComing()
{
    if (GameUtils.ChanceIsSucessfull(template.chanceOfBelch))
    {
        if (State == EnemyState.belch)
            return EnemyState.forceReseting;
        else
            return EnemyState.belch;
    }
    else
    {
        if (State == EnemyState.coming)
            return EnemyState.forceReseting;
        else
            return EnemyState.coming;
    }
}

public override Transform GetInnerSpawnBone()
{
    return ModelAnim.transform.Find(template.bornBone);
}

/// <summary>
/// While the enemy is alive, most states swallow the pain state and only blend a pain animation or
/// keep going. A death request is first redirected to deathPrepare.
/// </summary>
public override void MakePain(EnemyState painState)
{
    switch (eState)
    {
        case BaseEnemy.EnemyState.born:
        case EnemyState.belchSit:
            // These states play the pain blend even when Hp is 0, but they keep the death request.
            if (hits.Hp > 0)
                painState = BaseEnemy.EnemyState.none;
            ani.AddBlend(GetPainAniName(), -1, 0.1f, false, true);
            break;

        case BaseEnemy.EnemyState.standup:
            if (hits.Hp > 0)
                painState = BaseEnemy.EnemyState.none;
            // The pain blend plays only early in standup, between 1% and 10% of the clip.
            float animTime = ani.GetCurTimeNormalized();
            if (animTime> 0.01f && animTime< 0.1f)
                ani.AddBlend(GetPainAniName(), -1, 0.1f, false, true);
            break;

        case BaseEnemy.EnemyState.coming:

            if (painState != BaseEnemy.EnemyState.death)
            {
                bool kick = false;

                // Only the necrofather can be kicked back; the other variants ignore non-fatal
                // hits while coming.
                if (EnemyId == BaseEnemy.eEnemyID.necrofather)
                    kick = GameUtils.ChanceIsSucessfull(2);

                if (kick)
                {
                    painState = BaseEnemy.EnemyState.kick;
                    tempKickoutDistance = 800;
                }
                else
                {
                    painState = BaseEnemy.EnemyState.none;
                }
            }
            break;

            // Live pain hits restart the pain blend and run the template's pain actions instead of
            // re-entering the state.
            case EnemyState.pain:

                if (hits.Hp > 0)
                    painState = BaseEnemy.EnemyState.none;

                ani.AddBlend(GetAnimNameForState(BaseEnemy.EnemyState.pain), -1, 0.1f, false, true);
                template.ExecuteForState(BaseEnemy.EnemyState.pain, this);
                break;

        // Pain can interrupt a belch, depending on chanceOfPain.
        case BaseEnemy.EnemyState.belch:
            if (painState != BaseEnemy.EnemyState.death)
                if (GameUtils.ChanceIsSucessfull(template.chanceOfPain))
                    painState = BaseEnemy.EnemyState.pain;
            break;

        case EnemyState.attack:

            if (painState != BaseEnemy.EnemyState.death)
            {
                bool kick = false;

                if (EnemyId == BaseEnemy.eEnemyID.necrofather)
                    kick = GameUtils.ChanceIsSucessfull(18);

                if (kick)
                {
                    painState = BaseEnemy.EnemyState.kick;
                    tempKickoutDistance = 500;
                }
                else
                {
                    painState = BaseEnemy.EnemyState.none;
                }
            }
            break;

    }

    // A hit during deathPrepare after the countdown becomes a real death; any other death request
    // becomes deathPrepare first.
    if (eState == BaseEnemy.EnemyState.deathPrepare && timeLeft <= 0)
        painState = BaseEnemy.EnemyState.death;
    else if (painState == BaseEnemy.EnemyState.death)
        painState = BaseEnemy.EnemyState.deathPrepare;

    base.MakePain(painState);
}

/// <summary>
/// The body-hidden clip is used in born and belchSit, and in standup between 1% and 60% of the
/// clip. Otherwise the clip set depends on whether the player's slice has power, with a 50/50 pick
/// inside each set.
/// </summary>
string GetPainAniName()
{
    string animName = null;

    bool hideBody = false;
    switch (eState)
    {
        case EnemyState.born:
        case EnemyState.belchSit:
            hideBody = true;
            break;

        case EnemyState.standup:
            float animTime = ani.GetCurTimeNormalized();
            if (animTime > 0.01f && animTime < 0.6f)
                hideBody = true;
            break;
    }

    if (hideBody)
    {
        animName = "painSit";
    }
    else if (PlayerController.instance.slicePower.SliceIsPower)
    {
        if (Random.value < 0.5)
            animName = "painStr1";
        else
            animName = "painStr2";
    }
    else
    {
        if (Random.value < 0.5)
            animName = "pain";
        else
            animName = "pain2";
    }

    return animName;
}

/// <summary>
/// The death state plays the short clip, and deathPrepare plays the full death clip.
/// </summary>
protected override string GetAnimNameForState(BaseEnemy.EnemyState st)
{
    string animName = base.GetAnimNameForState(st);

    switch (st)
    {
        case EnemyState.pain:
            animName = GetPainAniName();
            break;

        case EnemyState.kick:
            animName = "kickout";
            break;

        case EnemyState.attack:
            animName = isDeathAttack ? "attackD" : "attack";
            break;

        case EnemyState.death:
            animName = "shortdeath";
            break;

        case EnemyState.deathPrepare:
            animName = "death";
            break;
    }

    return animName;
}

/// <summary>
/// Explodes at ground level (y set to 0), except for the necrofather, which does no explosion
/// damage.
/// </summary>
public override void DoAfterDeath()
{
    Vector3 pos = GetPos();
    pos.y = 0;

    if (EnemyId != BaseEnemy.eEnemyID.necrofather)
    {
         EffectManager.instance.CreateExplosion(pos, template.enemyDamage, template.enemyDamageDist, template.enemyExplodeTimeout, EffectManager.eEffectId.enemyExplode, template.explodeEffectScale);
    }

    // Conditions are reset for non-fatality kills, so the following states (such as the
    // deathContinue burn) are not held by the conditions of the state that just ended.
    if (killType != GameStats.eKillType.fatality)
    {
        stateConditions.ResetConditions();
    }
}

/// <summary>
/// The countdown check runs before the base handler, so a hit after slideExplodeDelay switches to
/// death first.
/// </summary>
public override void Execute(eBaseEventType etype, string param)
{
    if (eState == BaseEnemy.EnemyState.deathPrepare && etype == eBaseEventType.hit)
        if (timeLeft <= 0)
            ChangeState(EnemyState.death);
    

    base.Execute(etype, param);
}

/// <summary>
/// -10000 means no kick distance override; see the kick state in GotoState.
/// </summary>
float tempKickoutDistance = -10000f;
public override bool IsMagicResist { get { return template.magicResist; } }

}
