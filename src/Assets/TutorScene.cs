/*
 * Runs one scripted tutorial step: after a start delay it drives a chain of slow-motion time
 * scales, a sequence of camera moves and a spawned animated model, whose looping animation time in
 * turn shows, moves and fills tied objects, progress bars, effects and slice trails. Update
 * advances every countdown with Timer.RealDelta, then polls a finish condition picked by enum;
 * once it is met, it waits finishTimeout and calls StopTutorial, which undoes the time scale,
 * camera, model and touch-controller changes that LaunchTutor made. Launch must run first
 * (CreateFromPrefab calls it), because Update does nothing until _isProcessed is set. Hit filter,
 * hit proxy, controller state and TutorialManager.currentTutor are shared singleton state that
 * this class sets and later resets.
 */
using UnityEngine;

/// <summary>
/// Implements the hit proxy so that, for the enemyHit condition, TouchController sends the player's
/// hit here.
/// </summary>
public class TutorScene : MonoBehaviour, TouchController.IHitProxy
{	
	/// <summary>
	/// Gates Update: Launch sets it and StopTutorial clears it.
	/// </summary>
	private bool 	_isProcessed;
	private bool 	_isFinished;
	public bool		IsFinished{get{return _isFinished;}}
	
	// PUBLIC
	public float startDelay;
	
	// PRIVATE
	private float	curDelay;
	
	// PUBLIC 
	public Timer.SlowmoData[] timers;
	
	// PRIVATE
	private int		timeScaleId = -1;
	/// <summary>
	/// Index into timers of the time scale that is running; when Timer no longer has timeScaleId,
	/// Update moves on to the next entry.
	/// </summary>
	private int 	curTimeIndex;
	/// <summary>
	/// Created on the first forward camera entry and reused after that; it is only sent back to the
	/// original view, never removed from the modifier list here.
	/// </summary>
	private ToPosModifier camModificator;
	[System.Serializable]
	public class CameraTarget
	{
		public Vector3	pos = Vector3.zero;
		public Vector3	toPos = Vector3.forward;
		public float	movingTime;
		/// <summary>
		/// A negative timeout leaves cameraTimeleft negative, so Update stops counting and the
		/// camera sequence ends on this entry.
		/// </summary>
		public float	timeout = -1.0f;
		/// <summary>
		/// When set, the entry returns the camera to its original view over movingTime instead of
		/// aiming it at pos/toPos.
		/// </summary>
		public bool		backward;
	}
	
	// PUBLIC
	public float cameraDelay;
	public CameraTarget[] cameras;
	
	// PRIVATE
	private int		curCamIndex;
	/// <summary>
	/// Negative means no camera countdown is running.
	/// </summary>
	private float	cameraTimeleft = -1.0f;
	
	// PRIVATE
	// camera must be modificated
	private bool	isCamTargeting;
	
	// PUBLIC 
	[System.Serializable]
	public class ModelDescr
	{
		public Animation modelPrefab;
		public string aniName;
		public Vector3	pos 	= Vector3.zero;
		public Vector3	toPos 	= Vector3.forward;
		/// <summary>
		/// Values of -1 keep the prefab's own scale and layer, because CreateModel applies scale
		/// only when it is above 0 and layer only when it is 0 or more.
		/// </summary>
		public float scale		= -1;
		public int layer		= -1;
	}
	public float modelDelay;
	public ModelDescr tutorModel;
	
	// PRIVATE
	private Animation refModel;
	/// <summary>
	/// When this reaches zero, Update creates the model if none exists and destroys it otherwise.
	/// </summary>
	private float	modelTimeleft = -1.0f;
	/// <summary>
	/// Real time added up and written into the animation state every frame, so the clip plays on
	/// unscaled time even under slow motion.
	/// </summary>
	private float 	prevModelTime;
	
	///////////////////////////////////////////////////////////////
	// do controller in Attack state for tutorial when need
	public bool forceAttackModController;
	
	/// <summary>
	/// Controller state to restore in StopTutorial; none means there is nothing to restore.
	/// </summary>
	private TouchController.eState oldControllerState;
	//////////////////////////////////////////////////////////////
	
	[System.Serializable]
	public class TiedObject
	{
		public GameObject refObj;
		public float aniMinTime;
		public float aniMaxTime = 1.0f;
		
		public enum eTieType
		{
			boneAsParent = 0,
			boneAsPoint,
			boneAsGuiPoint,
		}
		public string tieBone;
		protected Transform tieTransform;
		public eTieType tieType;
		
		/// <summary>
		/// Resolves tieBone under the model root and falls back to the root when the name is empty
		/// or not found; only boneAsParent reparents here, the other tie types follow the bone each
		/// frame in UpdateAniTime.
		/// </summary>
		public void SetRoot(Transform rootParent)
		{
			tieTransform = null;

			if( !string.IsNullOrEmpty(tieBone) )
			{
				tieTransform = GameUtils.FindBoneWithName(rootParent, tieBone);
			}
			
			if( tieTransform == null )
			{
				tieTransform = rootParent;
			}
			switch( tieType )
			{
			case eTieType.boneAsParent:
				if( refObj != null )
				{
					refObj.transform.parent = tieTransform;
					refObj.transform.localRotation = Quaternion.identity;
					refObj.transform.localPosition = Vector3.zero;
				}
				break;
			}
		}
		public virtual void UpdateAniTime(float aniTime)
		{
			if( refObj == null ) return;
			// update active state
			bool activeState = aniTime >= aniMinTime && aniTime <= aniMaxTime;
			if( activeState )
			{
				// Activation is toggled only when the state differs, so the recursive call does
				// not run every frame.
				if( !refObj.active ) refObj.SetActiveRecursively(true);
			}
			else
			{
				if( refObj.active ) refObj.SetActiveRecursively(false);
			}
			if( refObj.active )
			{
				switch( tieType )
				{
				case eTieType.boneAsPoint:
					if( tieTransform!=null )
					{
						refObj.transform.rotation = tieTransform.rotation;
						refObj.transform.position = tieTransform.position;
					}
					break;
				case eTieType.boneAsGuiPoint:
					if( tieTransform!=null )
					{
						// Projects the bone through the scene camera to screen space, then back
						// through the interface camera, keeping the object's own z so it stays at
						// its GUI depth.
						Vector3 bonPos = ExorcCamera.instance.camera.WorldToScreenPoint(tieTransform.position);
						Vector3 iPos = ExorcCamera.instance.interfaceCamera.ScreenToWorldPoint(bonPos);
						iPos.z = refObj.transform.position.z;
						refObj.transform.position = iPos;
					}
					break;
				}
				
			}
		}
	}
	[System.Serializable]
	public class TiedProgress : TiedObject
	{
		public GuiProgress refProgress;
		public float minProgressTime;
		public float maxProgressTime = 1.0f;
		
		public override void UpdateAniTime(float aniTime)
		{
			base.UpdateAniTime(aniTime);
			if( refObj == null ) return;
			if( !refObj.active ) return;
			if( refProgress == null ) return;
			// calculate progress
			float newProgress = 0;
			// Linear ramp clamped at both ends: with min 0.2, max 0.6 and aniTime 0.4 the progress
			// is 0.5; when min equals max, every value falls into one of the clamped branches, so
			// the division never sees zero.
			if( aniTime <= minProgressTime ) 
			{
				newProgress = 0;
			} else
				if( aniTime >= maxProgressTime ) 
			{
				newProgress = 1;
			}
			else
			{
				newProgress = (aniTime - minProgressTime)/(maxProgressTime-minProgressTime);
			}
			refProgress.Progress = newProgress;
		}
	}
	
	public TiedObject[] tiedObjects;
	public TiedProgress[] tiedProgress;
	
	[System.Serializable]
	public class TiedSliceTrail
	{
		public int trailTemplateIndex;
		public string tieToBone;
		public Vector3 tieOffset = Vector3.zero;
		
		/// <summary>
		/// Found or added at run time in StartTrail, so it is not saved with the scene.
		/// </summary>
		[System.NonSerialized]
		public TiedTrail trail;
		public Vector2 sliceDirection = Vector2.up;
		
		public void StartTrail(GameObject tieToObj)
		{
			if( tieToObj == null ) return;
			// Reuses a TiedTrail already on the object; a reused trail is finished first so the
			// new launch starts clean.
			if( trail == null )
			{
				trail = tieToObj.GetComponent<TiedTrail>();
			}
			if( trail == null )
			{
				trail = tieToObj.AddComponent<TiedTrail>();
			}
			else
			{
				trail.Finish();
			}
			trail.tiedTo = GameUtils.FindBoneWithName(tieToObj.transform, tieToBone);
			trail.offset = tieOffset;
			// Objects on layer 30 render through the interface camera, all others through the
			// default camera.
			trail.refCam = tieToObj.layer == 30?ExorcCamera.instance.interfaceCamera:ExorcCamera.instance.refDefaultCamera;
			trail.trailTemplateIndex = trailTemplateIndex;
			trail.direction = sliceDirection;
			trail.Launch();
		}
	}
	public TiedSliceTrail[] tiedSlices;
	
	[System.Serializable]
	public class TiedFx : TiedObject
	{
		public float[] fxTimes;
		public EffectManager.FxDescribe fx;
		public Vector3 fxPointOffset = Vector3.zero;
		public float zPosition = 10;
		public bool useRealtime = true;
		
		/// <summary>
		/// Last animation fraction and the next fxTimes entry to fire, kept between frames to spot
		/// loop restarts.
		/// </summary>
		private float oldTime;
		private int curTimeIndex;
		
		public override void UpdateAniTime(float aniTime)
		{
			base.UpdateAniTime(aniTime);
			if( fxTimes == null ) return;
			if( fx.prefab == null ) return;
			
			// A jump from above 0.7 to below 0.3 counts as the animation looping, so the index
			// resets and the effects fire again on the next pass; nothing fires in that frame.
			if( oldTime > 0.7f && aniTime < 0.3f )
			{
				curTimeIndex = 0;
				oldTime = 0;
			}
			else if( curTimeIndex < fxTimes.Length && aniTime >= fxTimes[curTimeIndex] )
			{
				curTimeIndex ++;
				// Places the effect at the offset point of the tied bone, mapped into interface
				// space at the fixed zPosition.
				Vector3 bonPos = ExorcCamera.instance.camera.WorldToScreenPoint(tieTransform.TransformPoint(fxPointOffset));
				Vector3 iPos = ExorcCamera.instance.interfaceCamera.ScreenToWorldPoint(bonPos);
				iPos.z = zPosition;
				int effId = EffectManager.instance.CreateEffect(fx, iPos, Vector3.forward);
				// An id of -1 means no effect was created.
				if( useRealtime && effId!=-1 )
				{
					EffectManager.instance.SetFxRealTime(effId, true);
				}
			}
			
			oldTime = aniTime;
		}
	}
	
	public TiedFx[] tiedFx;
	
	public TouchController.eHitFilter tutorTouchFilter;
	
	public enum eFinishCondition
	{
		none = 0,
		enemyDestroy,
		charge,
		enemyHit,
		magicLaunch,
		magicFinish,
		fatalityOn,
		fatalityOff,
		chargeHit,
		comboCross,
	}
	
	public eFinishCondition finishCondition = eFinishCondition.enemyDestroy;
	
	/// <summary>
	/// Seconds of real time between the condition being met and StopTutorial.
	/// </summary>
	public float finishTimeout = 0.4f;
	
	public bool autoDestroy;
	
	///////////////////////////////////////////
	
	private float stopTimeleft = -1.0f;
	/// <summary>
	/// ChargeSliceKill count taken in LaunchTutor; the charge condition is met once the count rises
	/// above it.
	/// </summary>
	private int checkValue = -1;
	
	//////////////////////////////////////////
	
	private class RelationPosParams
	{
		public Vector3 pos;
		public Vector3 offset;
		public Vector3 angle;
	}
	/// <summary>
	/// A position request held back while the camera is unstable; Update applies it first, once the
	/// camera settles.
	/// </summary>
	private RelationPosParams relPos;
	
	////////////////////////////////////////////////
	
	// Update is called once per frame
	void Update () {
		if( !_isProcessed ) return;
		
		if( relPos != null )
		{
			// While a request is pending and the camera is not stable, the whole frame is skipped,
			// start delay included.
			if( !CamPointIsStable ) return;
			GameUtils.SetCamRelationPos(out tutorModel.pos, out tutorModel.toPos,
				ExorcCamera.instance.refDefaultCamera, relPos.pos, 
				ExorcCamera.instance.refDefaultCamera, relPos.offset, relPos.angle);
			relPos = null;
		}
		
		// A non-negative curDelay means the start delay is still running; returning early keeps
		// every other step frozen until LaunchTutor runs.
		if( curDelay >= 0.0f )
		{
			curDelay -= Timer.RealDelta;
			if( curDelay<=0 )
			{
				curDelay= -1.0f;
				LaunchTutor();
			}
			else
			{
				return;
			}
		}
		
		// When a camera entry times out, the next one starts; NextCamera leaves the countdown at
		// -1 past the last entry.
		if( cameraTimeleft >= 0.0f )
		{
			cameraTimeleft -= Timer.RealDelta;
			if( cameraTimeleft <= 0 )
			{
				cameraTimeleft = -1.0f;
				NextCamera(curCamIndex+1);
			}
		}
		
		// check tutorial timers
		if( timeScaleId != -1 && !Timer.instance.HaveTimeScale(timeScaleId) )
		{
			timeScaleId = -1;
			NextTimeScale(curTimeIndex+1);
		}
		
		if( modelTimeleft >= 0.0f )
		{
			modelTimeleft -= Timer.RealDelta;
			if( modelTimeleft <= 0 )
			{
				modelTimeleft = -1.0f;
				if( refModel == null )
				{
					CreateModel();
				}
				else
				{
					DestroyModel();
				}
			}
		}
		// Drives the clip's time by hand from accumulated real time rather than letting it run on
		// scaled time.
		if( refModel != null && prevModelTime >= 0 )
		{
			prevModelTime += Timer.RealDelta;
			refModel[tutorModel.aniName].time = prevModelTime;
		}
		
		//sync progress and tied objects
		if( refModel != null )
		{
			// update links
			float aniTime = refModel[tutorModel.aniName].normalizedTime;
			// normalizedTime keeps growing on a looping clip; only the fraction is kept, for
			// example 2.35 becomes 0.35.
			aniTime -= Mathf.FloorToInt(aniTime);
			if( tiedObjects != null )
			{
				foreach( TiedObject go in tiedObjects )
				{
					if( go == null ) continue;
					go.UpdateAniTime(aniTime);
				}
			}
			if( tiedProgress != null )
			{
				foreach( TiedProgress go in tiedProgress )
				{
					if( go == null ) continue;
					go.UpdateAniTime(aniTime);
				}
			}
			if( tiedFx != null )
			{
				foreach( TiedFx go in tiedFx )
				{
					if( go == null ) continue;
					go.UpdateAniTime(aniTime);
				}
			}
		}
		
		// check end
		if( stopTimeleft < 0.0f )
		{
			if( IsCheckFinish()  )
			{
				LaunchFinishing();
			}
		}
		else
		{
			stopTimeleft -= Timer.RealDelta;
			if( stopTimeleft <= 0.0f )
			{
				stopTimeleft = -1.0f;
				StopTutorial();
			}
		}
	}
	
	/// <summary>
	/// For enemyHit, the first hit is passed on with HitEvent(false) and the proxy is cleared,
	/// which IsCheckFinish reads as the condition being met.
	/// </summary>
	public bool HitOn(ITouchEntity touchEntity)
	{
		touchEntity.HitEvent(false);
		TouchController.instance.hitProxy = null;
		return true; // disable hit after first
	}
	
	private void LaunchFinishing()
	{
		stopTimeleft = finishTimeout;
	}
	
	public void StopTutorial()
	{
		// Flags are cleared first so Update stops processing this tutorial straight away.
		_isFinished = true;
		_isProcessed = false;
		DestroyModel();
		DestroyCamera();
		if( timeScaleId != -1 )
		{
			Timer.instance.DelTimeScale(timeScaleId);
		}
		timeScaleId = -1;
		// Undoes the filter or proxy that LaunchTutor set for the same condition.
		switch( finishCondition )
		{
		case eFinishCondition.charge:
		case eFinishCondition.fatalityOn:
		case eFinishCondition.chargeHit:
			TouchController.instance.hitFilter = TouchController.eHitFilter.none;
			break;
		case eFinishCondition.enemyHit:
			TouchController.instance.hitProxy = null;
			break;
		}
		if( tutorTouchFilter != TouchController.eHitFilter.none &&
			TouchController.instance.hitFilter != TouchController.eHitFilter.none )
		{
			TouchController.instance.hitFilter = TouchController.eHitFilter.none;
		}
		
		// Restores the controller state only when Launch actually switched it to attack.
		if( forceAttackModController && oldControllerState != TouchController.eState.none )
		{
			TouchController.instance.SetState(oldControllerState);
			oldControllerState = TouchController.eState.none;
		}
		// Clears the manager's reference only if it still points to this tutorial.
		if( TutorialManager.instance.currentTutor == this )
		{
			TutorialManager.instance.currentTutor = null;
		}
		if( autoDestroy )
		{
			Destroy(gameObject);
		}
	}
	
	//////////////////////////////////////////
	
	public void Launch()
	{
		_isProcessed = true;
		_isFinished = false;
		// Clears any stop countdown left over from an earlier run so that finishing starts over.
		stopTimeleft = -1.0f;
		
		// reset tutor and check finish condition
		modelTimeleft = -1.0f;
		refModel = null;
		if( tiedObjects != null )
		{
			foreach( TiedObject go in tiedObjects )
			{
				if( go == null || go.refObj == null ) continue;
				// Tied objects stay hidden until the model exists and its animation time turns
				// them on.
				go.refObj.active = false;
			}
		}
		if( tiedProgress != null )
		{
			foreach( TiedProgress go in tiedProgress )
			{
				if( go == null || go.refObj == null ) continue;
				go.refObj.active = false;
			}
		}
		
		// launch delay and tutorial when need
		curDelay = startDelay;
		// A start delay of zero or less starts the tutorial at once instead of waiting for Update.
		if( curDelay <= 0 )
		{
			curDelay = -1.0f;
			LaunchTutor();
		}
		if( forceAttackModController )
		{
			oldControllerState = TouchController.instance.curState;
			// When the controller is already in attack, none is recorded so StopTutorial does not
			// change the state back.
			if( oldControllerState == TouchController.eState.attack )
			{
				oldControllerState = TouchController.eState.none;
			}
			else
			{
				// The hit filter is saved and put back around SetState, so switching to attack
				// keeps whatever filter is set.
				TouchController.eHitFilter oldHitFilter = TouchController.instance.hitFilter;
				TouchController.instance.SetState(TouchController.eState.attack);
				TouchController.instance.hitFilter = oldHitFilter;
			}
		}
		
		if( TouchController.instance.darkScreen != null )
		{
			TouchController.instance.darkScreen.ClearProgress();
		}
	}
	
	private void LaunchTutor()
	{
		// Starts the slow-motion chain from its first entry.
		NextTimeScale(0);
		
		// Set to -1 so that when cameraDelay runs out, NextCamera(curCamIndex+1) starts from entry
		// 0.
		curCamIndex = -1;
		cameraTimeleft = cameraDelay;
		
		DestroyModel();
		modelTimeleft = modelDelay;
		
		switch( finishCondition )
		{
		case eFinishCondition.charge:
			TouchController.instance.hitFilter = TouchController.eHitFilter.onlyCharge;
			checkValue = GameStats.instance.ChargeSliceKill;
			break;
		case eFinishCondition.enemyHit:
			TouchController.instance.hitFilter = TouchController.eHitFilter.none;
			TouchController.instance.hitProxy = this;
			break;
		case eFinishCondition.fatalityOn:
			TouchController.instance.hitFilter = TouchController.eHitFilter.disableHit;
			break;
		case eFinishCondition.chargeHit:
			TouchController.instance.hitFilter = TouchController.eHitFilter.onlyCharge;
			TutorialManager.instance.waitChargeHit = true;
			break;
		}
		// The tutorial's own filter applies only when the finish condition has left the filter at
		// none.
		if( tutorTouchFilter != TouchController.eHitFilter.none &&
			TouchController.instance.hitFilter == TouchController.eHitFilter.none )
		{
			TouchController.instance.hitFilter = tutorTouchFilter;
		}
	}
	
	private bool IsCheckFinish()
	{
		// A tutorial that is not running or already finished counts as done.
		if( !_isProcessed || _isFinished ) return true;
		bool result = false;
		switch( finishCondition )
		{
		case eFinishCondition.none:
			break;
		case eFinishCondition.enemyDestroy:
			// Met when there is no enemy root or a dead enemy exists.
			if( EnemesManager.instance.enemyRoot == null ||
				EnemesManager.instance.IsHaveDeadEnemy() )
			{
				result = true;
			}
			break;
		case eFinishCondition.charge:
			if( GameStats.instance.ChargeSliceKill > checkValue )
			{
				result = true;
			}
			else if( !EnemesManager.instance.IsHaveLiveEnemy(BaseEnemy.eEnemyID.undefined) )
			{
				result = true;
			}
			break;
		case eFinishCondition.enemyHit:
			if( TouchController.instance.hitProxy == null )
			{
				result = true;
			}
			break;
		case eFinishCondition.magicLaunch:
			if( TouchController.instance.curState == TouchController.eState.drawSymbol )
			{
				result = true;
			}
			break;
		case eFinishCondition.magicFinish:
			if( TouchController.instance.curState != TouchController.eState.drawSymbol )
			{
				result = true;
			}
			break;
		case eFinishCondition.fatalityOn:
			if( TouchController.instance.fatalityMarker==null || !TouchController.instance.fatalityMarker.IsFinalMod )
			{
				result = true;
			}
			break;
		case eFinishCondition.fatalityOff:
			if( TouchController.instance.fatalityMarker==null || TouchController.instance.fatalityMarker.IsFinalMod )
			{
				result = true;
			}
			break;
		case eFinishCondition.chargeHit:
			if( !TutorialManager.instance.waitChargeHit )
			{
				result = true;
			}
			break;
		case eFinishCondition.comboCross:
			if( ComboSystem.instance.CurCombo== ComboSystem.EComboId.doubleX )
			{
				result = true;
			}
			break;
		}
		return result;
	}
	
	private void NextTimeScale(int idx)
	{
		// The current scale is always removed first; an index past the end leaves none, which ends
		// the chain.
		if( timeScaleId != -1 )
		{
			Timer.instance.DelTimeScale(timeScaleId);
		}
		timeScaleId = -1;
		
		if( idx >= 0 && timers != null && idx < timers.Length )
		{
			curTimeIndex = idx;
		    timeScaleId = Timer.instance.AddTimeScale(timers[idx]);
		}
	}
	
	// tutor CameraMoveControl
	private void NextCamera(int idx)
	{
		// An index out of range changes nothing, so the camera stays where the last entry left it.
		if( idx >= 0 && cameras != null && idx < cameras.Length )
		{
			curCamIndex = idx;
			
			if( cameras[idx].backward )
			{
				isCamTargeting = false;
				if( camModificator != null ) camModificator.ReturnToOriginal(cameras[idx].movingTime);
			}
			else
			{
				isCamTargeting = true;
				if( camModificator == null )
				{
					camModificator = 
						new ToPosModifier(cameras[idx].pos,
							cameras[idx].toPos-cameras[idx].pos, cameras[idx].movingTime);
					CameraMoveControl.instance.modifiers.Insert(camModificator);
				}
				else
				{
					camModificator.ChangeTarget(
						cameras[idx].pos,
						cameras[idx].toPos-cameras[idx].pos, 
						cameras[idx].movingTime);
				}
				camModificator.Launch();
			}
			
			// This entry's timeout decides when Update moves to the next one.
			cameraTimeleft = cameras[idx].timeout;
		}
	}
	
	private void DestroyCamera()
	{
		if( isCamTargeting )
		{
			isCamTargeting = false;
			// Returns the camera at once (time 0), and only if the last entry aimed it.
			if( camModificator != null ) camModificator.ReturnToOriginal(0);
		}
	}
	
	private void DestroyModel()
	{
		modelTimeleft = -1.0f;
		if( refModel != null )
		{
			Destroy(refModel.gameObject);
			refModel = null;
		}
	}
	
	private void CreateModel()
	{
		if( refModel != null ) return;
		if( tutorModel.modelPrefab == null ) return;
		
		Vector3 fwd = tutorModel.toPos - tutorModel.pos;
		Quaternion modelQuat;
		// When pos and toPos nearly coincide, there is no direction to face, so the model keeps
		// the identity rotation.
		if( fwd.sqrMagnitude < 0.001f )
		{
			modelQuat = Quaternion.identity;
		}
		else
		{
			// The double cross product gives the part of world up that is at right angles to fwd,
			// so the model faces toPos and stays upright.
			Vector3 left = Vector3.Cross(Vector3.Cross(fwd, Vector3.up), fwd);
			modelQuat = Quaternion.LookRotation(fwd, left);
		}
		
		refModel = (Animation)Instantiate(tutorModel.modelPrefab, 
				tutorModel.pos, modelQuat);
		if( refModel != null )
		{
			refModel.transform.parent = CutScenesRoot.instance.transform;
			if( tutorModel.scale > 0 )
			{
				refModel.transform.localScale = Vector3.one * tutorModel.scale;
			}
			if( tutorModel.layer >= 0 )
			{
				GameUtils.SetLayer(refModel.gameObject, tutorModel.layer);
			}
			
			if( string.IsNullOrEmpty(tutorModel.aniName) )
			{
				refModel.Play();
				// Stores the default clip's name so Update can look up its animation state.
				tutorModel.aniName = refModel.clip.name;
			}
			else
			{
				refModel.Play(tutorModel.aniName);
			}
			
			if( tiedObjects != null )
			{
				foreach( TiedObject go in tiedObjects )
				{
					if( go == null ) continue;
					go.SetRoot(refModel.transform);
				}
			}
			if( tiedProgress != null )
			{
				foreach( TiedProgress go in tiedProgress )
				{
					if( go == null ) continue;
					go.SetRoot(refModel.transform);
				}
			}
			if( tiedFx != null )
			{
				foreach( TiedFx go in tiedFx )
				{
					if( go == null ) continue;
					go.SetRoot(refModel.transform);
				}
			}
			if( tiedSlices != null )
			{
				foreach( TiedSliceTrail go in tiedSlices )
				{
					if( go == null ) continue;
					go.StartTrail(refModel.gameObject);
				}
			}
		}
		// Restarts the hand-driven animation clock from zero for the new model.
		prevModelTime = 0;
	}
	
	/////////////////////////////////////////
	
	public static TutorScene CreateFromPrefab(GameObject tutorPrefab)
	{
		// Places the tutorial at the origin under CutScenesRoot, launches it and registers it as
		// the current tutorial; it returns null when the prefab is missing, cannot be created or
		// has no TutorScene.
		if( tutorPrefab==null ) return null;
		GameObject objTutor = (GameObject)Instantiate(tutorPrefab);
		if( objTutor==null ) 
		{
			Debug.LogWarning(Time.time + " Warning: Cant instantiate tutorial "+tutorPrefab);
			return null;
		}
		objTutor.transform.rotation = Quaternion.identity;
		objTutor.transform.position = Vector3.zero;
		objTutor.transform.parent = CutScenesRoot.instance.transform;
		TutorScene script = objTutor.GetComponent<TutorScene>();
		if( script==null )
		{
			Debug.LogWarning(Time.time + " Warning: Tutorial "+tutorPrefab+" have not TutorScene script");
			Destroy(objTutor);
			return null;
		}
		script.Launch(); // for refreshing place and others on Start message
		TutorialManager.instance.currentTutor = script;
		return script;
	}
	
	public void SetRelationPos(Vector3 pos, Vector3 offset, Vector3 angle)
	{
		// Works out the model's pos and toPos from the camera at once if it is stable; otherwise
		// the request is stored for Update.
		if( CamPointIsStable )
		{
			relPos = null;
			GameUtils.SetCamRelationPos(out tutorModel.pos, out tutorModel.toPos,
				ExorcCamera.instance.refDefaultCamera, pos, 
				ExorcCamera.instance.refDefaultCamera, offset, angle);
		}
		else
		{
			relPos = new RelationPosParams();
			relPos.pos = pos;
			relPos.offset = offset;
			relPos.angle = angle;
		}
	}
	
	private bool CamPointIsStable
	{
		get
		{
			// The camera counts as unstable while CameraMoveControl is busy or more than three
			// modifiers are stacked on it.
			if( CameraMoveControl.IsBusy ) return false;
			if( CameraMoveControl.instance.modifiers.Length>3 ) return false;
			return true;
		}	
	}
}
