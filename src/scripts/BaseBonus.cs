/*
 * Spawns pickup bonuses, runs each one through a timed state machine, and hands the reward to the
 * player or the magic system when it is picked up. CreateBonus builds the object from a prefab, or
 * from an empty GameObject when there is none. It then runs StartSetup, starts the drop state and
 * links the bonus into a static singly linked list headed by rootBonus. Update advances the
 * states: drop moves until DropPhysics stops, then stay, then alarm, then destroy. Take switches
 * to the take state instead. OnDestroy unlinks the bonus so IsHaveBonuses reflects only live
 * bonuses.
 */
using UnityEngine;

public class BaseBonus : TouchEntitySphere
{
	/// <summary>
	/// Head of the list of live bonuses; new bonuses are pushed at the front, so the list runs
	/// newest first.
	/// </summary>
	private static BaseBonus rootBonus = null;
	private BaseBonus nextBonus = null;
	
	public eBonus   bonusType = eBonus.life;
	public Animation refAnim = null;
	public float    dropDirRadius = 100f;
	public float    groundHeight  = 40.0f;
	public float    gravity = 1000f;
	public float    jumpFactor = 0.0f;
	public float    upDropSpeed = 1000.0f;
	public int      takedParam = 1;
	public EffectManager.FxDescribe takeEffect;
	public SoundByState[] soundList = null;
	private eBonusState eState;
	/// <summary>
	/// Seconds left before expiry, counted only in stay and alarm; -1 disables the countdown.
	/// </summary>
	private float  leftTime = -1;
	private float  lifeTime = 10.0f;
	/// <summary>
	/// With lifeTime 10 and alarmTime 2, a bonus stays for 8 seconds, warns for 2, then is
	/// destroyed.
	/// </summary>
	private float  alarmTime = 2;
	/// <summary>
	/// Take is ignored while this is 0 or more; CreateBonus sets it to 0.3 and Update counts it
	/// down to -1.
	/// </summary>
	private float  takeDisableDelay = -1;
	private DropPhysics  dropPhys = null;
	
	public static BaseBonus CreateBonus( eBonus bonusId, Vector3 bonusPos, int takedParam )
	{
		// The model name only names the fallback GameObject; an unlisted id uses the enum value's
		// own name.
		string modelName = string.Empty;
		
		switch (bonusId)
		{
			case eBonus.life:
				modelName = "hp";
				break;
			case eBonus.stamina:
				modelName = "stamina";
				break;
			case eBonus.powerup:
				modelName = "power";
				break;
			case eBonus.money:
				modelName = "money";
				break;
			case eBonus.magic:
				modelName = "magic";
				break;
			default:
				modelName = string.Empty + bonusId;
				break;
		}
		
		GameObject bonusObj = null;
		GameObject prefab = BonusManager.instance.GetModelPrefab( bonusId );
		if (prefab != null)
		{
			bonusObj = Instantiate( prefab ) as GameObject;
		}
		else
		{
			bonusObj = new GameObject( "bonus_" + modelName );
		}
		if (bonusObj == null)
			return null;

		bonusObj.transform.rotation = GameUtils.GetRotateToCamera( bonusPos, false, false );

		bonusObj.transform.position = bonusPos;
				
		bonusObj.transform.parent = BonusManager.instance.transform;
		// A prefab that already carries a BaseBonus keeps its own bonusType; only a freshly added
		// component takes bonusId.
		BaseBonus bonus = bonusObj.GetComponent<BaseBonus>();
		if (bonus == null)
		{
			bonus = bonusObj.AddComponent<BaseBonus>();
			bonus.bonusType = bonusId;
		}
		bonus.takedParam = takedParam;
		
		// Runs after takedParam is assigned, so a magic bonus created with -1 draws a random spell
		// here.
		bonus.StartSetup();
		
		bonus.SetSize( bonus.radius );
		
		// Forces a state different from drop so SetState does not return early and the drop
		// physics is always built.
		bonus.eState = eBonusState.unused;
		bonus.SetState( eBonusState.drop );
		
		bonus.takeDisableDelay = 0.3f;

		bonus.InsertToList();
		return bonus;
	}
	
	public static void RemoveAllBonuses()
	{
		// Pops each bonus from the head and destroys its object, leaving rootBonus null when the
		// loop ends.
		while (rootBonus != null)
		{
			Destroy( rootBonus.gameObject );
			BaseBonus b = rootBonus;
			rootBonus = rootBonus.nextBonus;
			b.next = null;
		}
	}
	
	private void InsertToList()
	{
		nextBonus = rootBonus;
		rootBonus = this;
	}
	
	private void Update()
	{
		// Counts down on Timer.AbsoluteDelta, while the lifetime below uses Timer.Delta.
		if (takeDisableDelay >= 0)
		{
			takeDisableDelay = takeDisableDelay - Timer.AbsoluteDelta;
			if (takeDisableDelay <= 0)
			{
				takeDisableDelay = -1;
			}
		}
		switch (eState)
		{
			case eBonusState.drop:
				// Move returns false once the bonus has landed; the physics object is dropped and
				// the countdown starts.
				if (! dropPhys.Move())
				{
					dropPhys = null;
					SetState( eBonusState.stay );
				}
				break;
			case eBonusState.stay:
				if (leftTime >= 0)
				{
					leftTime -= Timer.Delta;
					if (leftTime <= alarmTime)
					{
						SetState( eBonusState.alarm );
					}
				}
				break;
			case eBonusState.alarm:
				if (leftTime >= 0)
				{
					leftTime -= Timer.Delta;
					if (leftTime <= 0)
					{
						SetState( eBonusState.destroy );
					}
				}
				break;
			case eBonusState.take:
				// Waits for the take animation to finish, or destroys at once when there is no
				// animation.
				if (refAnim == null || ! refAnim.isPlaying)
				{
					Destroy( gameObject );
				}
				break;
			case eBonusState.destroy:
				if (refAnim == null || ! refAnim.isPlaying)
				{
					Destroy( gameObject );
				}
				break;
		}
	}
	
	private void SetState( eBonusState newState )
	{
		// A repeated state is ignored, so entry actions and sounds run once per real change.
		if (eState == newState)
			return;
		
		switch (newState)
		{
			case eBonusState.drop:
				// Picks a random spread of up to dropDirRadius, then overwrites y, so the bonus
				// always launches upward at upDropSpeed.
				Vector3 vdrop = UnityEngine.Random.insideUnitSphere * dropDirRadius;
				vdrop.y = upDropSpeed;
				dropPhys = new DropPhysics( refTransform, vdrop );
				dropPhys.GroundHeight = groundHeight;
				dropPhys.JumpFactor = jumpFactor;
				dropPhys.Gravity = gravity;
				leftTime = -1;
				break;
			case eBonusState.stay:
				leftTime = lifeTime;
				break;
			case eBonusState.alarm:
				if (refAnim != null)
				{
					// Starts the alarm clip at the idle clip's normalized time, so the loop phase
					// carries over, for example 0.4 stays 0.4.
					float blend = refAnim["idle"] == null ? 0 :  refAnim["idle"].normalizedTime;
					if (refAnim[ "alarm" ] != null)
					{
						refAnim.Play( "alarm" );
						refAnim["alarm"].normalizedTime = blend;
					}
				}
				break;
			case eBonusState.take:
				// A magic bonus passes takedParam to the magic drop as a spell id; any other type
				// passes it to the player as an amount.
				if (bonusType == eBonus.magic)
				{
					MagicManager.instance.magicDrop.CreateFlyIcon( this, (MagicManager.eSpell)takedParam );
				}
				else
				{
					PlayerController.instance.TakeBonus( bonusType, takedParam );
				}
				PlayAni( "take" );
				
				if (takeEffect.prefab == null)
					EffectManager.instance.CreateEffect( EffectManager.eEffectId.takeBonus, refTransform.position, Vector3.up );
				else
					EffectManager.instance.CreateEffect( takeEffect, refTransform.position, Vector3.up );
				break;
			case eBonusState.destroy:
				if (refAnim != null)
				{
					refAnim.Stop();
					// Keeps the model's transform so the effect that replaces it appears at the
					// same place, rotation and scale.
					Vector3 prevPos = refAnim.transform.position;
					Quaternion prevRot = refAnim.transform.rotation;
					Vector3 prevScale = refAnim.transform.localScale;

					Destroy( refAnim.gameObject );
					refAnim = null;
					
					GameObject destroyEffect = BonusManager.instance.GetFxModel( bonusType );
					if (destroyEffect != null)
					{
						GameObject fxObj = Instantiate( destroyEffect, prevPos, prevRot ) as GameObject;
						if (fxObj != null)
						{
							fxObj.transform.parent = transform;
							fxObj.transform.localScale = prevScale;
							refAnim = fxObj.GetComponent<Animation>();
							if (refAnim)
							{
								refAnim.enabled = false;
								refAnim.enabled = true;
								refAnim.Play();
							}	
						}
					}
				}
				break;
		}
		eState = newState;
		
		// Collects the indices of every sound entry tagged with the new state and plays one of
		// them at random.
		if (! BonusManager.instance.isDisabledSound && soundList != null && soundList.Length > 0)
		{
			RandomList.ClearList();
			for (int i = 0; i < soundList.Length; ++i)
			{
				if (soundList[i].state == eState)
				{
					RandomList.AddValue( i );
				}
			}
			if (RandomList.size > 0)
			{
				SoundByState sound = soundList[ RandomList.GetRandomVal() ];
				if (sound != null)
					SoundSystem.instance.PlaySound( sound );
			}
		}
	}
	
	public override void OnDestroy()
	{
		base.OnDestroy();
		
		// Walks the list to find this bonus; if it is not found, the list is left unchanged.
		BaseBonus prev = null;
		BaseBonus cur = rootBonus;
		while (cur != null)
		{
			if (cur == this)
			{
				break;
			}
			prev = cur;
			cur = cur.nextBonus;
		}
		if (cur != null)
		{
			if (prev == null)
			{
				rootBonus = rootBonus.nextBonus;
			}
			else
			{
				prev.nextBonus = cur.nextBonus;
			}
			next = null;
		}
	}
	
	public virtual void Take()
	{
		if (takeDisableDelay < 0 && eState != eBonusState.take && eState != eBonusState.destroy)
			SetState( eBonusState.take );
	}
	
	public virtual void StartSetup()
	{
		if (bonusType == eBonus.magic)
		{
			// -1 asks MagicManager to choose the spell; the chosen value is stored back so Take
			// reports the same spell.
			if (takedParam == -1)
				takedParam = (int)MagicManager.instance.DropSpell();

			Animation spellPrefab = MagicManager.instance.magicDrop.GetPrefab( (MagicManager.eSpell)takedParam );
			if (spellPrefab != null)
			{
				Animation spellModel = (Animation)Instantiate( spellPrefab );
				if (spellModel != null)
				{
					// The spell model is attached at the bonus origin with no extra rotation.
					spellModel.transform.parent = transform;
					spellModel.transform.localRotation = Quaternion.identity;
					spellModel.transform.localPosition = Vector3.zero;
				}
			}
			
			ParticleSystem ps = GetComponentInChildren<ParticleSystem>();
			if (ps != null)
			{
				ps.renderer.material.color = Color.white;
			}
			else
			{
				Debug.Log( Time.time + ": bonus havent particles" );
			}
		}
	}

	private void PlayAni( string aniName )
	{
		if (refAnim == null)
			return;
		if (refAnim[aniName] == null)
			return;
		refAnim.Play( aniName );
	}
	
	/// <summary>
	/// True while at least one bonus remains in the list.
	/// </summary>
	public static bool IsHaveBonuses
	{
		get
		{
			return rootBonus != null;
		}
	}
	[System.Serializable]
	public class SoundByState : SoundSystem.SoundDescr
	{
		public eBonusState state;
	}
	
	public enum eBonus
	{
		life = 0,
		stamina,
		powerup,
		money,
		magic,
		claster
	}
	
	public enum eBonusState
	{
		unused = 0,
		drop,
		stay,
		alarm,
		take,
		destroy
	}
}
