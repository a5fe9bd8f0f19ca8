/*
 * Bat enemy behaviour layered on BaseEnemy's state machine, adding per-state movement and
 * transitions. In coming, born and attack, GotoState starts the movement track. Kick and pain
 * pause the track and record in pushedState whether to go back to attack or coming. ExitFromState
 * resumes the track when kick or pain ends, and SwitchToNextState returns the recorded state.
 * Coming always leads to alarm. Entering disappear queues an immediate deferred playerAttack
 * event.
 */
using UnityEngine;

public class BatEnemy : BaseEnemy
{
    EnemyTemplateParam.BatTemplate template;
    /// <summary>
    /// State to return to when kick or pain ends; it is written in GotoState and read in
    /// SwitchToNextState.
    /// </summary>
    EnemyState pushedState = EnemyState.coming;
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
        template = (EnemyTemplateParam.BatTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.bat);
    }
    public override EnemyTemplateParam.BaseTemplate GetTemplate() { return template; }
    protected override void GotoState(EnemyState newState)
    {
        base.GotoState(newState);
        switch (newState)
        {
            case EnemyState.coming:
                movement.StartTrack();
                // The coming state's end is tied to the movement track stopping rather than to an
                // animation.
                stateConditions.waitTrackStop = true;
                break;
            case EnemyState.born:
                movement.StartTrack();
                break;
            case EnemyState.kick:
                {
                    stateConditions.timeout = template.kickFreezeTimeout;
                    // Reads State after base.GotoState has run, so only attack is carried over;
                    // every other state resumes as coming.
                    if (State == EnemyState.attack)
                        pushedState = EnemyState.attack;
                    else
                        pushedState = EnemyState.coming;
                    // Freezes the track for the duration of kick; ExitFromState undoes this with
                    // PauseTrack(false), so the two must stay paired.
                    movement.PauseTrack(true);
                    break;
                }
            case EnemyState.pain:
                {
                    if (State == EnemyState.attack)
                        pushedState = EnemyState.attack;
                    else
                        pushedState = EnemyState.coming;
                    movement.PauseTrack(true);
                }
                break;
            case EnemyState.attack:
                {
                    movement.SetTrackClip(MovementBehaviour.EClipType.attack);
                    movement.StartTrack();

                    // The targeting flight, flyTargetHeight above its point at attackSpeed, is
                    // started only when no move is already playing, so it never interrupts a
                    // running move.
                    if (movement.IsPlayingMove == false)
                    {
                        movement.StartTargetingAnimation(null, Vector3.up * template.flyTargetHeight, template.attackSpeed);
                    }
                    stateConditions.waitTrackStop = true; break;
                }
            case EnemyState.disappear:
                {
                    // Zero delay and zero argument: the playerAttack event is linked into
                    // rootDefferedEvent to fire as soon as deferred events are processed.
                    DefferedEvent d = new DefferedEvent(0, DefferedEvent.eType.playerAttack, 0); 
                    d.AddToRoot(ref rootDefferedEvent); 
                    break;
                }
        }
    }

    protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
    {
        // If the base class vetoes the exit, the track stays paused and the state does not change.
        if (!base.ExitFromState(oldState, newState))
            return false;
        switch (oldState)
        {
            case EnemyState.kick:
                movement.PauseTrack(false);
                break;
            case EnemyState.pain:
                movement.PauseTrack(false);
                break;
        }
        return true;
    }

    protected override EnemyState SwitchToNextState()
    {
        // States not listed below keep the base class's choice.
        EnemyState newState = base.SwitchToNextState();
        switch (State)
        {
            case EnemyState.coming: newState = EnemyState.alarm; break;
            case EnemyState.pain: newState = pushedState; break;
            case EnemyState.kick: newState = pushedState; break;
        }
        return newState;
    }

    protected override string GetAnimNameForState(EnemyState st)
    {
        string name = base.GetAnimNameForState(st);
        switch (st)
        {
            case EnemyState.kick:
                {
                    // Kick plays the "kickout" clip; every other state uses the base name.
                    name = "kickout";
                    break;
                }
        }
        return name;
    }
}
