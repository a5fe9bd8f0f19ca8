/*
 * Runs a rider: a mount that moves along animation tracks and carries an InsideModel rider, which
 * throws skull enemies. Init builds the rider, a skull Rocket held in its hand, and the collider;
 * UpdMoving follows the rider's state to show, fire or hide that held skull. Damage never puts the
 * mount itself in pain. It hurts the rider until normalized HP drops to killCyclopHpRel, then the
 * rider dies and the mount switches to attack and charges toward Vector3.zero. When that track
 * ends the mount disappears and the player loses health.
 */
using UnityEngine;

public class RiderEnemy : BaseEnemy
{
	private EnemyTemplateParam.RiderTemplate	template;
		
	/// <summary>
	/// Created on init and released on destroy.
	/// </summary>
	private InsideModel	riderInside	= null;
		
	/// <summary>
	/// The skull shown in the rider's hand; the thrown skull is a separately spawned enemy.
	/// </summary>
	private Rocket		projectile	= null;
		
	public RiderEnemy() { }
		
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		if (riderInside != null)
		{
			riderInside.ReleaseAll();
			riderInside = null;
		}
	}
		
	public override void UpdMoving()
	{
		base.UpdMoving();
			
		if (riderInside != null)
		{
			riderInside.Update();
				
			switch (riderInside.State)
			{
			case InsideModel.EInsideState.idle:
				{
					if (projectile != null && projectile.gameObject.active == false)
						projectile.gameObject.SetActiveRecursively(true);
					break;
				}
			case InsideModel.EInsideState.attack:
				{
					if (riderInside.makeAttack)
					{
						// makeAttack is consumed here, so each throw spawns exactly one skull at
						// the hand's position.
						riderInside.makeAttack	= false;

						EnemesManager.instance.SpawnMonster(eEnemyID.skull, projectile.transform.position, (BaseEnemy.SpecialParam[])null);
						
						// The newly spawned skull is expected to be enemyRoot; only then does it
						// get the template's flight curve.
						if (EnemesManager.instance.enemyRoot.EnemyId == eEnemyID.skull)
						{
							EnemesManager.instance.enemyRoot.movement.SetCorrectionCurve(template.projectileFlyCurve);
						}
						else
						{
							Debug.LogWarning("" + Time.time + ": Warning! unknown spawn.");
						}
	
						if (projectile != null)
							projectile.gameObject.SetActiveRecursively(false);
					}
						
					// The held skull reappears once the attack clip passes
					// activateSkullInHandDelay seconds.
					if (projectile != null && projectile.gameObject.active == false &&
							riderInside.Ani["attack"].time >= template.activateSkullInHandDelay)
					{
						projectile.gameObject.SetActiveRecursively(true);
					}
					break;
				}
			case InsideModel.EInsideState.pain:
				{
					if (projectile != null && projectile.gameObject.active == true)
						projectile.gameObject.SetActiveRecursively(false);
					break;
				}
			}
		}
	}
		
	private void	CreateProjectile()
	{
		projectile	= Rocket.CreateInstance(template.projectileModel);
		// The skull is tied with zero offset to the bone named bornBone under the rider's
		// animation transform.
		projectile.SetTie(GameUtils.FindBoneWithName(riderInside.Ani.transform, template.bornBone), Vector3.zero);
		projectile.SetState(Rocket.EState.tied);
	}
		
	protected override void InitTemplate()
	{
		template = (EnemyTemplateParam.RiderTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.rider);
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
		case EnemyState.init:
			{
				riderInside	= new InsideModel(this, template.cyclopModel, template.saddleBone);
				riderInside.SetAttackDelay(template.attackDelay, template.attackTimeout);
				riderInside.SetPainTimeout(template.painTimeout);
				riderInside.SetState(InsideModel.EInsideState.idle);
					
				CreateProjectile();
				// Kept hidden until the rider's idle state shows it.
				if (projectile != null)
					projectile.gameObject.SetActiveRecursively(false);
					
				CreateCollider(template.collider);
				break;
			}
		case EnemyState.born:
			{
				stateConditions.waitAnim	= false;
				if (template.bornTrack != null)
				{
					movement.ChangeTrackClip(template.bornTrack);
					movement.StartTrack(template.bornTrack.name);
						
					// Born ends when the track stops, not on an animation.
					stateConditions.waitTrackStop	= true;
				}
				break;
			}
		case EnemyState.coming:
			{
				if (template.walkTrack != null)
				{
					movement.ChangeTrackClip(template.walkTrack);
					movement.StartTrack(template.walkTrack.name);
				}
				break;
			}
		case EnemyState.attack:
			{
				// The charge uses the template correction curve turned by -90 degrees; its track
				// ending ends attack.
				movement.SetCorrectionCurve(template.pigAttackTrackCorrection);
				movement.SetCorrectionAngle(-90f);
				movement.StartTargeting(Vector3.zero, template.pigAttackSpeed);
					
				stateConditions.waitTrackStop	= true;
				break;
			}
		case EnemyState.disappear:
			{
				// Reaching disappear means the charge went through, so the player loses health.
				PlayerController.instance.ReduceHealth(false);
				break;
			}
		case EnemyState.death:
			{
				// A rider already dead, or still in born, is not set to death again.
				if (riderInside.State != InsideModel.EInsideState.death &&
				    riderInside.State != InsideModel.EInsideState.born)
				{
					riderInside.SetState(InsideModel.EInsideState.death);
				}
				break;
			}
		}
	}
		
	protected override EnemyState SwitchToNextState()
	{
		EnemyState	ret = base.SwitchToNextState();
			
		switch (State)
		{
		case EnemyState.init:
			{
				// init leads to born, then coming; attack leads to disappear. Coming has no exit
				// here, so it leaves only through MakePain's switch to attack or the base choice.
				ret	= EnemyState.born;
				break;
			}
		case EnemyState.born:
			{
				ret	= EnemyState.coming;
				break;
			}
		case EnemyState.attack:
			{
				ret	= EnemyState.disappear;
				break;
			}
		}
			
		return	ret;
	}
		
	protected override string GetAnimNameForState(EnemyState st)
	{
		string ret = base.GetAnimNameForState(st);
		switch (st)
		{
		case EnemyState.born:
			{
				ret	= "walk";
				break;
			}
		default:
			{
				// Every state but born plays no mount clip.
				ret	= null;
				break;
			}
		}
			
		return	ret;
	}
		
	public override void MakePain(EnemyState painState)
	{
		if (painState != EnemyState.death)
		{
			// The mount never enters pain; hits go to the rider instead.
			painState	= EnemyState.none;
				
			if (painState != EnemyState.attack)
			{
				if (riderInside != null && riderInside.State != InsideModel.EInsideState.death)
				{
					// With killCyclopHpRel 0.3, HP at 25 of 100 gives 0.25, which kills the rider
					// and starts the charge.
					if (hits.HpNormalized <= template.killCyclopHpRel)
					{
						riderInside.SetState(InsideModel.EInsideState.death);
						ChangeState(EnemyState.attack);
					}
					else
					{
						riderInside.SetState(InsideModel.EInsideState.pain);
					}
				}
			}
		}
			
		base.MakePain(painState);
	}
		
	public override Quaternion	TurnToPlayer(Vector3 pos)
	{
		// For pos (0,0,10), dir is (0,0,-10) and Cross(dir, up) is (10,0,0), so the mount faces
		// sideways to the line toward the origin. A pos straight above or below the origin gives
		// identity.
		Vector3	dir	= -(pos);
			
		dir.y	= 0.0f;
		if (dir.sqrMagnitude > 0.0f)
		{
			dir = Vector3.Cross(dir, Vector3.up);
			return	Quaternion.LookRotation(dir, Vector3.up);
		}
		else
		{
			return	Quaternion.identity;
		}
	}
}
