/*
 * Grendel enemy that appears through a fading special-born model, closes on the player in a fixed
 * number of jumps, then attacks. The other grendels are polled through EnemesManager so that
 * normally one attacks while the others wait in attackPause. When an attack ends unfinished,
 * ExitFromState wakes a waiting grendel. The special-born phase spawns a separate animated model
 * and a material copy whose opacity UpdMoving raises from 0 to 1 over the state's timeout. Either
 * the timer or leaving the state removes them and restores the real material. Hits taken while
 * running set wasHit and divert the next transition to stun. MakePain decides whether a hit
 * changes state at all.
 */
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
public class GrendelEnemy : BaseEnemy
{
    EnemyTemplateParam.GrendelTemplate template;
    /// <summary>
    /// Jumps still to make; each finished coming state decrements it.
    /// </summary>
    int jumpQuantityLeft = 3;
    /// <summary>
    /// Length of one jump, recomputed on init from the spawn distance.
    /// </summary>
    float jumpDistance = 100;
    /// <summary>
    /// Set by any non-death pain, cleared when startrun or coming begins.
    /// </summary>
    bool wasHit = false;
    /// <summary>
    /// True once an attack ends with the player dead; it stops the attack hand-off and makes born
    /// lead to disappear.
    /// </summary>
    bool isFinished = false;
    Animation specBornModel;
    /// <summary>
    /// Per-instance copy of template.startMat, faded during special born and destroyed afterwards.
    /// </summary>
    Material refMat;
    /// <summary>
    /// Full fade duration, used as the divisor for the opacity ratio.
    /// </summary>
    float timeBlend;
    public override void UpdMoving()
    {
        base.UpdMoving();
        switch(eState)
        {
            case EnemyState.specialBorn: 
                // The timer is set to -1 when it runs out, so this block runs once per special
                // born.
                if (timeLeft >= 0)
                    {
                        timeLeft -= Time.deltaTime;
                        if (timeLeft <= 0)
                        {
                            timeLeft = -1;
                            // Ends the fade by swapping the temporary model and material back to
                            // the real ones.
                            SpecialBornModelState(false);
                        }
                        else
                        {
                            // Opacity is the elapsed fraction: with timeBlend 2 and timeLeft 0.5
                            // it is 1 - 0.25 = 0.75.
                            GameUtils.ChangeMaterialTransparency(refMat, Mathf.Clamp01(1 - timeLeft / timeBlend));                       
                        }

                    }
                    break;

        }
    }

    protected override void InitTemplate()
    {
        template = (EnemyTemplateParam.GrendelTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.grendel);

        specBornModel = null;
    }
    public override EnemyTemplateParam.BaseTemplate GetTemplate() { return template; }
    /// <summary>
    /// Each remaining jump beyond the last adds one jumpDistance to attackDistance. Example: spawn
    /// distance 40, attackDistance 4, jumpQuantity 3 give jumpDistance 12, so the targets are 28,
    /// then 16, then 4.
    /// </summary>
    float GetCurJumpDistance()
    {
        float dist = jumpDistance * Mathf.Max(0, jumpQuantityLeft - 1);
        dist += template.attackDistance;
        return dist;
    }
    protected override void GotoState(EnemyState newState)
    {
        base.GotoState(newState);
        switch (newState)
        {
            case EnemyState.init:
                {
                    // Spreads the ground between spawn and attack range evenly over jumpQuantity
                    // jumps.
                    jumpDistance = (spawnFromPlayerDistance - template.attackDistance) / template.jumpQuantity;
                    jumpQuantityLeft = template.jumpQuantity;
                    isFinished = false;
                }
                break;
            case EnemyState.standing:
                {
                    stateConditions.waitAnim = false;
                    stateConditions.timeout = template.startStandingTimeout.GetRandom();
                    // The next animation starts at a random point taken from startStandingTime.
                    ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.setStartTime, template.startStandingTime.GetRandom());
                }
                break;
            case EnemyState.specialBorn:
                {
                    SpecialBornModelState(true);
                    stateConditions.waitAnim = false;
                    stateConditions.timeout = template.startStandingTimeout.GetRandom();
                    GameUtils.ChangeMaterialTransparency(refMat, 0);
                    // timeLeft and timeBlend start equal, so the fade runs over the whole timeout.
                    timeLeft = stateConditions.timeout;
                    timeBlend = timeLeft;
                    // One random start time is shared by the main animation, the sound offset and
                    // the born model's "stand" clip so all three start in step.
                    float timeStart = template.startStandingTime.GetRandom();
                    ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.setStartTime, timeStart);
                    if (template.bornSound.clip != null)
                    {
                        ISoundEntity soundEnt = SoundSystem.instance.PlaySound(template.bornSound);
                        if (soundEnt != null)
                            soundEnt.PlayPos(timeStart - template.startStandingTime.min + template.bornSoundBegTime);
                    }
                    // specBornModel was created by SpecialBornModelState(true) at the top of this
                    // case.
                    specBornModel["stand"].time = timeStart;
                }
                break;
            case EnemyState.startrun:
                {
                    wasHit = false;
                    stateConditions.waitAnim = true;
                    break;
                }
            case EnemyState.coming:
                {
                    wasHit = false;
                    stateConditions.waitAnim = true;
                    float curDistance = GetCurJumpDistance();
                    // Moves in sync with the jump animation to the point for the current distance,
                    // using jumpMovingTime and jumpOffsetTime.
                    movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, curDistance), template.jumpMovingTime, template.jumpOffsetTime);
                }
                break;
            case EnemyState.stun:
                {
                    stateConditions.waitAnim = true;
                }
                break;
            case EnemyState.attackPrepare:
                {
                    stateConditions.waitAnim = true;
                }
                break;
            case EnemyState.attack:
                {
                    stateConditions.waitAnim = true;
                    // Each listed time becomes one deferred playerAttack event; a null list
                    // schedules none.
                    if (template.attackTimes != null)
                        foreach (var attackTime in template.attackTimes)
                        {
                            DefferedEvent d = new DefferedEvent(attackTime, DefferedEvent.eType.playerAttack, 0); d.AddToRoot(ref rootDefferedEvent);
                        }
                }
                break;
            case EnemyState.attackPause: 
                { 
                    stateConditions.waitAnim = true; 
                    break; 
                }
            case EnemyState.kick:
                {
                    stateConditions.waitAnim = true;
                    // The kick throws the grendel to the distance returned by
                    // CalculateThrowDistance over kickoutTime.
                    movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, CalculateThrowDistance(template.kickoutDistance)), template.kickoutTime);
                }
                break;
        }
    }

    protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
    {

        if (!base.ExitFromState(oldState, newState))
            return false;
        switch (oldState)
        {
            case EnemyState.attack:
                {
                    // Hands the attack to one grendel of the same id that is waiting in
                    // attackPause; this is skipped once the player is dead.
                    if (!isFinished)
                    {
                        BaseEnemy e = FindEnemyByIdAndState(null, EnemyId, EnemyState.attackPause);
                        if (e != null)
                            e.ChangeState(EnemyState.attack);
                    }
                }
                break;
            case EnemyState.specialBorn:
                {
                    // Removes the born model if the state ends before the timer does; the call
                    // does nothing if the timer already removed it.
                    SpecialBornModelState(false);
                }
                break;
        }
        return true;
    }

    void SpecialBornModelState(bool isActive)
    {
        if (isActive)
        {
            // The born model gets the main model's parent, rotation and position, and plays
            // "stand".
            specBornModel = Instantiate(template.startModel) as Animation;
            specBornModel.transform.parent = ModelAnim.transform.parent;
            specBornModel.transform.rotation = ModelAnim.transform.rotation;
            specBornModel.transform.position = ModelAnim.transform.position;
            specBornModel.Play("stand");
            // A copy of the template material is faded, leaving the shared template asset
            // untouched.
            refMat = Instantiate(template.startMat) as Material;
            GameUtils.ChangeMaterialTransparency(refMat, 0);
            GameUtils.ChangeModelMaterialTo(ModelAnim.gameObject, refMat);

        }
        else
        {
            // The null check makes the call idempotent, so both the timer and ExitFromState can
            // call it.
            if (specBornModel != null)
            {
                Destroy(specBornModel.gameObject);
                specBornModel = null;
                // Restores the real material before destroying the temporary copy that the model
                // was using.
                GameUtils.ChangeModelMaterialTo(ModelAnim.gameObject, template.realMat);
                Destroy(refMat);
                refMat = null;
            }
        }
    }
    protected override EnemyState SwitchToNextState()
    {
        EnemyState newState = base.SwitchToNextState();
        switch (State)
        {
            case EnemyState.standing: newState = EnemyState.startrun; break;
            case EnemyState.startrun:
                {
                    // A hit taken during the jump preparation sends the grendel to stun instead of
                    // jumping.
                    if (wasHit)
                        newState = EnemyState.stun; else
                        newState = EnemyState.coming;
                    break;
                }
            case EnemyState.coming:
                {
                    // Pre-decrement counts the jump just made; the last jump always goes to
                    // attackPrepare even when hit. Otherwise a hit gives stun and no hit gives
                    // forceReseting.
                    if (--jumpQuantityLeft <= 0)
                        newState = EnemyState.attackPrepare;
                    else
                        if (wasHit)
                            newState = EnemyState.stun;
                        else
                            newState = EnemyState.forceReseting;
                    break;
                }
            case EnemyState.attackPrepare:
                {
                    // While another grendel is attacking, this one waits in attackPause.
                    if (EnemesManager.instance.CheckOtherInState(this, EnemyState.attack))
                    {
                        newState = EnemyState.attackPause;
                    }
                    else
                        newState = EnemyState.attack; break;
                }
            case EnemyState.attack:
                {
                    // A dead player ends the sequence: the grendel pauses and is marked finished.
                    if (PlayerController.instance.IsDead)
                    {
                        newState = EnemyState.attackPause;
                        isFinished = true;
                    }
                    else
                        if (GameUtils.ChanceIsSucessfull(template.attackPauseChance) && EnemesManager.instance.CheckOtherInState(this, EnemyState.attackPause))
                            newState = EnemyState.attackPause;
                    else
                        newState = EnemyState.forceReseting; break;
                }
            case EnemyState.attackPause:
                {
                    if (EnemesManager.instance.CheckOtherInState(this, EnemyState.attack))//играем, если таких же монстров нет
                        newState = EnemyState.forceReseting;
                    else
                        newState = EnemyState.attack; break;
                }
            case EnemyState.stun: newState = EnemyState.coming; break;
            // After a kick the grendel stands again, then restarts its run through startrun.
            case EnemyState.kick: newState = EnemyState.standing; break;
            // Spawning always goes through special born before the first run.
            case EnemyState.init: newState = EnemyState.specialBorn; break;
            case EnemyState.specialBorn: newState = EnemyState.startrun; break;
            // Born is reached when an attack is broken by pain (see MakePain); it ends in
            // disappear once finished, else it queues for attack again.
            case EnemyState.born: 
                {
                    if (isFinished)
                        newState = EnemyState.disappear;
                    else
                        if (EnemesManager.instance.CheckOtherInState(this, EnemyState.attack))
                        {
                            newState = EnemyState.attackPause;
                        }
                        else
                            newState = EnemyState.attack;

                    break;
                }
        }
        return newState;
    }

    protected override string GetAnimNameForState(EnemyState st)
    {
        string name = base.GetAnimNameForState(st);
        switch (st)
        {
            // Maps states to the grendel's clip names; states not listed use the base name.
            case EnemyState.startrun:
                {
                    name = "jumpPre";
                    break;
                }
            case EnemyState.coming:
                {
                    name = "jump";
                    break;
                }
            case EnemyState.attackPrepare:
                {
                    name = "preAttack";
                    break;
                }
            case EnemyState.stun:
                {
                    name = "stun";
                    break;
                }
            case EnemyState.attackPause:
                {
                    name = "stand";
                    break;
                }
            case EnemyState.kick:
                {
                    name = "kickout"; break;
                }
            case EnemyState.specialBorn:
                {
                    name = "stand";
                    break;
                }

        }
        return name;
    }

    public override void MakePain(EnemyState painState)
    {
        // Death passes through unchanged; any other pain only sets wasHit and is usually turned
        // into no state change.
        if (painState != EnemyState.death)
        {
            wasHit = true;
            switch (State)
            {
                case EnemyState.stun:
                    {
                        painState = EnemyState.none;
                        // Random.Range with int bounds excludes 5, so one of "pain01" to "pain04"
                        // plays while the stun continues.
                        ani.StartAnimation("pain0" + Random.Range(1, 5));
                    }
                    break;
                case EnemyState.attack:
                    {
                        painState = EnemyState.none;
                        // Only during attack can a hit, with attackBreakChance, break the attack
                        // by switching to born.
                        if (GameUtils.ChanceIsSucessfull(template.attackBreakChance))
                            painState = EnemyState.born;

                    }
                    break;
                default:
                    painState = EnemyState.none;
                    break;
            }
        }
        base.MakePain(painState);
    }
    protected override void SetPause(bool isPause)
    {
        base.SetPause(isPause);
        // Pausing freezes the born model's "stand" clip by setting its speed to 0; unpausing sets
        // it back to 1.
        if (specBornModel != null)
            specBornModel["stand"].speed = isPause ? 0 : 1;
    }
}
