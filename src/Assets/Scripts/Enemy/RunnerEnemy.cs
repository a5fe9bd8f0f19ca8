/*
 * Runner enemy: its born state has no animation and no wait, and it then goes straight to attack.
 * In attack it moves toward the origin at a speed scaled by the wave time scale. Any hit short of
 * death is dropped, so only death interrupts the run. On disappear it queues a deferred
 * playerAttack event.
 */
using UnityEngine;



public class RunnerEnemy : BaseEnemy
{
	private EnemyTemplateParam.RunnerTemplate template;
	
	
	//--------------------
	public override void UpdMoving()
	{
		base.UpdMoving();
		
	}
	
	//--------------------------
	public override void UpdAction()
	{
		base.UpdAction();
		
	}
	
	//--------------------------
	protected override void InitTemplate()
	{
		// The cast assumes the registry returns a RunnerTemplate for eEnemyID.runner; an object of
		// another type would throw InvalidCastException.
		template = (EnemyTemplateParam.RunnerTemplate) EnemyTemplateParam.GetTemplate(eEnemyID.runner);
	}
	
	//----------------------------
	public override EnemyTemplateParam.BaseTemplate GetTemplate()
	{
		return template;
	}
	
	//---------------------------------------------
	protected override void GotoState(EnemyState newState)
	{
		base.GotoState(newState);
		
		switch(newState)
		{
			case EnemyState.init : 
				break;
			
			case EnemyState.born : 
				stateConditions.waitAnim = false;
				stateConditions.timeout = 0;
				break;
			
			case EnemyState.attack : 
				// The speed is divided by the wave time scale. For example, AttackSpeed 6 with
				// WaveTimeScale 2 gives 3.
				movement.StartTargeting(Vector3.zero, template.AttackSpeed / GameStats.instance.WaveTimeScale, 0);
				stateConditions.waitTrackStop = true;
				break;
			
			case EnemyState.disappear : 
				DefferedEvent evt = new DefferedEvent(0, DefferedEvent.eType.playerAttack, 0);
				evt.AddToRoot(ref rootDefferedEvent);//for last enemy
				break;
		}
		
	}

	
	//----------------------------------------------------
	protected override string GetAnimNameForState(EnemyState st)
	{
		string animName = base.GetAnimNameForState(st);
		
		switch(st)
		{
			case EnemyState.born : 
				// Null requests no animation for born, which matches waitAnim being false in that
				// state.
				animName = null;
				break;
			
			case EnemyState.attack : 
				animName = "run";
				break;
		}

		
		return animName;
	}
	
	//--------------------------
	protected override EnemyState SwitchToNextState()
	{
		EnemyState nextState = base.SwitchToNextState();
		
		switch(State)
		{
			case EnemyState.born :
				// Born and pain both lead back to attack; every other state keeps the choice made
				// by the base class.
				nextState = EnemyState.attack;
				break;
			
			case EnemyState.pain :
				nextState = EnemyState.attack;
				break;
		}
		
		return nextState;
	}
	
	//---------------------
	public override void MakePain(EnemyState painState)
	{
		// Only death is passed on; any other pain state becomes none, so ordinary hits do not
		// interrupt the run.
		if(painState != EnemyState.death)
			painState = EnemyState.none;
		base.MakePain(painState);
	}
	
	
}
