/*
 * Defines the tuning data for every enemy kind as subclasses of BaseTemplate, plus sound, effect
 * and camera shake descriptors that each carry the enemy state they belong to. When an enemy
 * enters a state, ExecuteForState is called with that state. It picks a random matching sound,
 * removes the enemy's tracked effect from the last state, creates the first matching effect, and
 * starts a random matching shake. GetRandomFromList and GetFirstFromList filter any descriptor
 * array through IChoosedByState. The static GetTemplate reaches a template through the EnemyPrefab
 * stored in EnemesManager at the id's index.
 */
using UnityEngine;

public class EnemyTemplateParam : MonoBehaviour
{
	/// <summary>
	/// The three descriptor classes share this interface so that one pair of static helpers can
	/// filter any of their arrays by state.
	/// </summary>
	public interface IChoosedByState
	{
		BaseEnemy.EnemyState State { get; }
	}

	[System.Serializable]
	public class SoundInTemplate : SoundSystem.SoundDescr, EnemyTemplateParam.IChoosedByState
	{
		public BaseEnemy.EnemyState enemyState;
		public BaseEnemy.EnemyState State { get { return this.enemyState; } }
	}

	[System.Serializable]
	public class FxInTemplate : EffectManager.FxDescribe, EnemyTemplateParam.IChoosedByState
	{
		public BaseEnemy.EnemyState enemyState;
		public string tieBoneName;			// If defined via clips too - override!
		public bool deleteByChangeState;	// when changeState we shold stop that effect
		public Vector3 offset = Vector3.zero;
		public BaseEnemy.EnemyState State { get { return this.enemyState; } }
	}

	[System.Serializable]
	public class CamShakeInTemplate : CameraShaker.ShakeDescribe, EnemyTemplateParam.IChoosedByState
	{
		public BaseEnemy.EnemyState enemyState;
		public BaseEnemy.EnemyState State { get { return this.enemyState; } }
	}

	/// <summary>
	/// Fields shared by every enemy kind. Each kind's arrays in EnemyPrefab.TemplateDescribe hold
	/// one of the subclasses below.
	/// </summary>
	public class BaseTemplate
	{
		public int							maxQuantity			= 1;
		public TrackService.eSpawnType		spawnType			= TrackService.eSpawnType.earthC;
		public float						hp					= 10.0f;
		public float						enemyPower			= 1.0f;
		public float						dropChance			= 5.0f;	// % percent
		public RangeValueInt				dropMoney			= new RangeValueInt(0,0);
		public int							extraScores			= 0;
		public float						guiOffsetY			= 100.0f;

		public Animation					fatalityModelPrefab	= null;
		public GameObject					fatalityFxPrefab	= null;
		public SoundSystem.SoundDescr		fatalitySound		= null;
		/// <summary>
		/// Holds a bitwise OR of eTemplateFlags values kept as an int; for example fatalitymarker |
		/// uiHealthShow is 1 | 8 = 9.
		/// </summary>
		public int							flags				= (int)eTemplateFlags.none;
		public string						rootBoneName		= "Hips";

		public EnemyTemplateParam.SoundInTemplate[]			sounds;
		public EnemyTemplateParam.FxInTemplate[]			effects;
		public EnemyTemplateParam.CamShakeInTemplate[]		cameraShake;
		public int[]										excludeCams;
		public float										painLightOffset		= 200.0f;		// for BatEnemy, select more good
		public float										deathHideTimeout	= 0.1f;

		public float										spawnPosModifier	= 1.0f;

		/// <summary>
		/// Integer division adds one extra enemy every 10, 16 or 30 waves, depending on the spawn
		/// type. For example earthR at wave 25 gives 1 + 25/10 = 3. Fly adds nWave/4 but at most 7,
		/// so wave 40 gives 1 + min(10, 7) = 8. Other spawn types return maxQuantity unchanged.
		/// </summary>
		public virtual int GetMaxQuantityForWave(int nWave)
		{
			int qty = maxQuantity;
			switch(spawnType)
			{
			case TrackService.eSpawnType.earthR:	qty += nWave/10;	break;
			case TrackService.eSpawnType.earthC:	qty += nWave/16;	break;
			case TrackService.eSpawnType.earthB:	qty += nWave/30;	break;
			case TrackService.eSpawnType.fly:		qty += Mathf.Min(nWave/4, 7);	break;
			}
			return qty;
		}

		/// <summary>
		/// A null excludeCams excludes nothing; otherwise the array is scanned in order until an
		/// entry equals vpIndex.
		/// </summary>
		public bool IsExcludeCamVP(int vpIndex)
		{
			if (this.excludeCams == null)
				return false;
			foreach (int vp in this.excludeCams)
			{
				if (vp == vpIndex)
					return true;
			}
			return false;
		}

		public void ExecuteForState(BaseEnemy.EnemyState st, BaseEnemy enemy)
		{
			//sount
			SoundSystem.SoundDescr sound = (SoundSystem.SoundDescr)EnemyTemplateParam.GetRandomFromList(this.sounds, st);
			// Passing the SoundInTemplate array as IChoosedByState[] relies on array covariance,
			// and the cast works because SoundInTemplate derives from SoundDescr. A null or
			// unmatched sounds array gives null, and the current sound is left alone.
			if (sound != null)
			{
				enemy.SetStateSound(sound);
			}
			// effect
			// stop possibly previous fx
			if (enemy.stateFxId != -1)
			{
				// A stateFxId of -1 means no tracked effect. The old tracked effect is deleted on
				// every state change, even when the new state has no effect of its own.
				EffectManager.instance.DeleteEffect(enemy.stateFxId);
				enemy.stateFxId = -1;
			}
			// Unlike sounds and shakes, the effect is not chosen at random: the first entry
			// matching the state always wins.
			FxInTemplate fxd = (FxInTemplate)EnemyTemplateParam.GetFirstFromList(this.effects, st);
			if (fxd != null)
			{
				Transform tie = null;
				if (!string.IsNullOrEmpty(fxd.tieBoneName))
				{
					// The bone is searched for under the movement transform; a name that does not
					// match any bone leaves tie null.
					tie = GameUtils.FindBoneWithName(enemy.movement.transform, fxd.tieBoneName);
				}
				if (tie == null)
				{
					// An empty tieBoneName or a bone that was not found both attach the effect to
					// the movement transform itself.
					tie = enemy.movement.transform;
				}
				int fxId = EffectManager.instance.CreateEffect(fxd, tie, fxd.offset);
				// Only effects marked deleteByChangeState are remembered, so the next
				// ExecuteForState removes them. Other effects are created here and their id is not
				// kept.
				if (fxd.deleteByChangeState)
				{
					enemy.stateFxId = fxId;
				}
			}
			// camera shake
			if (this.cameraShake != null)
			{
				// Shakes are chosen at random among the entries for this state, the same way
				// sounds are.
				EnemyTemplateParam.CamShakeInTemplate cs = (EnemyTemplateParam.CamShakeInTemplate)EnemyTemplateParam.GetRandomFromList(this.cameraShake, st);
				if (cs != null)
				{
					CameraShaker.instance.LaunchShake(cs);
				}
			}
		}
	}

	/// <summary>
	/// Uses the static RandomList as scratch space. It is cleared first, then filled with the
	/// indices of the entries whose State equals st, and one index is drawn from it. For example,
	/// with states [idle, death, death] and st = death, index 1 or 2 is returned. The result is
	/// null when the list is null, empty or has no match.
	/// </summary>
	static public IChoosedByState GetRandomFromList(IChoosedByState[] list, BaseEnemy.EnemyState st)
	{
		if (list == null || list.Length == 0)
			return null;
		RandomList.ClearList();
		for (int i=0; i<list.Length; i++)
		{
			if (list[i].State == st)
				RandomList.AddValue(i);
		}
		if (0 == RandomList.size)
			return null;
		return list[RandomList.GetRandomVal()];
	}

	/// <summary>
	/// A linear scan that returns the earliest entry in the array with a matching state, or null
	/// when nothing matches.
	/// </summary>
	static public IChoosedByState GetFirstFromList(IChoosedByState[] list, BaseEnemy.EnemyState st)
	{
		if (list == null || list.Length == 0)
			return null;
		for (int i=0; i<list.Length; i++)
		{
			if (list[i].State == st)
				return list[i];
		}
		return null;
	}

	/// <summary>
	/// Indexes the manager's array directly by the id's integer value, without the checks that
	/// EnemyPrefab.PrefabForEnemy makes. The manager, the array and the slot must therefore all
	/// exist.
	/// </summary>
	static public BaseTemplate GetTemplate(BaseEnemy.eEnemyID enemyId)
	{
		return EnemesManager.instance.enemes[(int)enemyId].GetTemplate(enemyId);
	}

	[System.Serializable]
	public class BatTemplate : BaseTemplate
	{
		public float				attackSpeed;

		public float				flyTargetHeight		= 200.0f;
		public RangeValue			comingStateTimeout	= new RangeValue(1.5f, 4.0f);
		public float				kickFreezeTimeout	= 4.0f;
	}

	[System.Serializable]
	public class PigTemplate : BaseTemplate
	{
		public float				comingSpeed;

		public float				attackDistance		= 200.0f;
		public float				attackDelay			= 0.6f;
		public float				standAfterPainPercent = 50.0f;
		public RangeValue			painIdleTimeout		= new RangeValue(0.5f, 4.0f);
		public float				kickoutDistance		= 350.0f;
		public float				kickoutTime			= 0.8f;
		public float				chanceStopByHit		= 100.0f;	// chance to stop when shield hitted
		public string				headPainBone		= "Head";
	}

	[System.Serializable]
	public class NecrophageTemplate : BaseTemplate
	{
		public bool					magicResist;
		public RangeValue			idleTimeout		= new RangeValue(1.0f, 1.0f);
		public float				explodeDistance	= 150.0f;
		public float				explodeDamageDelay = 3.7f;
		public string				bornBone		= "Hips/Born";
		public float				kickoutDistance	= 400.0f;
		public float				kickoutTime		= 0.8f;
		public EffectManager.FxDescribe	dustFx;
		public EffectManager.FxDescribe	dustKickFx;
		public EffectManager.FxDescribe	deathBurnFx;
		public float				slideExplodeDelay = 0.5f;
		public float				enemyDamageDist	= 600.0f;
		public float				enemyDamage		= 2.0f;
		public float				explodeEffectScale = 1.0f;
		public float				enemyExplodeTimeout = 0.5f;

		public float				chanceOfPain		= 10.0f;	// [0, 100.0f]
		public float				chanceOfBelch		= 50.0f;	// [0, 100.0f]
		public float				chanceOfSitBelch	= 50.0f;	// [0, 100.0f] chance to belch if we are sitting
		public float				deathAttackChance	= 30.0f;	// [0, 100.0f]
		public float				deathAttackDamage	= 200;

		//death delays
		public float				deathAttackDelay	= 1.3f;
		public float				damageDelay			= 0.6f;
		public float				tremorTimeout		= 3.0f;
		public float				deathModelHidetime	= 0.1f;

		public RangeValue			blockIdleTimeout	= new RangeValue(0.5f, 1.0f);
		public float				inBlockSpawnTimeout	= 0.3f;					// time to delay each next spawn
	}

	[System.Serializable]
	public class ButterflyTemplate : BaseTemplate
	{
		public float				attackSpeed;

		public AnimationClip[]		explodeTracks;
		public float				flyTargetHeight		= 200.0f;
		public float				bornInvulnerableTime = 0.7f;
	}

	[System.Serializable]
	public class SkullTemplate : BaseTemplate
	{
		public float				attackSpeed;

		public EffectManager.FxDescribe	fireFx;
		public float				flyTargetHeight		= 200.0f;
	}

	[System.Serializable]
	public class CyclopTemplate : BaseTemplate
	{
		public RangeValue			ambushTimeout	= new RangeValue(1.0f, 4.0f);
		public string				bornBone		= "Hips/Born";
	}

	[System.Serializable]
	public class NesferatuTemplate : BaseTemplate
	{
		[System.Serializable]
		public class AttackPoint
		{
			[System.Serializable]
			public class AttackDescr
			{
				public int			aniIndex;
				public Vector2		attackDirection;
			}

			public string						boneName;
			public Vector3						pos;
			public AttackPoint.AttackDescr[]	attacks;
			/// <summary>
			/// Defaults to 1 rather than 0, so a new attack point starts by pointing at the second
			/// entry.
			/// </summary>
			public int							attackPrepareIndex	= 1;
		}

		public float				comingSpeed;
		public UnityEngine.GameObject shieldBreakFx;
		public Transform			attackPointModel;
		public NesferatuTemplate.AttackPoint[] attackPoints;
		public Material				transparentMat;
		public Material				untransparentMat;
		public EffectManager.FxDescribe	parryFx;

		public UnityEngine.GameObject deathBatModel;
		public AnimationClip		deathCameraTrack;

		public float				alarmDistance		= 1000.0f;
		public float				retreatDistance		= 1000.0f;
		public float				blockThrowDistance	= 100.0f;	// hero run toward nesferatu max distance to mismatch block
		public float				blockThrowingTime	= 0.5f;		// time to throwing spears to enemy (before attack)
		public float				shieldPower			= 100.0f;	// don't less than 100
		public float				comingBlockSpeed	= 61.0f;	// don't less than nesferatu buylding speed (61...70)
		public float				parryTimeStart		= 0.6f;		// sec
		public float				parryTimeEnd		= 0.8f;
		public string				shieldBaseBone		= "joint9";
		public float				attackDamageDelay	= 1.0f;		//hit time
		public Vector3				parryFxOffset		= Vector3.up * 50.0f;		// rel to h_r_hand bone
		public float				painAniRetryDelay	= 0.2f;		// if no pain anim retry after this delay
		public float				exposedTime			= 1.0f;		// time in s when nesferatu can be damaged
		public float				exposedTimeIncrement = 0.2f;	// sec: next block will be more exposed
		public float				parryDelay			= 0.3f;		// sec: the player shold wait before free ability to parry

		public float				parryAccuracy		= 0.88f;	// it is more like - attacking error (together with block), but not choice beetween attack/block
		public Vector3				deathBatOffset		= Vector3.zero;
		/// <summary>
		/// The three constructor values are passed on as given to Timer.SlowmoData.
		/// </summary>
		public Timer.SlowmoData		deathSlowMo			= new Timer.SlowmoData(0.4f, 0.3f, 0.4f);
		public Color				deathColor			= Color.black;
		public float				deathDropSwordDelay	= 0.6f;		// + (0...0.1f) random
		public Vector3				deathPosition		= Vector3.zero;
		public float				deathCameraDelay	= 1.0f;
		public float				bornNotHitTime		= 2.0f;		// sec, for born camera navigation easier
		public float				specDeathHideTimeout = 4.5f;

		public float				attackSlowmoDelay	= 0.15f;	// Attack mismatch tycoon
		public float				attackSlowmoTimeout	= 0.15f;
		public float				attackSlowmoScale	= 0.25f;
		public float				attackSlowmoScaleAdd= 0.01f;
	}

	[System.Serializable]
	public class PinheadTemplate : BaseTemplate
	{
		public float				comingSpeed;

		public float				attackDistance		= 500.0f;
		public float				attackDelay			= 1.6f;
		public float				walkAfterBlockPercent = 50.0f;
		public float				blockAfterWalkPercent = 50.0f;
		public RangeValue			blockIdleTimeout	= new RangeValue(1.0f, 10.0f);
		public Timer.SlowmoData		attackSlowmo		= new Timer.SlowmoData(0.2f, 0.15f, 0.1f);

		public float				kickoutDistance		= 300.0f;
		public float				kickoutTime			= 0.5f;

		public float				staminaKillDelay	= 0.2f;	//style delay for pinhead to wound kill
		public ColorBlinkerTpl		colorBlinker		= new ColorBlinkerTpl();

		public float				woundDeathDelay		= 0.4f; //animation time
	}

	[System.Serializable]
	public class WitchTemplate : BaseTemplate
	{
		public EffectManager.FxDescribe	hideFx;
		public Material				ghostMaterial;
		public Material				diffuseMaterial;
		public float				minAlpha = 0.5f;
		public RangeValue			hideTimeout			= new RangeValue(2.0f, 5.0f);
		public float				awaySpeed			= 100.0f;
		public float				bornVisibleDelay	= 0.3f;
		public RangeValue			vulnerabilityTimeout = new RangeValue(3.0f, 5.0f);
		public Color				moveColor			= Color.black;
		public Color				commonColor			= Color.white;
		public RangeValue			standingTimeout		= new RangeValue(1.0f, 1.0f);
		public EffectManager.FxDescribe		hitFx		= null;
	}

	[System.Serializable]
	public class GrendelTemplate : BaseTemplate
	{
		public int					jumpQuantity		= 3;
		public float				attackDistance		= 400.0f;
		public float				jumpMovingTime		= 0.5f;
		/// <summary>
		/// A new template starts with two attack times; the array is serialized, so it can be given
		/// a different number of entries.
		/// </summary>
		public float[]				attackTimes			= new float[] {0.01f, 0.17f};
		public RangeValue			startStandingTimeout = new RangeValue(3.0f, 13.0f);
		public RangeValue			startStandingTime	= new RangeValue(0.0f, 3.0f);	// time before attack
		public float				attackBreakChance	= 30.0f;		// percent
		public float				attackPauseChance	= 20.0f;		// percent
		public float				jumpOffsetTime;
		public float				kickoutDistance		= 400.0f;
		public float				kickoutTime			= 0.8f;
		public Animation			startModel;
		public Material				startMat;
		public Material				realMat;
		public float				startFadeoutTime	= 1.0f;
		public SoundSystem.SoundDescr		bornSound;
		public float				bornSoundBegTime	= 0.0f;
	}

	[System.Serializable]
	public class RiderTemplate : BaseTemplate
	{
		public AnimationClip		bornTrack;
		public AnimationClip		walkTrack;
		public GameObject			cyclopModel;
		public GameObject			projectileModel;
		public AnimationCurve		projectileFlyCurve;
		public AnimationCurve		pigAttackTrackCorrection;	// 0..1 on X
		public RangeValue			attackDelay			= new RangeValue(3.0f, 5.0f);
		public float				activateSkullInHandDelay = 1.0f;
		public float				attackTimeout		= 0.36f;
		public float				painTimeout			= 0.4f;
		/// <summary>
		/// Built with the explicit ColliderDescr constructor, so a new rider template gets a
		/// collider offset and size but no collider prefab.
		/// </summary>
		public EnemyPrefab.GeometryDescribe.ColliderDescr	collider = new EnemyPrefab.GeometryDescribe.ColliderDescr(new Vector3(0,170,100), 100);
		public string				saddleBone			= "Hips/Spine/ww";
		public float				killCyclopHpRel		= 0.5f;		// if cyclop already runned away
		public string				bornBone			= "Cyclop_root/Cyclop_01_Hips/Spine/Left_Hand_01/Left_Hand_02/Left_Hand_03/Scull_Joint";
		public float				pigAttackSpeed		= 400.0f;
	}

	[System.Serializable]
	public class PortalTemplate : BaseTemplate
	{
		public GameObject			startFx;
		public float				fxHideDelay			= 0.6f;
		public string				bornBone			= "born";
		public EffectManager.FxDescribe portalFx;
		public EffectManager.FxDescribe spawnFx;
		public float				spawnAfterEffectDelay = 0.5f;
		public AudioClip			loopSound;
		public RangeValueInt		spawnQuantity		= new RangeValueInt(1, 5);
		public float				spawnDistance		= 100.0f;
		public Vector3				spawnOffset			= Vector3.zero;
		/// <summary>
		/// A new portal template spawns only runners until the array is edited.
		/// </summary>
		public BaseEnemy.eEnemyID[]	spawns				= new BaseEnemy.eEnemyID[] {BaseEnemy.eEnemyID.runner};
		public float				spawnDelay			= 1.0f;
	}

	[System.Serializable]
	public class RunnerTemplate : BaseTemplate
	{
		public float				attackSpeedFast			= 1000.0f;
		public float				attackSpeedSlow			= 800.0f;
		public float				camHeightForSlowSpeed	= 400.0f;
		/// <summary>
		/// Compares the default camera's height with camHeightForSlowSpeed, and only a height
		/// strictly above it picks the slow speed. With the defaults, a camera at y 500 gives 800
		/// and one at y 400 gives 1000. The camera is read on each access, so the speed follows the
		/// camera as it moves.
		/// </summary>
		public float				AttackSpeed
		{
			get { return (ExorcCamera.instance.refDefaultCamera.transform.position.y > this.camHeightForSlowSpeed) 
					   ? this.attackSpeedSlow : this.attackSpeedFast; }
		}
	}

	/// <summary>
	/// Each value is a separate bit, so several can be combined in BaseTemplate.flags.
	/// </summary>
	public enum eTemplateFlags
	{
		none					= 0,
		fatalitymarker			= 1 << 0,
		hideBoneByFatality		= 1 << 1,
		transparentModel		= 1 << 2,
		uiHealthShow			= 1 << 3,
	}
}
