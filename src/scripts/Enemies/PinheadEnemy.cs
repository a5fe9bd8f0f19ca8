/*
 * Runs a pinhead enemy that walks toward Vector3.zero and raises spikes in a block state, then
 * cycles through block, attack and parry once it has come within attack range. attackMode, set
 * when coming ends within attackDistance and cleared by a kick, steers GotoState,
 * SwitchToNextState and GetAnimNameForState toward that loop. Hits landing while the spikes are
 * fully up wound the player, limited by the woundDelay cooldown, and GetHitMulByState cuts damage
 * at those same moments. During attack a slow-motion time scale is held and released in
 * ExitFromState. A blockIdleTime special parameter can replace the random idle timeout.
 */
using UnityEngine;

public class PinheadEnemy : BaseEnemy
{
	private EnemyTemplateParam.PinheadTemplate	template;
		
	/// <summary>
	/// True once the pinhead has reached attack range; it makes block alternate with attack instead
	/// of retracting the spikes.
	/// </summary>
	private bool	attackMode	= false;
		
	/// <summary>
	/// Id of the slow-motion scale added on attack; -1 means none is active.
	/// </summary>
	private int		timeScaleId	= -1;
	/// <summary>
	/// Cooldown between player wounds; -1 means no cooldown is running.
	/// </summary>
	private float	woundDelay	= -1f;
	/// <summary>
	/// Override from SetSpecialParam; -1 or any value not above zero means the template's random
	/// timeout is used.
	/// </summary>
	private float	blockIdleTimeout = -1f;
		
	/// <summary>
	/// Created once on the first init and updated every frame.
	/// </summary>
	ColorBlinkerUpdated blinkUpdater;
		

	public PinheadEnemy()
	{
	}
		
		
	public override void UpdMoving()
	{
		base.UpdMoving();
		
		if (blinkUpdater != null)
			blinkUpdater.Update();
			
		if (woundDelay >= 0f)
		{
			// Counts the cooldown down and parks it at -1, so the woundDelay <= 0 check in
			// MakePain passes again.
			woundDelay -= Timer.AbsoluteDelta;
			if (woundDelay <= 0f)
				woundDelay = -1f;
		}
		
		if (State == EnemyState.block)
		{
			// While blocking, a tap recorded on this enemy is cleared.
			if (TouchController.instance.lastTapEnemy == this)
			{
				TouchController.instance.lastTapEnemy	= null;
			}
		}
	}
		
		
	protected override void InitTemplate()
	{
		template = (EnemyTemplateParam.PinheadTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.pinhead);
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
		case EnemyState.coming:
			{
				movement.StartTargeting(Vector3.zero, template.comingSpeed);
				stateConditions.waitAnim	= true;
				stateConditions.minDist	= template.attackDistance;
				// With andAllConditions false, either the animation wait or the distance condition
				// can end coming; both are not required.
				stateConditions.andAllConditions = false;
				break;
			}
		case EnemyState.block:
			{
				stateConditions.waitAnim	= true;
				woundDelay					= -1f;
				// Priority is random template time, then the maximum while the player's wound
				// screen warns, then a positive blockIdleTimeout override.
				float idleTimeout = template.blockIdleTimeout.GetRandom();
				if(PlayerController.instance.woundScreen!=null &&
					PlayerController.instance.woundScreen.IsWarning)
				   idleTimeout = template.blockIdleTimeout.max;
				if(blockIdleTimeout>0)
					idleTimeout = blockIdleTimeout;
				// In attack mode the chain has no hairs_exit, so block loops into attack. Coming
				// from attack it goes straight to idle, otherwise it parries first. Outside attack
				// mode the spikes rise, hold, and retract.
				if (attackMode)
				{
					if (State == EnemyState.attack)
					{
						ani.AddAnimChain("hairs_idle", idleTimeout);
					}
					else
					{
						ani.AddAnimChain("hairs_parry");
						ani.AddAnimChain("hairs_idle", idleTimeout);
					}
				}
				else
				{
					ani.AddAnimChain("hairs");
					ani.AddAnimChain("hairs_idle", idleTimeout);
					ani.AddAnimChain("hairs_exit");
				}
				if (myCollider != null)
					myCollider.fatTouchFactor = 0.0f;
				break;
			}
		case EnemyState.pain:
			{
				stateConditions.waitAnim	= true;
				break;
			}
		case EnemyState.kick:
			{
				attackMode = false;
				stateConditions.waitAnim	= true;
				movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, CalculateThrowDistance(template.kickoutDistance)), template.kickoutTime);
				break;
			}
		case EnemyState.attack:
			{
				DefferedEvent	dEvent = new DefferedEvent(template.attackDelay, DefferedEvent.eType.playerAttack);
				dEvent.AddToRoot(ref rootDefferedEvent);
					
				stateConditions.waitAnim	= true;
				// The id is kept so ExitFromState can remove exactly this scale.
				timeScaleId					= Timer.instance.AddTimeScale(template.attackSlowmo);
				break;
			}
		case EnemyState.parry:
			{
				stateConditions.waitAnim	= true;
				break;
			}
		case EnemyState.init:
			{
				attackMode	= false;
				// Expects a child named Spikes under ModelAnim; the blinker is built once and
				// reused on later inits.
				Transform	trHairs		= ModelAnim.transform.Find("Spikes");
				Renderer	rHair	= trHairs.GetComponent<Renderer>();
				if (blinkUpdater == null)
				{
					blinkUpdater	= new ColorBlinkerUpdated(rHair.material, template.colorBlinker);
				}
				break;
			}
		}
	}
	
	protected override	void	HideModel(bool isHide)
	{
		base.HideModel(isHide);
		// Every child renderer is toggled, along with what the base hides.
		Renderer[]	rArray	= ModelAnim.gameObject.GetComponentsInChildren<Renderer>();
		if (rArray != null)
		{
			for (int i = 0; i < rArray.Length; ++i)
				rArray[i].enabled	= !isHide;
		}
	}

	protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
	{
		if (!base.ExitFromState(oldState, newState))
			return	false;
		
		switch (oldState)
		{
			case EnemyState.block:
			{
				if (myCollider != null)
					myCollider.fatTouchFactor = TouchController.instance.fatTouchFactor;
				// Drops any unplayed block clips so the next state starts clean.
				ani.ClearAnimChain();
				break;
			}
				
			case EnemyState.coming:
			{
				// Leaving coming within attack range switches the pinhead into its attack loop for
				// good, until a kick.
				if (GetPlayerDistance() <= template.attackDistance)
					attackMode	= true;
				break;
			}
				
			case EnemyState.attack:
			{
				if (timeScaleId != -1)
				{
					Timer.instance.DelTimeScale(timeScaleId);
					timeScaleId	= -1;
				}
				break;
			}
		}
			
		return	true;
	}

	protected override EnemyState SwitchToNextState()
	{
		EnemyState	ret = base.SwitchToNextState();
			
		switch (State)
		{
		// Born, parry and attack all fall back into block.
		case EnemyState.born:
		case EnemyState.parry:
		case EnemyState.attack:
			{
				ret	= EnemyState.block;
				break;
			}
		case EnemyState.coming:
			{
				if (GetPlayerDistance() <= template.attackDistance)
				{
					ret	= EnemyState.block;
				}
				else
				{
					// When far away, blockAfterWalkPercent decides between blocking and a forced
					// restart of coming.
					if (GameUtils.ChanceIsSucessfull(template.blockAfterWalkPercent))
					{
						ret	= EnemyState.block;
					}
					else
					{
						ret	= EnemyState.coming;
						eState	= EnemyState.forceReseting;
					}
				}
				break;
			}
		case EnemyState.block:
			{
				// Attack mode always attacks after block. Otherwise walkAfterBlockPercent chooses
				// walking or a forced repeat of block.
				if (attackMode)
				{
					ret	= EnemyState.attack;
				}
				else
				{
					if (GameUtils.ChanceIsSucessfull(template.walkAfterBlockPercent))
					{
						ret	= EnemyState.coming;
					}
					else
					{
						eState	= EnemyState.forceReseting;
						ret	= EnemyState.block;
					}
				}
				break;
			}
		case EnemyState.kick:
			{
				ret	= EnemyState.block;
				break;
			}
		}
			
		return	ret;
	}
		
	protected override string GetAnimNameForState(EnemyState st)
	{
		string	ret	= base.GetAnimNameForState(st);
		switch (st)
		{
		case EnemyState.block:
			{
				// These names match the first clip of the chain GotoState builds for block.
				if (attackMode && State == EnemyState.attack)
				{
					ret	= "hairs_idle";
				}
				else
				{
					ret	= attackMode ? "hairs_parry" : "hairs";
				}
				break;
			}
		case EnemyState.attack:
			{
				ret	= "attack";
				break;
			}
		case EnemyState.parry:
			{
				ret	= "parry";
				break;
			}
		case EnemyState.pain:
			{
				// The integer Random.Range excludes the upper bound, so this picks pain1, pain2 or
				// pain3.
				ret	= "pain" + Random.Range(1, 4);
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
		
	public override void MakePain(EnemyState painState)
	{
		if (painState != EnemyState.death)
		{
			switch (State)
			{
			case EnemyState.block:
				{
					// The spikes count as fully up in hairs_idle, or in hairs after
					// staminaKillDelay seconds. With a delay of 0.3, a hit 0.5 s into hairs
					// counts.
					bool	isInIdle	= false;
					if (ani.CurrentClipName == "hairs_idle")
					{
						isInIdle	= true;
					}
					else if (ani.CurrentClipName == "hairs" && ani.CurTime > template.staminaKillDelay)
					{
						isInIdle	= true;
					}
						
					// Spell kills and a running cooldown spare the player. Only a hit during
					// hairs_exit gets through as pain.
					if (isInIdle && killType != GameStats.eKillType.spell && woundDelay <= 0f)
					{
						PlayerController.instance.DoWound();
						woundDelay	= template.woundDeathDelay;
					}
							
					if (!isInIdle && ani.CurrentClipName == "hairs_exit")
					{
						painState	= EnemyState.pain;
					}
					else
					{
						painState	= EnemyState.none;
					}
					break;
				}
			case EnemyState.coming:
				{
					painState	= EnemyState.pain;
					break;
				}
			case EnemyState.pain:
				{
					painState	= EnemyState.pain;
					break;
				}
			case EnemyState.attack:
				{
					// A hit during attack turns into a parry.
					painState	= EnemyState.parry;
					break;
				}
			case EnemyState.parry:
				{
					painState	= EnemyState.none;
					// A hit during a parry only blends a pain clip over it.
					ani.AddBlend("pain" + Random.Range(1, 4), -1f, 0.05f, false, true);
					break;
				}
			default:
				{
					painState	= EnemyState.none;
					break;
				}
			}
		}
			
		base.MakePain(painState);
	}
		
	public override bool	IsVulnerability()
	{
		if (eState == EnemyState.block)
			return	true;

		return	base.IsVulnerability();
	}
		
	protected override float	GetHitMulByState(EnemyState st)
	{
		float	ret	= base.GetHitMulByState(st);
		switch (st)
		{
		case EnemyState.block:
			{
				if (ani.CurrentClipName == "hairs_idle")
				{
					// 0.01 lets through 1% of the damage, so a 100 hit deals 1 while the spikes
					// are up.
					ret	= 0.01f;
				}
				else if (ani.CurrentClipName == "hairs" && ani.CurTime > template.staminaKillDelay)
				{
					ret	= 0.01f;
				}
				else
				{
					ret	= 1f;
				}
				break;
			}
		}
		return	ret;
	}
	
	public override void SetSpecialParam(ESpecParamId paramId, string paramValue)
	{
		base.SetSpecialParam(paramId, paramValue);
		switch (paramId)
		{
		case ESpecParamId.blockIdleTime:
		{
			// An empty value falls back to the template; otherwise the value is parsed with
			// invariant culture, so "1.5" gives 1.5 seconds.
			if(string.IsNullOrEmpty(paramValue))
				blockIdleTimeout = -1f;
			else
				blockIdleTimeout = float.Parse(paramValue, System.Globalization.CultureInfo.InvariantCulture);
		}break;
		}
	}
}
