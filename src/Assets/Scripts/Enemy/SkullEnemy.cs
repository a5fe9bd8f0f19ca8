/*
 * Skull enemy: on born it starts moving from the animation and attaches a fire effect to the
 * model. In attack it flies toward a point at template height above the origin. Every hit is
 * turned into death. The fire effect is removed on death or disappear, and fireFxId = -1 marks
 * that no effect is live.
 */
using UnityEngine;



public class SkullEnemy : BaseEnemy
{
	private EnemyTemplateParam.SkullTemplate template;
	/// <summary>
	/// Id returned by EffectManager for the fire effect, or -1 when no effect is attached.
	/// </summary>
	private int fireFxId = -1;

	
	//-------------------------
	public override void UpdMoving()
	{
		base.UpdMoving();
		
	}
	
	//-------------------------
	public override void UpdAction()
	{
		base.UpdAction();
		

	}
	
	//--------------------
	protected override void InitTemplate()
	{
		template = (EnemyTemplateParam.SkullTemplate) EnemyTemplateParam.GetTemplate(eEnemyID.skull);
		// Cleared on template init so that no earlier id is deleted later.
		fireFxId = -1;
	}
	
	//---------------------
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
			case EnemyState.attack:
				// The target is Vector3.up times flyTargetHeight; for example, a height of 3 gives
				// (0, 3, 0). attackSpeed is used without any time scaling.
				movement.StartTargeting(Vector3.up * template.flyTargetHeight, template.attackSpeed, 0);
				stateConditions.waitTrackStop = true;
				break;
			
			case EnemyState.born : 
				movement.StartTrack(null);
				stateConditions.waitAnim = true;
				TakeMoveFromAni();
				fireFxId = EffectManager.instance.CreateEffect(template.fireFx, ModelAnim.transform, Vector3.zero);
				break;
				
			case EnemyState.death: 
				if(fireFxId != -1)
				{
					EffectManager.instance.DeleteEffect(fireFxId);
					// Reset after deletion so that the disappear branch cannot delete the same
					// effect a second time.
					fireFxId = -1;
				}
				break;
				
			case EnemyState.disappear : 
				{
					DefferedEvent evt = new DefferedEvent(0, DefferedEvent.eType.playerAttack, 0);
					evt.AddToRoot(ref rootDefferedEvent);//for last enemy
					
					if(fireFxId != -1)
					{
						EffectManager.instance.DeleteEffect(fireFxId);
						fireFxId = -1;
					}
				}
				break;
		}
		
	}
	
	//--------------------------
	protected override EnemyState SwitchToNextState()
	{
		EnemyState nextState = base.SwitchToNextState();
		
		switch(State)
		{
			case EnemyState.born :
				// Born and pain go to attack; other states keep the base result.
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
		// Every pain state is promoted to death, so any hit kills the skull.
		if(painState != EnemyState.death)
			painState = EnemyState.death;
		base.MakePain(painState);
	}
	
}
