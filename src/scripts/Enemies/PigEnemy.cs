/*
 * Drives a pig enemy that stands, winds up, charges toward Vector3.zero and attacks, taking
 * speeds, distances and timings from its template. The base class calls GotoState when a state
 * starts, SwitchToNextState to pick the next state, and GetAnimNameForState to choose clips, so
 * these three must agree on which states the pig uses. MakePain decides whether a hit really
 * interrupts the pig. UpdMoving steps through the multi-clip pain sequence before the base update
 * runs.
 */
using UnityEngine;

public class PigEnemy : BaseEnemy
{
	private EnemyTemplateParam.PigTemplate	template;

	public PigEnemy() { }

	public override void UpdMoving()
	{
		// Pain from a run plays as a chain of clips: painRun, then painIdle for a random template
		// timeout, then painStand, whose end the state waits for.
		if (base.State == EnemyState.pain && !ani.IsPlaying)
		{
			if (ani.CurrentClipName == "painRun")
			{
				ani.StartAnimation("painIdle");
				ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.animationTimeout, template.painIdleTimeout.GetRandom());
			}
			else if (ani.CurrentClipName == "painIdle")
			{
				ani.StartAnimation("painStand");
				stateConditions.waitAnim = true;
			}
		}
		base.UpdMoving();
	}


	public override void UpdAction()
	{
		base.UpdAction();
	}
	
	protected override void InitTemplate()
	{
		// The cast expects the template stored for this EnemyId to be a PigTemplate; any other
		// template type throws InvalidCastException.
		template = (EnemyTemplateParam.PigTemplate)EnemyTemplateParam.GetTemplate(EnemyId);
	}
	
	public override EnemyTemplateParam.BaseTemplate GetTemplate()
	{
		return	template;
	}

	protected override void GotoState(EnemyState newState)
	{
		base.GotoState(newState);
		
		switch (newState)
		{
		case EnemyState.startrun:
			{
				movement.StopMovement();
				// The wind-up stops targeting and takes its motion from the clip, so the state
				// ends with the animation.
				stateConditions.waitAnim = true;
				TakeMoveFromAni();
				break;
			}
		case EnemyState.coming:
			{
				movement.StartTargeting(Vector3.zero, template.comingSpeed);
				// Coming ends at attackDistance, the same threshold SwitchToNextState uses to
				// choose attack.
				stateConditions.minDist = template.attackDistance;
				break;
			}
		case EnemyState.pain:
			{
				// When State still reads coming, the pain does not wait on an animation; the
				// painRun chain in UpdMoving later sets waitAnim on painStand.
				stateConditions.waitAnim = base.State != EnemyState.coming;
				break;
			}
		case EnemyState.kick:
			{
				stateConditions.waitAnim = true;
				movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, CalculateThrowDistance(template.kickoutDistance)), template.kickoutTime);
				break;
			}
		case EnemyState.attack:
			{
				// The player hit fires after attackDelay through a deferred event linked onto
				// rootDefferedEvent, not at the moment attack starts.
				DefferedEvent dEvent = new DefferedEvent(template.attackDelay, DefferedEvent.eType.playerAttack);
				dEvent.AddToRoot(ref rootDefferedEvent);
					
				stateConditions.waitAnim = true;
				break;
			}
		}
	}

	protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
	{
		if (!base.ExitFromState(oldState, newState))
			return	false;
			
		return	true;
	}

	protected override EnemyState SwitchToNextState()
	{
		EnemyState	ret = base.SwitchToNextState();
			
		switch (State)
		{
		case EnemyState.born:
			{
				ret	= EnemyState.standing;
				break;
			}
		case EnemyState.startrun:
			{
				ret	= EnemyState.coming;
				break;
			}
		case EnemyState.coming:
			{
				if (GetPlayerDistance() <= template.attackDistance)
					ret	= EnemyState.attack;
				else
					ret	= EnemyState.standing;
				break;
			}
		case EnemyState.standing:
			{
				if (GetPlayerDistance() <= template.attackDistance)
					ret	= EnemyState.attack;
				else
					ret	= EnemyState.startrun;
				break;
			}
		case EnemyState.pain:
			{
				// The value is a percentage: with 25, Random.value * 100 / 25 < 1 means
				// Random.value < 0.25, a 25% chance to stand; a value of zero or less keeps the
				// base choice and avoids dividing by zero.
				if (template.standAfterPainPercent > 0f && Random.value * 100f / template.standAfterPainPercent < 1.0f)
					ret	= EnemyState.standing;
				break;
			}
		case EnemyState.kick:
			{
				ret	= EnemyState.coming;
				break;
			}
		case EnemyState.attack:
			{
				// Forcing a reset while returning attack makes the pig enter attack again;
				// GetAnimNameForState returns null for pain in this state.
				eState	= EnemyState.forceReseting;
				ret		= EnemyState.attack;
				break;
			}
		}
			
		return	ret;
	}

	public override void MakePain(EnemyState painState)
	{
		if (painState != EnemyState.death)
		{
			// Death always passes through. While attacking with HP left, the hit becomes a
			// painAttack blend. Already in pain with HP left, it is ignored. Otherwise
			// chanceStopByHit decides whether pain happens.
			switch (eState)
			{
			case EnemyState.attack:
				{
					if (hits.Hp > 0f)
					{
						painState	= EnemyState.none;
						ani.AddBlend("painAttack", 0.8f, 0.05f, true, true);
					}
					break;
				}
			case EnemyState.pain:
				{
					if (hits.Hp > 0f)
						painState	= EnemyState.none;
					break;
				}
			default:
				{
					if (!GameUtils.ChanceIsSucessfull(template.chanceStopByHit))
						painState	= EnemyState.none;
					break;
				}
			}
		}
			
		base.MakePain(painState);
	}
	
	protected override string GetAnimNameForState(EnemyState st)
	{
		string	ret	= base.GetAnimNameForState(st);
		switch (st)
		{
		case EnemyState.pain:
			{
				if (base.State == EnemyState.attack)
				{
					ret	= "painAttack";
					// painAttack starts from the current clip time, so the attack pose continues
					// smoothly into it.
					ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.takeStartTimeFromCurrent);
				}
				else if (base.State == EnemyState.coming)
				{
					ret	= "painRun";
				}
				else if (base.State == EnemyState.forceReseting)
				{
					ret	= null;
				}
				break;
			}
		case EnemyState.kick:
			{
				ret	= "kickout";
				break;
			}
		}
		return	ret;
	}
}
