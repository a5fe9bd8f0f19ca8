/*
 * Runs a fatality prompt for one enemy, stepped once per frame through Update, which returns true
 * when the owner should drop the marker. In wait mode a marker hangs above the enemy until
 * showTimeout runs out, and a touch that hits it calls EnterToWaitingHit. That call switches to
 * hit mode, adds a time scale, pushes the camera toward the enemy and waits for a two-finger
 * gesture. Success, timeout or the enemy's death calls FinishMarker, which removes the time scale
 * and starts the camera's return. The finish mode then lasts until the camera has returned.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;

public class FatalityMarker
	{
#region Enum
	/// <summary>
	/// Modes run none, then wait, then hit, then finish. The marker object is visible only in wait.
	/// </summary>
	private enum eMode
		{
		none,
		wait,
		hit,
		finish,
		};
#endregion

	private BaseEnemy refEnemy = null;
	private TouchEntityCollider refCollider = null;

	/// <summary>
	/// A single countdown reused by both phases: showTimeout in wait, then hitTimeout in hit. Both
	/// phases decrement it by Timer.RealDelta.
	/// </summary>
	private float timeleft = 0.0f;
	/// <summary>
	/// -1 means no time scale is registered, so FinishMarker has nothing to remove.
	/// </summary>
	private int timeScaleId = -1;

	private ToPosModifier camModificator = null;

	/// <summary>
	/// Set on the first frame with exactly two touches, when the start positions below are
	/// recorded. Any other touch count clears it.
	/// </summary>
	private bool isTwoFinger = false;
	private Vector2 finger1Pos = Vector2.zero;
	private Vector2 finger2Pos = Vector2.zero;

	private eMode curMod = eMode.none;
	/// <summary>
	/// Set on entering hit, so the tutorial scene is tried once, after the camera has arrived.
	/// </summary>
	private bool needTutorMake = false;

#region Init
	public FatalityMarker(BaseEnemy e)
		{
		refEnemy = e;
		// If the enemy has no TouchEntityCollider, CheckHit ignores every touch.
		refCollider = refEnemy == null ? null : refEnemy.GetComponentInChildren<TouchEntityCollider>();
		timeleft = EnemesManager.instance.fatalMarker.showTimeout;
		// Moving from none to wait shows the marker object.
		ChangeMod(eMode.wait);
		}
#endregion

#region Properies
	public bool IsFinalMod
		{
		// False in hit and in none, which the constructor leaves at once.
		get	{ return curMod == eMode.finish || curMod == eMode.wait; }
		}
	public bool IsWaiting
		{
		get	{ return curMod == eMode.wait; }
		}
#endregion

#region UniqueMethods
	private void EnterToWaitingHit()
		{
		ChangeMod(eMode.hit);

		TouchController.instance.FatalityModOn();
		timeleft = EnemesManager.instance.fatalMarker.hitTimeout;
		// The returned id is kept so FinishMarker can remove this scale.
		timeScaleId = Timer.instance.AddTimeScale(0.0f, EnemesManager.instance.fatalMarker.hitTimeout, EnemesManager.instance.fatalMarker.timeScale);

		// With zoom 0.5, the camera target lies halfway from the camera to the root bone.
		Vector3 dir = refEnemy.RootBone.position - ExorcCamera.instance.transform.position;
		dir *= EnemesManager.instance.fatalMarker.zoom;
		Vector3 newCamPos = ExorcCamera.instance.transform.position + dir;

		// Drops any earlier modifier so two camera moves don't stack.
		if (camModificator != null)
			{
			CameraMoveControl.instance.modifiers.Delete(camModificator);
			camModificator = null;
			}
		camModificator = new ToPosModifier(newCamPos, dir, EnemesManager.instance.fatalMarker.camMoveTimeout);
		CameraMoveControl.instance.modifiers.Insert(camModificator);
		camModificator.Launch();
		needTutorMake = true;
		}
	//------------------------------------------------------------------------------------
	private bool HaveFatalityTouch()
		{
		bool isTouch = false;

		// A gesture counts when both fingers' squared displacements sum above sqrDelta and the
		// fingers move in opposite directions. For example, moves of (10,0) and (-10,0) give a sum
		// of 200 and a dot product of -100, so they pass when sqrDelta is below 200.
		if (Input.touchCount == 2)
			{
			if (isTwoFinger == true)
				{
				Vector2 dif1 = Input.touches[0].position - finger1Pos;
				Vector2 dif2 = Input.touches[1].position - finger2Pos;
				if (dif1.sqrMagnitude + dif2.sqrMagnitude > EnemesManager.instance.fatalMarker.sqrDelta)
					if (Vector2.Dot(dif1, dif2) < 0.0f)
						isTouch = true;
				}
			else
				{
				isTwoFinger = true;
				finger1Pos = Input.touches[0].position;
				finger2Pos = Input.touches[1].position;
				}
			}
		else
			isTwoFinger = false;

		return isTouch;
		}
	//------------------------------------------------------------------------------------
	public void CheckHit(TouchController.TouchData touchData)
		{
		if (refCollider == null)
			return;
		// The touch counts if its ray hits the enemy's collider, or else if it falls inside the
		// marker's radius on screen.
		Ray ray = ExorcCamera.instance.refDefaultCamera.ScreenPointToRay(touchData.curPos);
		bool isHit = false;
		if (refCollider.Touch(ray) == true)
			isHit = true;
		if (isHit == false)
			{
			Vector3 markerPoint = GetMarkerPos();
			Vector3 markerScrPos = ExorcCamera.instance.refDefaultCamera.WorldToScreenPoint(markerPoint);
			// The radius on screen comes from projecting a point markerSize.x above the marker
			// along the camera's up vector. Both sides of the test are squared, so no square root
			// is needed.
			Vector3 testPoint = markerPoint + ExorcCamera.instance.refDefaultCamera.transform.up * EnemesManager.instance.fatalMarker.markerSize.x;
			Vector3 testScrPos = ExorcCamera.instance.refDefaultCamera.WorldToScreenPoint(testPoint);
			float maxRadiusOnScreen = (testScrPos - markerScrPos).sqrMagnitude;
			Vector3 touchOffset = markerScrPos;
			touchOffset.x -= touchData.curPos.x;
			touchOffset.y -= touchData.curPos.y;
			// z holds depth from WorldToScreenPoint, so it is cleared before the 2D distance test.
			touchOffset.z = 0.0f;
			if (touchOffset.sqrMagnitude < maxRadiusOnScreen)
				isHit = true;
			}

		if (isHit == true)
			EnterToWaitingHit();
		}
	//------------------------------------------------------------------------------------
	public bool UpdateOut()
		{
		if (refEnemy == null)
			return true;

		DrawMarker();
		// The marker is drawn each frame until showTimeout runs out. Update returning true then
		// ends it with no hit.
		timeleft -= Timer.RealDelta;
		if (timeleft > 0.0f)
			return false;
		return true;
		}
	//------------------------------------------------------------------------------------
	public bool UpdateIn()
		{
		bool isHave = EnemesManager.instance.IsHaveEnemy(refEnemy);

		// A missing or dead enemy, or an expired hitTimeout, falls through to the failure ending
		// below.
		if (isHave == true && refEnemy.IsAlive() == true)
			{
			timeleft -= Timer.RealDelta;
			
			if (timeleft > 0.0f)
				{
				if (HaveFatalityTouch() == true)
					{
					// On success the time scale and camera are restored before the enemy's
					// fatality runs. The tutorial profile flag is then set.
					FinishMarker();
					refEnemy.ExecuteFatality();
					ProfileData.instance.SetData(ProfileData.eDataId.fatalityTutor, 1);
					TutorialManager.instance.ChangeFatalityCounter(false);
					return true;
					}
				
				// IsStandIn is awaited so the tutorial is placed relative to the camera's final
				// position. It is skipped if another tutorial is active.
				if (needTutorMake == true && camModificator != null && camModificator.IsStandIn == true)
					{
					needTutorMake = false;
	
					if (TutorialManager.instance.currentTutor == null)
						{
						TutorScene newScene = TutorScene.CreateFromPrefab(TutorialManager.instance.fatalBreakPrefab);
						if ( newScene != null )
							{
							GameUtils.SetCamRelationPos(out newScene.tutorModel.pos, out newScene.tutorModel.toPos,
								ExorcCamera.instance.refDefaultCamera, refEnemy.GetPos(), ExorcCamera.instance.refDefaultCamera,
								TutorialManager.instance.fatalTutorOffset, TutorialManager.instance.fatalTutorRotate );
							}
						}
					}
				return false;
				}
			}
		
		FinishMarker();
		TutorialManager.instance.ChangeFatalityCounter(true);
		return true;
		}
	//------------------------------------------------------------------------------------
	public bool Update()
		{
		// In wait or finish, a removed or dead enemy ends the marker at once. Hit mode skips this
		// check so UpdateIn can call FinishMarker and undo the time scale and camera move.
		if (refEnemy != null && curMod != eMode.hit)
			{
			if (EnemesManager.instance.IsHaveEnemy(refEnemy) == true)
				{
				if (refEnemy.IsAlive() == false)
					return true;
				}
			else
				return true;
			}

		bool needDestroy = true;
		switch (curMod)
			{
			case eMode.wait:
				needDestroy = UpdateOut();
				break;
			case eMode.hit:
				needDestroy = UpdateIn();
				break;
			case eMode.finish:
				// With no camera move to undo, finish ends at once.
				needDestroy = camModificator == null || camModificator.IsStandOut == true;
				break;
			}
		return needDestroy;
		}
	//------------------------------------------------------------------------------------
	public void FinishMarker()
		{
		// The id is reset so a second call doesn't remove the scale again.
		if (timeScaleId != -1)
			{
			Timer.instance.DelTimeScale(timeScaleId);
			timeScaleId = -1;
			}
		if (camModificator != null)
			camModificator.ReturnToOriginal(EnemesManager.instance.fatalMarker.camOutTime);
		ChangeMod(eMode.finish);
		}
	//------------------------------------------------------------------------------------
	private Vector3 GetMarkerPos()
		{
		Vector3 markerPos = refEnemy.GetPos();

		float yAdd = refEnemy.GetTemplate().guiOffsetY;
		// Values at or below -1000 use a fixed lift of 250. Otherwise 100 is added, so a
		// guiOffsetY of 50 lifts the marker by 150.
		if (yAdd <= -1000.0f)
			markerPos.y += 250.0f;
		else
			markerPos.y += yAdd + 100.0f;
		return markerPos;
		}
	//------------------------------------------------------------------------------------
	private void DrawMarker()
		{
		Vector3 markerPos = GetMarkerPos();
		Quaternion markerRotate = GameUtils.GetRotateToCamera(markerPos, false, false);

		if (EnemesManager.instance.fatalMarker.mesh != null)
			{
			Vector3 markerSize = EnemesManager.instance.fatalMarker.markerSize;
			Matrix4x4 matrix = Matrix4x4.TRS(markerPos, markerRotate, markerSize);
			// Graphics.DrawMesh draws for a single frame, which is why UpdateOut calls this every
			// frame during wait.
			Graphics.DrawMesh(EnemesManager.instance.fatalMarker.mesh, matrix, EnemesManager.instance.fatalMarker.material, 1, EnemesManager.instance.fatalMarker.camera);
			}
		if (EnemesManager.instance.fatalMarker.markerRender != null)
			{
			EnemesManager.instance.fatalMarker.markerRender.transform.rotation = markerRotate;
			EnemesManager.instance.fatalMarker.markerRender.transform.position = markerPos;
			}
		}
	//------------------------------------------------------------------------------------
#endregion

#region StaticMethods
	public static bool NeedFatalityHit(BaseEnemy e)
		{
		// Another marker already active, a tutorial wave, a null enemy, Hp below 5 or a missing
		// template flag each rule out a marker. After that, a chance roll must succeed and the
		// upgrade item count must be non-zero.
		if (TouchController.instance.fatalityMarker != null)
			return false;
		if (WaveGenerator.instance.IsTutorWave == true)
			return false;
		if (e == null)
			return false;
		if (e.hits.Hp < 5)
			return false;
		if ((e.GetTemplate().flags & (int)EnemyTemplateParam.eTemplateFlags.fatalitymarker) == 0)
			return false;

		if (GameUtils.ChanceIsSucessfull(EnemesManager.instance.fatalMarker.fatalChance) == true)
			{
			if (UpgradeService.instance.GetItemQuantity("fh") == 0)
				return false;

			return true;
			}
		return false;
		}
#endregion

	/// <summary>
	/// Exit actions for the old mode run first, then entry actions for the new one. A request for
	/// the current mode does nothing.
	/// </summary>
	private void ChangeMod(eMode mod)
		{
		if (mod == curMod)
			return;

		switch (curMod)
			{
			case eMode.wait:
				if (EnemesManager.instance.fatalMarker.markerRender != null)
					EnemesManager.instance.fatalMarker.markerRender.SetActiveRecursively(false);
				break;
			case eMode.finish:
				break;
			}

		switch (mod)
			{
			case eMode.wait:
				if (EnemesManager.instance.fatalMarker.markerRender != null)
					EnemesManager.instance.fatalMarker.markerRender.SetActiveRecursively(true);
				break;
			case eMode.finish:
				if (EnemesManager.instance.fatalMarker.markerRender != null)
					EnemesManager.instance.fatalMarker.markerRender.SetActiveRecursively(false);
				break;
			}
		curMod = mod;
		}
	}
