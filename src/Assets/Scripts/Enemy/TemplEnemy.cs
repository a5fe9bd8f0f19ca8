/*
 * Minimal BaseEnemy subclass that adds no behaviour of its own. State changes and the choice of
 * next state defer to the base class, and GetTemplate returns null because InitTemplate clears the
 * field.
 */
using UnityEngine;



public class TemplEnemy : BaseEnemy 
{
	private EnemyTemplateParam.BaseTemplate template;
	
	
	//--------------------
	protected override void InitTemplate()
	{
		template = null;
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
		
	}

	
	//--------------------------
	protected override EnemyState SwitchToNextState()
	{
		EnemyState nextState = base.SwitchToNextState();
		return nextState;
	}
	
	
}
