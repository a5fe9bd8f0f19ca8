/*
 * Witch enemy that moves through init, born, hide, spellCast and attack, and is vulnerable only in
 * spellCast, standing, coming and attack. A hit short of death in spellCast, standing or attack
 * sends it into coming, where it flees to the opposite half of the screen. After fleeing it stands
 * or hides, depending on a vulnerability timer set when attack or spellCast begins. Each cast
 * picks a spell, flies it to the magic line and stores it as loot, which is dropped as a magic
 * bonus on death. Visibility comes from swapping a ghost material and setting alpha and colour on
 * the child renderer materials.
 */
using UnityEngine;



public class WitchEnemy : BaseEnemy, MagicLine.IMagicTaker
{
	private EnemyTemplateParam.WitchTemplate template;
	/// <summary>
	/// Seconds left in the vulnerability window, with -1 meaning inactive. It counts down in
	/// UpdMoving and is read when coming or standing ends.
	/// </summary>
	private float vulnerabilityTimeleft = -1;
	/// <summary>
	/// Set by StartMoveAwayFromHit; it picks the mover or movel animation.
	/// </summary>
	private bool rightMove = false;
	
	/// <summary>
	/// Filled by GetMaterialList with every child renderer, inactive ones included; the alpha and
	/// colour setters walk this list.
	/// </summary>
	public Renderer[] renderlist;
	/// <summary>
	/// Renderer and material slot whose texture matches the diffuse material; SetRenderMaterial
	/// swaps only this slot.
	/// </summary>
	private Renderer baseRender;
	private int baseMatIndex = -1;
	private bool nowIsGhost;
	/// <summary>
	/// Delay in seconds before the born witch becomes visible at minAlpha; -1 when the delay is not
	/// running.
	/// </summary>
	private float alphaTimeout = -1;
	
	/// <summary>
	/// Spell dropped as a bonus on death; none means no drop.
	/// </summary>
	private MagicManager.eSpell lootSpell = MagicManager.eSpell.none;
	
	//-------------------------
	public override void UpdMoving()
	{
		base.UpdMoving();
		
		if(vulnerabilityTimeleft >= 0)
		{
			vulnerabilityTimeleft -= Time.deltaTime;
			
			// Clamped to -1 so the timer stops and reads as inactive. For example, 0.05 left minus
			// a 0.1 frame gives -0.05, which is stored as -1.
			if(vulnerabilityTimeleft <= 0)
				vulnerabilityTimeleft = -1;
		}

		switch(State)
		{
			case EnemyState.coming : 
				movement.TurnToPlayer();
				// While the witch flees, any tap remembered on it is cleared every frame.
				if(TouchController.instance.lastTapEnemy == this)
					TouchController.instance.lastTapEnemy = null;
				break;
			
			case EnemyState.born :
				if(alphaTimeout >= 0)
				{
					alphaTimeout -= Time.deltaTime;
					if(alphaTimeout <= 0)
					{
						alphaTimeout = -1;

						// Until this point the witch stays at the alpha 0 it was given in init;
						// the delay comes from bornVisibleDelay.
						SetRenderAlpha(template.minAlpha);

					}
				}
				break;
		}
		
	}

	
	//--------------------
	protected override void InitTemplate()
	{
		template = (EnemyTemplateParam.WitchTemplate) EnemyTemplateParam.GetTemplate(eEnemyID.witch);
	}
	
	//---------------------
	public override EnemyTemplateParam.BaseTemplate GetTemplate()
	{
		return template;
	}
	
	//---------------------------
	private void GetMaterialList()
	{
		renderlist = gameObject.GetComponentsInChildren<Renderer>(true);
		
		for(int rInd = 0; rInd < renderlist.Length; rInd ++)
		{
			Renderer rend = renderlist[rInd];
			
			for(int mInd = 0; mInd < rend.materials.Length; mInd ++)
			{
				// Materials are matched by main texture, not by reference. The break only leaves
				// the inner loop, so if several renderers match, the last one found is kept.
				if(rend.materials[mInd].mainTexture == template.diffuseMaterial.mainTexture)
				{
					baseRender = rend;
					baseMatIndex = mInd;
					break;
				}
			}
		}
	}


	//--------------------------------
	private void SetRenderAlpha(float alpha)
	{
		if(renderlist == null)
			return;
		
		for(int rInd = 0; rInd < renderlist.Length; rInd ++)
		{
			foreach(Material rendMat in renderlist[rInd].materials) 
			{ 
				// Materials without a _Color property are skipped.
				if(!rendMat.HasProperty("_Color"))
					continue;
	
				Color col = rendMat.color;
				col.a = alpha;
				rendMat.color = col; 
			}
		}
	}
	
	//--------------------------
	private void SetRenderRGB(Color rgbCol)
	{
		if(renderlist == null)
			return;
		
		for(int rInd = 0; rInd < renderlist.Length; rInd ++) 
		{
			 foreach(Material rendMat in renderlist[rInd].materials) 
			{
				if(!rendMat.HasProperty("_Color"))
					continue;
				
				// Only RGB is taken from the argument; each material keeps its own alpha, so a
				// colour change does not undo fading.
				rgbCol.a = rendMat.color.a;
				rendMat.color = rgbCol;
			}
		}
	}
	
	//-------------------------
	private void SetRenderMaterial(Material mat)
	{
		if(baseRender == null)
			return;
		
		// The array is copied, changed and assigned back, because changing the returned array
		// alone does not update the renderer.
		Material[] mats = baseRender.materials;
		mats[baseMatIndex] = mat;
		baseRender.materials = mats;
	}
	
	//-------------------------------
	private void SetGhostMode(bool isCasper)
	{
		// Repeated calls with the same mode are ignored. nowIsGhost starts false, so the first
		// call with true always applies.
		if(nowIsGhost == isCasper)
			return;
		
		nowIsGhost = isCasper;
		if(isCasper)
		{
			SetRenderMaterial(template.ghostMaterial);
			SetRenderAlpha(template.minAlpha);
		}
		else
		{
			SetRenderMaterial(template.diffuseMaterial);
			SetRenderAlpha(1);
		}
	}
	
	//---------------------------------------------
	protected override void GotoState(EnemyState newState)
	{
		base.GotoState(newState);
		
		switch(newState)
		{
			case EnemyState.init : 
				// In init the witch creates its item on the model, collects renderers and enters
				// ghost mode. GetMaterialList reads template, so the template must already be
				// assigned.
				BaseItem.CreateItem(BaseItem.eType.buben, ModelAnim.transform, ref rootItem, true);
				GetMaterialList();
				SetGhostMode(true);
				// Overrides the minAlpha set by SetGhostMode, keeping the witch invisible until
				// alphaTimeout runs out during born.
				SetRenderAlpha(0);
				lootSpell = MagicManager.eSpell.none;
				break;

			case EnemyState.born : 
				stateConditions.waitAnim = true;
				alphaTimeout = template.bornVisibleDelay;
				break;
				
			case EnemyState.hide : 
				// Hide lasts a random time from the template range and shows the ghost material;
				// ExitFromState restores the normal material.
				stateConditions.timeout = template.hideTimeout.GetRandom();
				SetGhostMode(true);
				break;
				
			case EnemyState.coming : 
				// The flee colour is reset to commonColor in ExitFromState.
				StartMoveAwayFromHit();
				stateConditions.waitTrackStop = true;
				SetRenderRGB(template.moveColor);
				break;
			
			case EnemyState.standing:
				stateConditions.timeout = template.standingTimeout.GetRandom();
				stateConditions.waitAnim = false;
				break;
				
			case EnemyState.attack : 
				stateConditions.waitAnim = true;
				// Attack and spellCast each restart the window. In SwitchToNextState, the window
				// decides whether coming leads to standing or to hide.
				vulnerabilityTimeleft = template.vulnerabilityTimeout.GetRandom();
				break;
			
			case EnemyState.spellCast: 
				stateConditions.waitAnim = true;
				vulnerabilityTimeleft = template.vulnerabilityTimeout.GetRandom();
				break;
			
			case EnemyState.death: 
				if(lootSpell != MagicManager.eSpell.none)
					BaseBonus.CreateBonus(BaseBonus.eBonus.magic, GetPos(), (int)lootSpell);
				lootSpell = MagicManager.eSpell.none;
				break;
				
			case EnemyState.attackAlt : 
				break;
				
			case EnemyState.attackPause : 
				break;
		}
		
	}

	
	//--------------------------
	private void StartMoveAwayFromHit()
	{
		// The spawn position scaled by spawnPosModifier sets the radius on which the flee target
		// is placed.
		Vector3 spawnPos = TrackService.instance.GetSpawnPos(spawnId) * GetTemplate().spawnPosModifier;
		
		Vector3 viewPos = ExorcCamera.instance.refDefaultCamera.WorldToViewportPoint(GetPos());
		Vector3 nextViewPos = viewPos;
		
		// The target lies on the opposite screen half: a witch at viewport x 0.3 gets x in
		// 0.6–0.9, and one at 0.7 gets 0.1–0.4. The y value is always 0.2–0.5, and depth is kept.
		rightMove = viewPos.x < 0.5f;
		
		if(rightMove)
		{
			nextViewPos.x = Random.Range(0.6f, 0.9f);
		}
		else
		{
			nextViewPos.x = Random.Range(0.1f, 0.4f);
		}
		
		nextViewPos.y = Random.Range(0.2f, 0.5f);
		
		Vector3 nextPos = ExorcCamera.instance.refDefaultCamera.ViewportToWorldPoint(nextViewPos);
		// Kept at or above zero height before rescaling.
		nextPos.y = Mathf.Max(nextPos.y, 0);
		// Rescales the target to the spawn radius. For example, a spawn length of 10 and a target
		// length of 5 give a factor of sqrt(100/25) = 2.
		nextPos *= Mathf.Sqrt(spawnPos.sqrMagnitude / nextPos.sqrMagnitude);
		
		movement.StartTargeting(nextPos, template.awaySpeed, 0);
	}
	
	//------------------------------------------------------------------
	protected override bool ExitFromState(EnemyState oldState, EnemyState newState)
	{
		if(!base.ExitFromState(oldState, newState))
			return false;
		
		// When State is coming or hide, the colour or ghost mode set on entering that state is
		// undone.
		switch(State)
		{
			case EnemyState.coming :
				SetRenderRGB(template.commonColor);
				break;
			
			case EnemyState.hide : 
				SetGhostMode(false);
				break;
		}
		
		return true;
	}
	
	//--------------------------
	protected override EnemyState SwitchToNextState()
	{
		EnemyState nextState = base.SwitchToNextState();
		
		switch(State)
		{
			case EnemyState.init:
				nextState = EnemyState.born;
				break;
			
			case EnemyState.born : 
				nextState = EnemyState.hide;
				break;
				
			case EnemyState.hide : 
				nextState = EnemyState.spellCast;
				break;
			
			case EnemyState.attack : 
				nextState = EnemyState.hide;
				break;
			
			case EnemyState.coming : 
				// After fleeing, an open window lets the witch stand and cast again, while an
				// expired one sends it back into hide.
				if(vulnerabilityTimeleft > 0)
					nextState = EnemyState.standing;
				else
					nextState = EnemyState.hide;
				break;
			
			case EnemyState.standing:
				if(vulnerabilityTimeleft > 0)
					nextState = EnemyState.spellCast;
				else
					nextState = EnemyState.hide;
				break;
				
			case EnemyState.spellCast : 
				// Each finished cast picks a spell and flies it to the magic line without changing
				// state here; the next state is attack.
				TakeMagic(MagicManager.eSpell.none, false);
				nextState = EnemyState.attack;
				break;
			
			
		}
		
		return nextState;
	}

	
	//---------------------------
	protected override string GetAnimNameForState(EnemyState st)
	{
		string animName = base.GetAnimNameForState(st);
		
		switch(st)
		{
			case EnemyState.born : 
				animName = "born";
				break;
			
			case EnemyState.hide:
				animName = "idle";
				break;
				
			case EnemyState.attack : 
				animName = "laugh";
				break;
				
			case EnemyState.coming : 
				// The direction chosen by StartMoveAwayFromHit selects the left or right move
				// animation.
				animName = rightMove ? "mover" : "movel";
				break;
			
			case EnemyState.spellCast : 
				animName = "cast";
				break;
				
			case EnemyState.standing:
				animName = "idle";
				break;
		}
		
		return animName;
	}
	
	//---------------------------------
	public override bool IsVulnerability()
	{
		bool resIs = false;
		
		// Returns false in every other state, including init, born and hide.
		switch(State)
		{
			case EnemyState.spellCast : 
			case EnemyState.standing:
			case EnemyState.coming: 
			case EnemyState.attack : 
				resIs = true;
				break;
		}
		
		return resIs;
	}
	
	//--------------------------
	public override void MakePain(EnemyState painState)
	{
		if(painState != EnemyState.death)
		{
			// Hits while coming or hiding become none, so a fleeing or hidden witch is not
			// redirected; death always passes through.
			switch(State)
			{
				case EnemyState.spellCast : 
				case EnemyState.standing:
				case EnemyState.attack : 
					painState = EnemyState.coming;
					break;
				default : painState = EnemyState.none;
					break;
			}
		}
		
		base.MakePain(painState);
	}
	
	//---------------
	//MagicLine.IMagicTaker stuff
	//--------------------------------------------
	public void TakeMagic(MagicManager.eSpell takeSpellId, bool switchState)
	{
		if(!IsAlive())
			return;
		
		if(takeSpellId == MagicManager.eSpell.none)
			takeSpellId = GuiManager.instance.magicLine.GetMagicForDrop();

		lootSpell = takeSpellId;
		// The dropdown starts at TakingTargetPos, the witch's position mapped onto the interface
		// camera.
		GuiManager.instance.magicLine.MagicDropdown(TakingTargetPos, 64, this, takeSpellId);

		if(switchState)
			ChangeState(EnemyState.attack);
	}
	//------------------------------------------------
	public void FinishTakingMagic(MagicManager.eSpell spellId)
	{}
	//-------------------------------------------------
	public Vector3 TakingTargetPos
	{
		get
		{
			// Projects the witch into the viewport space of the default camera, then back into
			// world space of the interface camera; z is then fixed at 300.
			Vector3 enemyPos = ExorcCamera.instance.refDefaultCamera.WorldToViewportPoint(GetPos());
			Vector3 targetPos = ExorcCamera.instance.interfaceCamera.ViewportToWorldPoint(enemyPos);
			targetPos.z = 300;
			
			return targetPos;
			
		}
	}
	
	//-----------------------------------------------------------------
	protected override void HitEffectOnPos(Vector3 effectPos, EffectManager.eEffectId effectId)
	{
		base.HitEffectOnPos(effectPos, effectId);
		
		// The template hit effect is added on RootBone, on top of the base effect, only when its
		// prefab is set.
		if(template.hitFx.prefab != null)
			EffectManager.instance.CreateEffect(template.hitFx, RootBone, Vector3.zero);
	}
}
