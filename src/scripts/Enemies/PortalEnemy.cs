/*
 * Runs a portal that plays its opening effects, spawns enemies from its template's spawns list,
 * then closes and destroys itself. States run init, born, then alarm and attack in turn while
 * spawnLeftQuantity is above zero, then disappear and destroy; each attack spawns at most one
 * monster. The portal effect id and the looping sound live in fields and are released on closing
 * or on destroy. Special parameters can override the count, the delay between spawns and which
 * spawn entry is used. It reports itself not vulnerable and plays no animations.
 */
using UnityEngine;

public class PortalEnemy : BaseEnemy
{
	private	EnemyTemplateParam.PortalTemplate	template;
		
	/// <summary>
	/// Spawns still to make; each attack uses one.
	/// </summary>
	private	int				spawnLeftQuantity	= 0;
	/// <summary>
	/// Index into template.spawns; every spawn uses this same entry.
	/// </summary>
	private	int				spawnIndex			= 0;
	private	float			spawnDelay		= 1f;
	/// <summary>
	/// Id of the portal effect; -1 means none is alive.
	/// </summary>
	private	int				fxId			= -1;
	/// <summary>
	/// Countdown after disappear starts before the portal effect is deleted; -1 means inactive.
	/// </summary>
	private	float			hideDelay		= 0f;
	private ISoundEntity	loopSound		= null;


	public PortalEnemy() { }

	public override void UpdMoving()
	{
		base.UpdMoving();
		// The countdown only runs in disappear, and deleting the effect resets fxId so OnDestroy
		// does not delete it twice.
		if (eState == EnemyState.disappear)
		{
			if (hideDelay >= 0f)
			{
				hideDelay -= Time.deltaTime;
				if (hideDelay <= 0f)
				{
					hideDelay = -1f;

					if (fxId != -1)
					{
						EffectManager.instance.DeleteEffect(fxId);
						fxId	= -1;
					}
				}
			}
		}
	}

	protected override void OnDestroy()
	{
		if (fxId != -1)
		{
			EffectManager.instance.DeleteEffect(fxId);
			fxId = -1;
		}
		if (loopSound != null)
		{
			loopSound.Release();
			loopSound	= null;
		}
		
		base.OnDestroy();
	}

	protected override void InitTemplate()
	{
		template			= (EnemyTemplateParam.PortalTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.portal);
		// A fresh random count is drawn each time the template is set up.
		spawnLeftQuantity	= template.spawnQuantity.GetRandom();
		spawnDelay			= template.spawnDelay;
		spawnIndex			= 0;
		fxId				= -1;
	}

	public override EnemyTemplateParam.BaseTemplate GetTemplate()
	{
		return	template;
	}

	protected override void GotoState(EnemyState newState)
	{
		base.GotoState(newState);
		
		// The effect faces the spawn rotation's flattened forward. When that is nearly vertical
		// (horizontal length 0.1 or less), it falls back to world forward.
		Vector3	fxRot	= movement.spawnRotate * Vector3.forward;
		fxRot.y = 0;
		if (fxRot.sqrMagnitude > 0.01f)
			fxRot.Normalize();
		else
			fxRot = Vector3.forward;
			
		switch (newState)
		{
		case EnemyState.alarm:
			{
				EffectManager.instance.CreateEffect(template.spawnFx, transform.position, fxRot);
					
				// Alarm ends on a timer, after the spawn effect has had time to play.
				stateConditions.timeout		= template.spawnAfterEffectDelay;
				stateConditions.waitAnim	= false;
				break;
			}
		case EnemyState.attack:
			{
				if (spawnLeftQuantity > 0)
				{
					spawnLeftQuantity--;
					// The spawn point is spawnOffset taken in ModelAnim's local space. An index
					// outside spawns throws.
					EnemesManager.instance.SpawnMonster(template.spawns[spawnIndex], GetInnerSpawnBone().TransformPoint(template.spawnOffset), (BaseEnemy.SpecialParam[])null);
				}
				
				// The timeout is set even when nothing spawned, so the last attack still waits
				// before closing.
				stateConditions.timeout = spawnDelay;
				break;
			}
		case EnemyState.disappear:
			{
				// The hide countdown only starts when a portal effect exists.
				hideDelay					= fxId != -1 ? template.fxHideDelay : -1f;
				
				myFxSystem.SetParticles(template.startFx);
				stateConditions.waitFxEnding= true;

				if(loopSound!=null)
				{
					loopSound.Release();
					loopSound = null;
				}
				break;
			}
		case EnemyState.init:
			{
				loopSound = null;
				if (TutorialManager.instance.IsNeedPortalCloseTutor)
				{
					TutorialManager.instance.StartPortalCloseTutorial(this);
				}
				break;
			}
		case EnemyState.born:
			{
				myFxSystem.SetParticles(template.startFx);
				stateConditions.waitFxEnding = true;
				// The id is kept so the effect can be removed when closing or on destroy.
				fxId = EffectManager.instance.CreateEffect(template.portalFx, transform.position, fxRot);
				break;
			}
		}
	}
		
	protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
	{
		if (!base.ExitFromState(oldState, newState))
			return	false;
			
		switch (oldState)
		{
		case EnemyState.born:
			{
				if (template.loopSound != null)
				{
					// The loop starts when born ends, at the portal's position and full volume.
					loopSound	= SoundSystem.instance.PlaySound(template.loopSound, 
					                                            GetPos(), 
					                                            1f);
					if (loopSound != null)
						loopSound.loop	= true;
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
		case EnemyState.init:
			{
				ret	= EnemyState.born;
				break;
			}
		case EnemyState.born:
			{
				// A count of zero goes straight from born to closing without spawning.
				if (spawnLeftQuantity > 0)
					ret	= EnemyState.alarm;
				else
					ret	= EnemyState.disappear;
				break;
			}
		case EnemyState.alarm:
			{
				ret	= EnemyState.attack;
				break;
			}
		case EnemyState.attack:
			{
				if (spawnLeftQuantity > 0)
					ret	= EnemyState.alarm;
				else
					ret	= EnemyState.disappear;
				break;
			}
		case EnemyState.disappear:
			{
				ret	= EnemyState.destroy;
				break;
			}
		}
			
		return	ret;
	}
		
	protected override string GetAnimNameForState(EnemyState st)
	{
		return	null;
	}
		
	public override bool IsVulnerability()
	{
		return	false;
	}
		
	public override Transform	GetInnerSpawnBone()
	{
		return	ModelAnim.transform;
	}

	public override void ThrowOut()
	{
	}

	public override void SetSpecialParam(ESpecParamId paramId, string paramValue)
	{
		base.SetSpecialParam(paramId, paramValue);
		switch (paramId)
		{
		case ESpecParamId.counter:
			{
				// Parsed with the current culture; bad text throws FormatException.
				spawnLeftQuantity	= int.Parse(paramValue);
				break;
			}
		case ESpecParamId.delay:
			{
				spawnDelay	= float.Parse(paramValue, System.Globalization.CultureInfo.InvariantCulture);
				break;
			}
		case ESpecParamId.behaviourType:
			{
				spawnIndex = int.Parse(paramValue);
				break;
			}
		}
	}
}
