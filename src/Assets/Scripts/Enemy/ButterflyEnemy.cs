/*
 * Butterfly enemy whose states run from born to attack, and back to attack after pain, with other
 * transitions left to the base class. Entering born starts track movement, waits for the animation
 * and sets an invulnerability countdown from the template. Attack flies toward a point raised by
 * the template's height and waits for the track to stop. The template is fetched in InitTemplate.
 */
using UnityEngine;
public class ButterflyEnemy : BaseEnemy
{
    EnemyTemplateParam.ButterflyTemplate template;
    public override void UpdMoving()
    {
        base.UpdMoving();
        switch (State) 
        { 
            // The countdown only ticks during born, so IsVulnerability's born check ends once
            // timeLeft reaches zero.
            case EnemyState.born: timeLeft -= Timer.Delta; break;
        }
    }
    public override void UpdAction()
    {
        base.UpdAction();
    }

    protected override void InitTemplate()
    {
        template = (EnemyTemplateParam.ButterflyTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.butterfly);
    }
    public override EnemyTemplateParam.BaseTemplate GetTemplate() { return template; }
    protected override void GotoState(EnemyState newState)
    {
        base.GotoState(newState);
        switch (newState)
        {
            
            case EnemyState.born:
                movement.StartTrack();
                stateConditions.waitAnim = true;
                TakeMoveFromAni();
                // With a bornInvulnerableTime of 1.5, hits are refused until 1.5 seconds of born
                // moving updates have passed.
                timeLeft = template.bornInvulnerableTime;
                break;
            case EnemyState.attack:
                movement.StartTargeting(Vector3.up * template.flyTargetHeight, template.attackSpeed);
                stateConditions.waitTrackStop = true;
                break;
            case EnemyState.disappear:
                {
                    // Disappearing queues a deferred playerAttack event on the root chain.
                    DefferedEvent d = new DefferedEvent(0, DefferedEvent.eType.playerAttack, 0); 
                    d.AddToRoot(ref rootDefferedEvent); 
                    break;
                }
        }
    }

    protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
    {
        if (!base.ExitFromState(oldState, newState))
            return false;
        return true;
    }

    protected override EnemyState SwitchToNextState()
    {
        EnemyState newState = base.SwitchToNextState();
        switch (State)
        {
            // Both born and pain resume attacking; other states keep the base class's choice.
            case EnemyState.born: newState = EnemyState.attack; break;
            case EnemyState.pain: newState = EnemyState.attack; break;
        }
        return newState;
    }
    public override bool IsVulnerability()
    {
        if (!base.IsVulnerability())
            return false;
        if (State == EnemyState.born && timeLeft > 0)
            return false;
        return true;
    }
}
