/*
 * Runs a boss enemy through a state machine: approach, shield block, ambush and attack, parry, and
 * a scripted death. GotoState sets up each state as it is entered, and UpdMoving does the
 * per-frame work of the current state. SwitchToNextState picks the next state when the current
 * one's conditions finish, and ExitFromState tidies up on the way out. Player hits arrive through
 * BossHit and MakeExternDamage; while the shield holds, MakeShieldHit drains shieldPower, hides
 * shield bones one by one and updates the boss progress bar. A parry landed in the window after an
 * attack starts exposes the body for a limited time, and bossAsCommon mode skips bat spawning, the
 * wait for wave deaths and the death cutscene.
 */
using UnityEngine;
using System;
																								
public class NesferatuEnemy: BossEnemy
{
	EnemyTemplateParam.NesferatuTemplate template;
	
	BaseItem itemShield=null;
	BaseItem itemSword=null;
	BaseItem itemCrown=null;
	/// <summary>
	/// Shield bones; index 0 holds the base bone, so when parts are hidden from the end of the
	/// array the base goes last.
	/// </summary>
	Transform[] shieldParts;
	/// <summary>
	/// Count of shield parts still visible; MakeShieldHit counts it down to match the remaining
	/// shieldPower.
	/// </summary>
	int partsLeft;
	
	EffectAnimAlphaBlend aniAlphaBlend=null;	
	/// <summary>
	/// Attack point and attack within that point, both chosen when leaving ambush and read when the
	/// attack plays.
	/// </summary>
	int nAttackPoint=0;
	int nAttackIndex=0;
	/// <summary>
	/// World-space attack positions built in InitTemplate from the template's bone name and offset
	/// pairs.
	/// </summary>
	GameUtils.TransformPoint[] attackPoints;
	
	float shieldPower=1000;
	float shieldPowerMax=1000;
	/// <summary>
	/// Shield power per visible part, set by GetShieldParts as shieldPower divided by the part
	/// count.
	/// </summary>
	float partPower=10;
	
	/// <summary>
	/// Gates the additive pain blends played while the boss is parried and taking hits.
	/// </summary>
	TimeCountdownValue painRetryTimer;
	/// <summary>
	/// Length of the exposure window after a parry; each parry lengthens it by
	/// template.exposedTimeIncrement.
	/// </summary>
	TimeCountdownValue hitEnableTimer;
	
	/// <summary>
	/// In block states a positive timeout counts down, -1 means a bat spawn is due, and 0 means the
	/// spawn is done.
	/// </summary>
	TimeCountdownValue actionDelay;
	
	/// <summary>
	/// Wave death count that ends blocking; entering block sets it to the current count plus 4.
	/// </summary>
	int waitEnemesDeathCount=-1;
	
	/// <summary>
	/// -1 before any attack, above 0 while counting down in unscaled time, and exactly 0 once a
	/// parry is allowed.
	/// </summary>
	float attackBlockTimer=-1f;
	/// <summary>
	/// Time scale for attack slow motion; it starts at template.attackSlowmoScale and moves toward
	/// 1 as states end.
	/// </summary>
	float attackSlowMoVal=1f;
	
	Renderer refRenderer;
	
	Animation refDeathBatAni=null;
	/// <summary>
	/// 0 while the bat's "start" clip plays, 1 after "finish" has been started.
	/// </summary>
	int deathBatState=0;
	Material deathBatMaterial;
	Color deathColorBeg=Color.white;
	
	bool bossAsCommon=false;
	bool hideGui=false;
	
	/// <summary>
	/// Seconds until the death camera jump; -1 means none is pending.
	/// </summary>
	float deathCamDelay=-1f;
	TrackAniModifier deathCamModificator=null;
	
	/// <summary>
	/// Attack point and index forced through SetSpecialParam; -1 means random, and each forced
	/// value is used once.
	/// </summary>
	int nAttackPointForce=-1;
	int nAttackIndexForce=-1;
	
	// Initialize a parameters of the object from template source 
	protected override void InitTemplate()
	{
		template=(EnemyTemplateParam.NesferatuTemplate)EnemyTemplateParam.GetTemplate(eEnemyID.nesferatu);
		
		if(template.attackPoints==null)
			attackPoints=null;
		else
		{
			// Copies each template attack point into a TransformPoint so it can be resolved for
			// the camera below.
			int i,nPoints=template.attackPoints.Length;
			
			attackPoints=new GameUtils.TransformPoint[nPoints];
			
			for(i=0; i<nPoints; i++)
			{
				attackPoints[i]=new GameUtils.TransformPoint();
				attackPoints[i].name=template.attackPoints[i].boneName;
				attackPoints[i].pos=template.attackPoints[i].pos;
			}
			
			GameUtils.SetupTransformPointsForCamera(attackPoints);
		}
		
		// Pain retry uses the template delay; the exposure window starts at template.exposedTime
		// and grows with each parry.
		painRetryTimer=new TimeCountdownValue(template.painAniRetryDelay, true);
		hitEnableTimer=new TimeCountdownValue(template.exposedTime);
		
		actionDelay=new TimeCountdownValue(1f);
		
		shieldPowerMax=template.shieldPower;	
		
		nAttackPointForce=-1; nAttackIndexForce=-1;
	}
	
	public override EnemyTemplateParam.BaseTemplate GetTemplate()
	{
		return template;
	}
	
	public override void UpdMoving()
	{
		base.UpdMoving();
		
		if(aniAlphaBlend!=null)
			aniAlphaBlend.Update();
		
		switch(State)
		{
		case EnemyState.attack:
			// The attack prepare clip has finished and the real attack has not started yet;
			// waitAnim stops this block from firing twice.
			if(!ModelAnim.isPlaying && !stateConditions.waitAnim)
			{
				SetAlphaBlend(false);

				// Falls back to "attack_1" when the template defines no attack points.
				int attackIndex=1;
				if(attackPoints!=null)
					attackIndex=template.attackPoints[nAttackPoint].attacks[nAttackIndex].aniIndex;
				ani.StartAnimation("attack_"+attackIndex);
				
				// Player damage is queued to land attackDamageDelay after the swing starts.
				DefferedEvent anEvent=new DefferedEvent(template.attackDamageDelay, DefferedEvent.eType.playerAttack);
				anEvent.AddToRoot(ref rootDefferedEvent);

				stateConditions.waitAnim=true;
				// A parry is accepted only once this timer reaches exactly 0, so hits during the
				// first parryDelay seconds do nothing.
				attackBlockTimer=template.parryDelay;
				
				Timer.instance.AddTimeScale(template.attackSlowmoDelay, template.attackSlowmoTimeout, attackSlowMoVal);
			}
			
			if(attackBlockTimer>0)
			{
				// Unscaled time keeps the parry delay from stretching under the slow motion
				// started above.
				attackBlockTimer-=Timer.RealDelta;	// unscaled delta time
				if(attackBlockTimer<0)
					attackBlockTimer=0;
			}
			break;
		case EnemyState.block:
		case EnemyState.comingInBlock:
			// Entering block sets a 1 second timeout; when it expires it becomes -1, one bat
			// spawns, and it drops to 0, so there is one bat per block entry.
			if(actionDelay.timeout>0 && actionDelay.IsTimeout())
				actionDelay.timeout=-1;
			
			if(!bossAsCommon && actionDelay.timeout<0)
			{
				EnemesManager.instance.SpawnMonster(eEnemyID.bat, Vector3.zero, (BaseEnemy.SpecialParam[])null);
				actionDelay.timeout=0;
			}
			break;
		case EnemyState.death:
		case EnemyState.deathContinue:
			// The death sequence below runs only when the bat model was created in GotoState.
			if(refDeathBatAni)
			{
				if(deathCamDelay>=0)
				{
					deathCamDelay-=Time.deltaTime;
					// When the delay ends, the boss is placed at template.deathPosition facing the
					// player and the camera track starts, with one modifier reused.
					if(deathCamDelay<=0)
					{
						deathCamDelay=-1;
						movement.transform.rotation=TurnToPlayer(template.deathPosition);
						movement.transform.position=template.deathPosition;
						
						if(deathCamModificator==null)
						{
							deathCamModificator=new TrackAniModifier(false);
							CameraMoveControl.instance.modifiers.Insert(deathCamModificator);
						}
						
						deathCamModificator.ChangeAniclip(template.deathCameraTrack, true);
					}
				}
				
				if(!refDeathBatAni.isPlaying)
				{
					switch(deathBatState)
					{
					// The "start" clip has ended: death particles play, the "finish" clip starts
					// and the body is hidden.
					case 0:
						myFxSystem.SetParticles(EnemesManager.instance.enemes[DescriberIndex].geometry.deathFx);
										
						refDeathBatAni.Play("finish");
						ModelAnim.Stop();
						HideModel(true);
						deathBatState=1;
					
						// Every bat renderer gets the same material so that one alpha fade in
						// state 1 covers the whole model.
						deathBatMaterial=refDeathBatAni.GetComponentInChildren<Renderer>().material;
						foreach(Renderer refChild in refDeathBatAni.GetComponentsInChildren<Renderer>())
						{
							refChild.material=deathBatMaterial;
							refChild.gameObject.layer=1;
						}
						break;
					case 1:
						// The "finish" clip has ended: the enemy is destroyed, the camera modifier
						// is removed and the GUI is restored.
						ChangeState(EnemyState.destroy);
						if(deathCamModificator!=null)
						{
							CameraMoveControl.instance.modifiers.Delete(deathCamModificator);
							deathCamModificator=null;
						}
						
						if(hideGui)
						{
							GuiManager.instance.ActivateManager(true);
							hideGui=false;
						}
						
						break;
					}
				}
				else
				{
					switch(deathBatState)
					{
					case 0:
						// normalizedTime runs from 0 to 1 over the clip; it tints the body toward
						// template.deathColor and drops the sword once past deathDropSwordDelay.
						float progress=refDeathBatAni["start"].normalizedTime;					
						Color col=Color.Lerp(deathColorBeg, template.deathColor, progress);
						
						if(modelRenders!=null && modelRenders.Length>0)
							modelRenders[0].material.color=col;
						
						if(itemSword!=null && !itemSword.IsDropPhysic && progress>template.deathDropSwordDelay)
						{
							itemSword.AttachDropPhysic();
						}
						break;
					case 1:
						progress=refDeathBatAni["finish"].normalizedTime;
						col=deathBatMaterial.color;
						// Fades out over the first half of "finish"; for example progress 0.25
						// gives 0.5 after clamping, so alpha is 0.5, and progress 0.5 or more
						// gives alpha 0.
						col.a=Mathf.Lerp(1f, 0f, Mathf.Clamp01(progress*2));
						deathBatMaterial.color=col;
						break;
					}
				}
			}
			break;
		case EnemyState.born:
			// During birth the sword is tied to the body once its "born" clip stops playing.
			if(itemSword!=null && !itemSword.IsAniPlaying)
			{
				itemSword.TieItemToHost(ModelAnim.transform);
				itemSword.StartAnimation("tie");
			}
			break;
		}
	}
	
	void MakeTransparent(bool isTransparent)
	{
		// Swaps the body between the template's two materials and switches items to material 1
		// when transparent, 0 when not.
		refRenderer.material=isTransparent ? template.transparentMat : template.untransparentMat;
		if(itemShield!=null)
			itemShield.SwitchMaterial(isTransparent ? 1 : 0);
		if(itemSword!=null)
			itemSword.SwitchMaterial(isTransparent ? 1 : 0);
		if(itemCrown!=null)
			itemCrown.SwitchMaterial(isTransparent ? 1 : 0);
	}
	
	protected override void GotoState(EnemyState newState)
	{
		base.GotoState(newState);

		switch(newState)
		{
		case EnemyState.init:
			// Layer 1 at full progress shows an intact shield; MakeShieldHit lowers it and
			// switches to layer 0 when the shield breaks.
			GuiManager.instance.bossProgress.ProgressLayer=1;
			GuiManager.instance.bossProgress.Progress=1;
			
			// The Hips renderer is used by MakeTransparent and as the death tint's starting
			// colour.
			refRenderer=ModelAnim.transform.Find("Hips").GetComponent<Renderer>();
			
			attackSlowMoVal=template.attackSlowmoScale;
			break;
		case EnemyState.born:
			stateConditions.waitAnim=true;

            itemSword = BaseItem.CreateItem(BaseItem.eType.sword, ModelAnim.transform, ref rootItem,
                                                                          false);
		    if(itemSword!=null)
				GameUtils.SetLayer(itemSword.gameObject, EnemesManager.instance.defTransparentLayer);
			itemSword.StartAnimation("born", true);
			
			itemShield = BaseItem.CreateItem(BaseItem.eType.shield, ModelAnim.transform, ref rootItem,
                                                          false);
		    if(itemShield!=null)
				GameUtils.SetLayer(itemShield.gameObject, EnemesManager.instance.defTransparentLayer);
			itemShield.StartAnimation("born", true);
			
			// Must run after the shield item exists, because it reads bones under the shield's
			// transform and resets shieldPower.
			GetShieldParts();
			
			itemCrown = BaseItem.CreateItem(BaseItem.eType.crown, ModelAnim.transform, ref rootItem,
                                                          true);
		    if(itemCrown!=null)
				GameUtils.SetLayer(itemCrown.gameObject, EnemesManager.instance.defTransparentLayer);
			
			// The coffin is kept only in rootItem and is destroyed when the boss leaves the born
			// state.
			BaseItem itemCoffin = BaseItem.CreateItem(BaseItem.eType.coffin, ModelAnim.transform, ref rootItem,
                                                          false);
			itemCoffin.StartAnimation("born", true);
			
			break;
		case EnemyState.coming:
			movement.StartTargeting(Vector3.zero, template.comingSpeed);
			stateConditions.waitAnim=true;
			stateConditions.minDist=template.alarmDistance;
			stateConditions.andAllConditions=false;
			break;
		case EnemyState.block:
			stateConditions.waitAnim=true;
			// Throws the boss back along the line from the origin by the computed block distance,
			// timed to the animation.
			movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, CalculateThrowDistance(template.blockThrowDistance)), 
				template.blockThrowingTime);
			
			// Arms the 1 second countdown that UpdMoving turns into one bat spawn.
			actionDelay.timeout=1;
			actionDelay.Reset();
			
			waitEnemesDeathCount=GameStats.instance.InWaveDeathCount+4;
			
			stateConditions.andAllConditions=false;
			break;
		case EnemyState.unblock:
			stateConditions.waitAnim=true;
			break;
		case EnemyState.comingInBlock:
			movement.StartTargeting(Vector3.zero, template.comingBlockSpeed);
			stateConditions.waitAnim=true;
			stateConditions.minDist=template.alarmDistance;
			
			// Only the full boss waits for four more wave deaths before leaving its block
			// approach.
			if(!bossAsCommon)
				stateConditions.waitEnemyDeath=waitEnemesDeathCount;
			
			stateConditions.andAllConditions=false;
			break;
		case EnemyState.death:
			ani.ClearAnimChain();
			ani.ClearAllBlends();
			stateConditions.timeout=-1;
			
			// Common mode just plays the ordinary death animation; the boss gets the bat model,
			// slow motion, death camera and hidden GUI.
			if(bossAsCommon)
				stateConditions.waitAnim=true;
			else
			{
				refDeathBatAni=CreateTieAnimModel(template.deathBatModel, null, template.deathBatOffset);
				if(refDeathBatAni!=null)
				{
					timeLeft=-1;
					refDeathBatAni.Play("start");
					deathBatState=0;
					ani.StartAnimation("death");
					Timer.instance.AddTimeScale(template.deathSlowMo);
					
					// Starts the death tint from the body's current colour when the shader has
					// _Color, otherwise from white.
					deathColorBeg=refRenderer.material.HasProperty("_Color") ? refRenderer.material.color : Color.white;
					
					if(modelWithParticle!=null)
						modelWithParticle.ChangeTimeLimit(template.specDeathHideTimeout, -1);
				}
				
				if(template.deathCameraTrack!=null)
					deathCamDelay=template.deathCameraDelay;
				else
					deathCamDelay=-1;
				
				// The GUI stays hidden until the bat finishes or the object is destroyed.
				hideGui=true;
				GuiManager.instance.ActivateManager(false);
			}
			break;
		case EnemyState.kick:
			stateConditions.waitAnim=true;
			break;
		case EnemyState.alarm:
			stateConditions.waitAnim=true;
			
			// Backs off 10 units from the origin while fading out over the alarm clip.
			movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, 10), 1f);
			ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.forceBlendWithCurrent);
			ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.setBlendTimeout, 0.5f);
			
			MakeTransparent(true);
			SetAlphaBlend(true, "alarm", 0.5f, 1, 1, 0);
			break;
		case EnemyState.hide:
		{
			// Hide ends 1.2 seconds before the alarm clip would finish.
			stateConditions.timeout=ani.GetAnimationLength("alarm")-1.2f;
			
			movement.StartTargetSincAnim(movement.GetPointOnDistance(Vector3.zero, template.retreatDistance), 1f);
			ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.forceBlendWithCurrent);
			ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.setBlendTimeout, 0.5f);
			
			MakeTransparent(true);
			SetAlphaBlend(true, "alarm", 0.5f, 1, 1, 0);
			break;
		}
		case EnemyState.ambush:
		{
			// 35% of ambushes end almost at once after 0.1 s; the others wait a random 0.1 to 4 s.
			if(UnityEngine.Random.value<0.35f)
				stateConditions.timeout=0.1f;
			else
				stateConditions.timeout=UnityEngine.Random.Range(0.1f, 4);
			
			ModelAnim.Stop();
			
			MakeTransparent(true);
			// Stops the model and sets a blend whose first and last alpha are both 0.
			SetAlphaBlend(true, null, 0, 0.01f, 0, 0);
			break;
		}
		case EnemyState.attack:
			SetAlphaBlend(true, "attack", 0, 0.6f, 0, 0.5f);
			break;
		case EnemyState.parry:
			stateConditions.waitAnim=true;
			
			// Each parry adds exposedTimeIncrement before restarting the timer, so repeated
			// parries give longer exposure.
			hitEnableTimer.timeout+=template.exposedTimeIncrement;
			hitEnableTimer.Reset();
			
			MakeTransparent(false);
			break;
		}
	}
	
	void SetAlphaBlend(bool isSet, string aniName=null, float begBlendTime=0, float endBlendTime=1, float firstAlpha=0, float lastAlpha=0)
	{
		// Each call with isSet builds a fresh blend; turning it off first restores full alpha so
		// the model is not left faded.
		if(isSet)
		{
			aniAlphaBlend=new EffectAnimAlphaBlend();
			aniAlphaBlend.SetupBlend(ModelAnim.gameObject, ModelAnim, aniName, begBlendTime, endBlendTime, firstAlpha, lastAlpha);
		}
		else
		{
			if(aniAlphaBlend!=null)
			{
				aniAlphaBlend.SetMaxAlpha();
				aniAlphaBlend=null;
			}
		}
	}

	protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
	{
		if(!base.ExitFromState(oldState, newState))
			return false;
		
		switch(oldState)
		{
		case EnemyState.block:
		case EnemyState.comingInBlock:
			break;
		case EnemyState.born:
			// Leaving birth removes the coffin and ties the shield and sword to the body.
			BaseItem.DestroyItemFromList(BaseItem.eType.coffin, ref rootItem);
			
			if(itemShield!=null)
			{
				itemShield.TieItemToHost(ModelAnim.transform);
				itemShield.StartAnimation("tie");
			}
			
			if(itemSword!=null)
			{
				itemSword.TieItemToHost(ModelAnim.transform);
				itemSword.StartAnimation("tie");
			}
			break;
		case EnemyState.ambush:
			// Leaving ambush picks the attack point and attack, using a forced value once if one
			// was set, and teleports there.
			if(attackPoints==null)
				nAttackPoint=0;
			else
			{
				if(nAttackPointForce>=0)
				{
					nAttackPoint=nAttackPointForce;
					nAttackPointForce=-1;
				}
				else
					nAttackPoint=UnityEngine.Random.Range(0, attackPoints.Length);
				
				if(nAttackIndexForce>=0)
				{
					nAttackIndex=nAttackIndexForce;
					nAttackIndexForce=-1;
				}
				else
					nAttackIndex=UnityEngine.Random.Range(0, template.attackPoints[nAttackPoint].attacks.Length);
				
				movement.TeleportToPos(attackPoints[nAttackPoint].pos, attackPoints[nAttackPoint].rot);
			}
			
			SetAlphaBlend(false);
			break;
		case EnemyState.parry:
		case EnemyState.alarm:
		case EnemyState.attack:
		case EnemyState.hide:
			SetAlphaBlend(false);
			
			// Slow motion relaxes toward normal after each of these states; for example with scale
			// 0.4 and add 0.2 it goes 0.6, 0.8, then 1.0 and stays there.
			if(attackSlowMoVal<1)
			{
				attackSlowMoVal+=template.attackSlowmoScaleAdd;
				if(attackSlowMoVal>1)
					attackSlowMoVal=1;
			}		
			break;
		}
		return true;
	}
	
	protected override EnemyState SwitchToNextState()
	{
		EnemyState newState=base.SwitchToNextState();
		
		switch(State)
		{
		case EnemyState.coming:
			// Close enough to the player starts the alarm; otherwise forceReseting restarts the
			// same approach state.
			if(GetPlayerDistance()<=template.alarmDistance)
				newState=EnemyState.alarm;
			else
			{
				eState=EnemyState.forceReseting;
				newState=EnemyState.coming;
			}
			break;
		case EnemyState.block:
			newState=EnemyState.comingInBlock;
			break;
		case EnemyState.unblock:
			newState=EnemyState.coming;
			break;
		case EnemyState.comingInBlock:
			// Nearness to the player is checked before the wave death count, so a close boss
			// raises the alarm even when it could unblock.
			if(GetPlayerDistance()<=template.alarmDistance)
				newState=EnemyState.alarm;
			else if(GameStats.instance.InWaveDeathCount>=waitEnemesDeathCount)
				newState=EnemyState.unblock;
			else
			{
				eState=EnemyState.forceReseting;
				newState=EnemyState.comingInBlock;
			}
			break;
		case EnemyState.alarm:
			newState=EnemyState.ambush;
			break;
		case EnemyState.attack:
			newState=EnemyState.ambush;
			break;
		case EnemyState.parry:
			newState=EnemyState.hide;
			break;
		case EnemyState.hide:
			newState=EnemyState.ambush;
			break;
		case EnemyState.ambush:
			newState=EnemyState.attack;
			break;
		}
		
		return newState;
	}
	
	public override void MakePain(EnemyState painState)
	{
		// While parried, any pain other than death is replaced with none, so hits do not interrupt
		// the parry animation.
		switch(eState)
		{
		case EnemyState.parry:
			if(painState!=EnemyState.death)
				painState=EnemyState.none;
			break;
		}
		
		base.MakePain(painState);
	}
	
	protected override string GetAnimNameForState(EnemyState st)
	{
		string aniName=base.GetAnimNameForState(st);
		
		switch(st)
		{
		case EnemyState.coming:
			if(itemShield!=null)
				aniName="shield_walk";
			break;
		// The attack state plays the prepare clip for the chosen point; UpdMoving then plays the
		// real attack clip.
		case EnemyState.attack:
			if(attackPoints!=null)
				aniName="attack_p"+template.attackPoints[nAttackPoint].attackPrepareIndex;
			break;
		case EnemyState.hide:
			aniName="alarm";
			break;
		}
		return aniName;
	}
	
	protected override void BossHit()
	{
		switch(eState)
		{
		case EnemyState.coming:
			// A first hit on the shielded, approaching boss makes it block.
			if(itemShield!=null)
			{
				PlayHitEffect();
				
				ChangeState(EnemyState.block);
			}
			break;
		case EnemyState.comingInBlock:
			MakeShieldHit(PlayerController.instance.HitPower);
			break;
		case EnemyState.block:
			MakeShieldHit(PlayerController.instance.HitPower);
			break;
		case EnemyState.attack:
			// Hits before the parry window opens are ignored; once it is open, a hit parries and
			// passes the current slice number to the collider.
			if(attackBlockTimer==0f)
			{
				PlayParryEffect();
				ChangeState(EnemyState.parry);
				
				// make slice on attack
				if(colliderTransform)
				{
					colliderTransform.GetComponent<TouchEntityCollider>().SliceNumber=TouchController.instance.SliceNumber;
				}
			}
			break;
		case EnemyState.parry:
			// After the exposure window ends a hit sends the boss into hiding; before that it
			// damages the shield or the body.
			if(hitEnableTimer.IsTimeout())
				ChangeState(EnemyState.hide);
			else
			{
				if(itemShield==null)
				{
					Hit();
				}
				else
				{
					MakeShieldHit(PlayerController.instance.HitPower);
				}
				
				if(painRetryTimer.IsTimeout())
					ani.AddBlend("addPain"+UnityEngine.Random.Range(1, 5), -1, 0.1f, false, true);
			}
			break;
		case EnemyState.born:
			// Hits during the first bornNotHitTime seconds of the birth animation are ignored.
			if(ani.CurTime>template.bornNotHitTime)
			{
				PlayHitEffect();
				if(itemShield!=null)
				{
					ChangeState(EnemyState.block);
				}
			}
			break;
		}
	}
	
	
	void GetShieldParts()
	{
		shieldPower=shieldPowerMax;
		
		Transform shieldRoot=itemShield.transform.Find("Shield_Root");
		
		if(shieldRoot==null)
		{
			Debug.LogWarning(Time.time+": Warning! Shield_Root not found");
			return;
		}
		
		// Counts the children of Shield_Root to size the parts array.
		int nParts=0;
		foreach(Transform refPart in shieldRoot)
		{
			if(refPart!=null)
				nParts++;
		}
		
		if(nParts==0)
		{
			Debug.LogWarning(Time.time+": Warning! Shield_Root have not bones");
			return;
		}
		
		// Slot 0 is reserved for the base bone and the other children fill slots 1 and up, up to
		// the array length.
		shieldParts=new Transform[nParts];
		
		shieldParts[0]=null;
		nParts=1;
		
		foreach(Transform refPart in shieldRoot)
		{
			if(refPart.name==template.shieldBaseBone)
				shieldParts[0]=refPart;
			else if(nParts<shieldParts.Length)
				shieldParts[nParts++]=refPart;
		}
		
		if(shieldParts[0]==null)
		{
			Debug.LogWarning(Time.time+": Warning! Shield_Root have not bone name "+template.shieldBaseBone);
			shieldParts=null;
			return;
		}
		
		// For example a power of 1000 over 5 parts gives 200 per part.
		partPower=Mathf.Floor(shieldPower/shieldParts.Length);
		partsLeft=shieldParts.Length;
	}

	void MakeShieldHit(float damageValue)
	{
		if(killType==GameStats.eKillType.slice && hits.lastHitIsTap)	// we can take gold
			TouchController.instance.lastTapEnemy=this;
		
		PlayHitEffect();
		PlayerController.instance.lastHitPos=GetPos();
		
		shieldPower-=damageValue;
		if(shieldPower<0)
			shieldPower=0;
		
		// Rounds up to whole parts; with 200 per part, power 750 gives floor(949.9/200) = 4 parts,
		// and power 0 gives floor(199.9/200) = 0.
		int nRemaindedParts=Mathf.FloorToInt((shieldPower+partPower-0.1f)/partPower);
		if(nRemaindedParts<0)
			nRemaindedParts=0;
		
		// Hides parts from the end of the array, so the base bone in slot 0 disappears last, and
		// plays a break effect at each one.
		while(nRemaindedParts<partsLeft)
		{
			partsLeft--;
			shieldParts[partsLeft].localScale=Vector3.zero;
			
			CreateParticleSystem(template.shieldBreakFx, shieldParts[partsLeft]);
		}
		
		// A broken shield destroys the item, switches the bar to layer 0, and sends the boss to
		// alarm if it was approaching while blocking, or to hide otherwise.
		if(nRemaindedParts==0)
		{
			GuiManager.instance.bossProgress.ProgressLayer=0;
			GuiManager.instance.bossProgress.Progress=1;
			
			BaseItem.DestroyItemFromList(BaseItem.eType.shield, ref rootItem);
			itemShield=null;
			
			if(State==EnemyState.comingInBlock)
				ChangeState(EnemyState.alarm);
			else
				ChangeState(EnemyState.hide);
		}
		else
		{
			GuiManager.instance.bossProgress.ProgressLayer=1;
			GuiManager.instance.bossProgress.Progress=shieldPower/shieldPowerMax;
		}
	}
	
	void CreateParticleSystem(GameObject prefabFx, Transform parentTransform)
	{
		if(prefabFx==null)
			return;
		
		// The effect spawns at the parent's pose, or at the origin when there is no parent, and is
		// destroyed after its particle duration, or after 1 s without a ParticleSystem.
		Vector3 pos=Vector3.zero;
		Quaternion rot=Quaternion.identity;
		
		if(parentTransform!=null)
		{
			pos=parentTransform.position;
			rot=parentTransform.rotation;
		}
			
		GameObject fx=(GameObject)GameObject.Instantiate(prefabFx, pos, rot);
		if(fx!=null)
		{
			float destroyDelay=1;
			
			ParticleSystem fxPartSys=fx.GetComponent<ParticleSystem>();
			if(fxPartSys!=null)
				destroyDelay=fxPartSys.duration;
			
			GameObject.Destroy(fx, destroyDelay);
		}
	}
	
	void PlayParryEffect()
	{
		// The parry effect appears at an offset from the sword's tie bone, facing the spawn
		// direction.
		if(itemSword!=null)
			EffectManager.instance.CreateEffect(template.parryFx, 
			    itemSword.TieBone.TransformPoint(template.parryFxOffset), movement.spawnRotate*Vector3.forward);
	}
	
	public override void SetSpecialParam(ESpecParamId paramId, string paramValue)
	{
		base.SetSpecialParam(paramId, paramValue);
		
		switch(paramId)
		{
		case ESpecParamId.shieldPower:
			// The invariant culture makes a dot the decimal separator; the new maximum is applied
			// when GetShieldParts runs at birth.
			shieldPowerMax=float.Parse(paramValue, System.Globalization.CultureInfo.InvariantCulture);
			break;
		case ESpecParamId.attackPoint:
			// The value is "point,index", for example "2,1"; a missing index leaves it random.
			string[] tokens=paramValue.Split(new char[]{','});
			nAttackPointForce=(tokens==null || tokens.Length<=0) ? -1 : int.Parse(tokens[0]);
			nAttackIndexForce=(tokens==null || tokens.Length<=1) ? -1 : int.Parse(tokens[1]);
			break;
		case ESpecParamId.prepareForWave:
			SetupForWave(int.Parse(paramValue));
			break;
		}
	}
	
	void SetupForWave(int waveNum)
	{
		// Turns on common mode, which skips bat spawning, the wait for wave deaths and the death
		// cutscene.
		bossAsCommon=true;
	}
	
	protected override float GetHitMulByState(EnemyState st)
	{
		float hitMul=base.GetHitMulByState(st);
		
		switch(st)
		{
		case EnemyState.alarm:
			// The boss takes no hit damage while in the alarm state.
			hitMul=0;
			break;
		}
		
		return hitMul;
	}
	
	protected override void OnDestroy()
	{
		// Restores the GUI and removes the camera modifier if the object is destroyed partway
		// through the death sequence.
		if(!bossAsCommon && hideGui)
		{
			if(GuiManager.instance!=null)
				GuiManager.instance.ActivateManager(true);			
			hideGui=false;
		}
		
		if(deathCamModificator!=null)
		{
			CameraMoveControl.instance.modifiers.Delete(deathCamModificator);
			deathCamModificator=null;
		}
		
		base.OnDestroy();
	}
	
	public override void DoAfterDeath()
	{
		// After a bat death, resets state conditions and detaches the effect system's model.
		if(refDeathBatAni!=null)
		{
			stateConditions.ResetConditions();
			myFxSystem.SetModel(null);
		}
	}
	
	protected override void SetPause(bool isPause)
	{
		base.SetPause(isPause);
		
		// The shield and sword animations pause together with the body.
		if(itemShield!=null)
			itemShield.PauseAnimation(isPause);
		if(itemSword!=null)
			itemSword.PauseAnimation(isPause);
	}
	
	// public methods
	
	// if the monster currently does not attack the player 
	// but is just standing near and the player cannot hit him
	public bool IsInvisible
	{
		get
		{ 
			bool isInvisible=false;
			switch(State)
			{
			case EnemyState.ambush:	
				isInvisible=true;
				break;
			case EnemyState.hide:
				isInvisible=true;
				break;
			case EnemyState.attack:
				// During attack the boss counts as invisible until the real attack clip has
				// started.
				isInvisible=!stateConditions.waitAnim;
				break;
			}
			
			return isInvisible;
		}
	}
	
	public override bool IsMagicResist
	{
		get	{		return true;		}
	}
	
	public override void MakeExternDamage(float damage, GameStats.eKillType typeOfKill, int subtypeOfKill)
	{
		// While the shield has power, outside damage goes to the shield and records the kill type
		// that MakeShieldHit reads.
		if(shieldPower>0)
		{
			killType=typeOfKill;
			killSubType=subtypeOfKill;		
			
			MakeShieldHit(damage);
		}
		else
			base.MakeExternDamage(damage, typeOfKill, subtypeOfKill);
	}
	
	public override bool IsVulnerability()
	{
		// Ambushing, hiding or not-yet-launched attacks make the boss invulnerable, whatever the
		// base class reports.
		if(IsInvisible)
			return false;
		else
			return base.IsVulnerability();
	}
}
