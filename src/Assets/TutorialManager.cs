/*
 * Decides when to show three tutorials (charge, fatality tap, portal close) and spawns each one as
 * a TutorScene placed over a target enemy. StartSession resets the per-session counters.
 * ChargeTutorUpdate and ChangeFatalityCounter adjust those counters, the IsNeed properties read
 * them, and the Start methods spawn the tutorial. PostSession stops a running one. Other code
 * reaches it through the static instance set in Awake, and every IsNeed check returns false while
 * currentTutor is set.
 */
using UnityEngine;

public class TutorialManager : MonoBehaviour 
{
	// singleton
	private static TutorialManager _singleton = null;
	public static TutorialManager instance{get{return _singleton;}}

	// charge tutor
	public GameObject chargeTutorPrefab;
	public Vector3 chargeTutorOffset = Vector3.zero;
	public Vector3 chargeTutorAngle = Vector3.zero;
	public int chargeTutorMax = 20;
	public int chargeTutorAdd = 2;
	
	int chargeTutorCount;
	int chargeTutorProgress;
	
	/// <summary>
	/// Number of counting updates before the charge tutorial is flagged. It grows with progress and
	/// the wave's enemy level: with progress 2 and enemyLevel 3 it is 20 + 2*3 = 26.
	/// </summary>
	private int ChargeTutorMax{ get{ return chargeTutorMax + chargeTutorProgress*WaveGenerator.instance.enemyLevel;}}
	
	bool chargeTutorNeed;
	
	[System.NonSerialized]
	public bool waitChargeHit;
	
	public bool IsNeedChargeTutor{get{return chargeTutorNeed && 
		!currentTutor && 
		PlayerController.instance.slicePower.ChargeEnable;}}
	
	// for fatality
	public GameObject fatalTapPrefab;
	public Vector3 fatalTutorOffset = Vector3.forward*300;
	public Vector3 fatalTutorRotate = Vector3.zero;
	public int fatalTutorSkipCount = 5;
	
	public GameObject fatalBreakPrefab;
	
	/// <summary>
	/// Zero means the fatality tap tutorial is due. ChangeFatalityCounter(false) or a completed
	/// profile flag resets it to fatalTutorSkipCount, and each skip lowers it by one.
	/// </summary>
	private int fatalTutorSkiped = 0;
	
	public bool IsNeedFatalityTapTutor{get{
		if( currentTutor ) return false;
		if( fatalTapPrefab == null ) return false;
		return fatalTutorSkiped<=0;
	}}
	
	// for portal/center close
	public GameObject portalClosePrefab;
	public Vector3 portalCloseTutorOffset = Vector3.zero;
	public Vector3 portalCloseTutorRotate = Vector3.zero;
	
	public bool IsNeedPortalCloseTutor{get{
		if( currentTutor ) return false;
		if( portalClosePrefab == null ) return false;
		if( PlayerController.instance.Rank < 7 ) return false;
		
		// this tutor need only once
		if( ProfileData.instance.GetIntData(ProfileData.eDataId.portalCloseTutor) != 0 ) return false;
		if( UpgradeService.instance.GetItemQuantity("cb")<=0 ) return false;
		
		return true;
	}}
	
	// current tutor target - user mus destroy current tutor when need to wait next
	[System.NonSerialized]
	public TutorScene currentTutor;
	
	// Use this for initialization
	void Awake () 
	{
		_singleton = this;
	}
	
	// start - tutor in dirty level are empty
	// charge tutor launch only after enemy - non slice power
	// and only after power with non charge
	public void StartSession()
	{
		chargeTutorNeed = false;
		chargeTutorProgress = 0;
		if( ProfileData.instance.GetIntData(ProfileData.eDataId.fatalityTutor) == 0 )
		{
			fatalTutorSkiped = 0;
		}
		else
		{
			// at fatality tutor done no need tutor for this section
			fatalTutorSkiped = fatalTutorSkipCount;
		}
		// This must follow the progress reset so the countdown starts from the base threshold for
		// the current enemy level.
		chargeTutorCount = ChargeTutorMax;
	}
	
	// in update test and launch if time over
	public void ChargeTutorUpdate(bool enemyIsPower)
	{
		if( !PlayerController.instance.slicePower.ChargeEnable ) return;
		// Only a power enemy met with a non-power slice counts down. Every other case resets the
		// countdown to the threshold.
		if( !enemyIsPower || PlayerController.instance.slicePower.SliceIsPower )
		{
			// Progress rises, capped at 50, only when a power slice arrives while the countdown is
			// still full, which lengthens later thresholds.
			if( chargeTutorProgress<50 && PlayerController.instance.slicePower.SliceIsPower )
			{
				if( chargeTutorCount == ChargeTutorMax )
				{
					chargeTutorProgress ++;
				}
			}
			chargeTutorCount = ChargeTutorMax;
		}
		else if( !instance.chargeTutorNeed )
		{
			instance.chargeTutorCount --;
			if( instance.chargeTutorCount <= 0 )
			{
				// The count is reset before flagging so a fresh countdown is ready once the
				// tutorial has been taken.
				chargeTutorCount = ChargeTutorMax;
				instance.chargeTutorNeed = true;
			}
		}
	}
	
	public void StartChargeTutorial(BaseEnemy e)
	{
		// Clearing the flag lets ChargeTutorUpdate's counting branch run again.
		chargeTutorNeed = false;
		CreateTutTargEnemy(chargeTutorPrefab, e, chargeTutorOffset, chargeTutorAngle);
	}
	
	public void StartFatalityTapTutorial(BaseEnemy e)
	{
		CreateTutTargEnemy(fatalTapPrefab, e, fatalTutorOffset, fatalTutorRotate);
	}
	
	public void StartPortalCloseTutorial(BaseEnemy e)
	{
		CreateTutTargEnemy(portalClosePrefab, e, portalCloseTutorOffset, portalCloseTutorRotate);
	}
	
	private void CreateTutTargEnemy(GameObject tutPrefab, BaseEnemy e, Vector3 offset, Vector3 angle)
	{
		TutorScene tut = TutorScene.CreateFromPrefab(tutPrefab);
		if( tut!=null )
		{
			// calculate position
			float centerDelta = e.GetTemplate().guiOffsetY;
			// A guiOffsetY at or below -1000 is replaced by a fixed 80. Otherwise half of it is
			// used, so 100 places the tutorial 50 units above the enemy position.
			if( centerDelta > -1000 ) centerDelta *= 0.5f; 
			else centerDelta = 80;
			tut.SetRelationPos(
				e.GetPos() + Vector3.up*centerDelta, 
				offset, angle);
		}
	}
	
	public void ChangeFatalityCounter(bool skip)
	{
		if( skip )
		{
			// The counter never drops below zero, so further skips leave the tutorial due.
			if( fatalTutorSkiped > 0 ) fatalTutorSkiped--;
		}
		else
		{
			fatalTutorSkiped = fatalTutorSkipCount;
		}
	}
	
	public void PostSession()
	{
		if( currentTutor )
		{
			currentTutor.autoDestroy = true;
			currentTutor.StopTutorial();
		}
	}
}
