/*
 * Drives the game camera along animated tracks between a fixed set of viewpoints, acting as a
 * scene-wide singleton. Awake builds a modifier set with a track-animation modifier and a rotation
 * modifier, then places the camera on the first viewpoint. Every Update evaluates that set and
 * copies its result onto the transform. Moves start through StartTrackMoving or ChangeToViewpoint,
 * which load a track clip and enter the trackMove state; Update returns to stay once the clip
 * stops playing. Entering trackMove reloads enemy spawn setup for the current viewpoint, and
 * leaving it recalculates the enemy zone.
 */
using UnityEngine;

public class CameraMoveControl : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so the last instance to awaken is the one the static members use.
	/// </summary>
	private static CameraMoveControl _singleton;
	public CamViewpoint[] viewPoints;
	public SoundSystem.SoundDescr changeSound = new SoundSystem.SoundDescr();
	public TransformModSet modifiers = new TransformModSet();
	enum eCamMovingState
	{
		stay,
		trackMove
	}

	eCamMovingState eState = eCamMovingState.stay;
	TrackAniModifier aniModificatorBase;
	/// <summary>
	/// Stays -1 until Awake's first ChangeToViewpoint resolves viewpoint 0; the methods that index
	/// viewPoints with it rely on Awake having run.
	/// </summary>
	int currentCamPointIndex = -1;
	RotationModifier rotateModificator;

	public static CameraMoveControl instance
	{
		get
		{
			return _singleton;
		}
	}
	public int CurViewpointIndex
	{
		get
		{
			return currentCamPointIndex;
		}
	}
    /// <summary>
    /// Wraps at both ends: with 3 viewpoints, stepping up from 2 gives 0 and stepping down from 0
    /// gives 2. Only the index changes; no track plays and spawns are not reset.
    /// </summary>
    public void CameraIndexStep(bool increment)
    {
		if(increment) {
			if(++currentCamPointIndex >= viewPoints.Length) {
				currentCamPointIndex -= viewPoints.Length;
			}
		} else {
			if(--currentCamPointIndex < 0) {
				currentCamPointIndex += viewPoints.Length;
			}
		}
    }
	public bool IsCurrentViewpoint(CamViewpoint vp)
	{
		if(vp == null) {
			return false;
		}
		if(viewPoints == null || currentCamPointIndex < 0 || currentCamPointIndex >= viewPoints.Length) {
			return false;
		}
		return viewPoints[currentCamPointIndex] == vp;
	}
	public bool CamIsRotation		{
		get
		{
			if(rotateModificator == null) {
				return false;
			}
			return rotateModificator.IsRotate;
		}
	}
	/// <summary>
	/// Yaw about world up by the rotator's current angle while it rotates, identity otherwise, so
	/// enemies can be turned to match the camera.
	/// </summary>
	public Quaternion GetEnemyRotation()
	{
		if(rotateModificator == null) {
			return Quaternion.identity;
		}
		if(rotateModificator.IsRotate) {
			return Quaternion.AngleAxis(rotateModificator.CurAngle, Vector3.up);
		}
		return Quaternion.identity;
	}

	public void SetCamRotation(float camRotateSpeed, bool doEnemyRotate = true)
	{
		if(rotateModificator != null) {
			rotateModificator.ChangeRotation(camRotateSpeed, doEnemyRotate);
		}
	}

	/// <summary>
	/// True while a track move is in progress; false when there is no instance.
	/// </summary>
	public static bool IsBusy
	{
		get
		{
			if(_singleton == null) {
				return false;
			}
			return _singleton.eState != eCamMovingState.stay;
		}
	}

	// Use this for initialization
	void Awake ()
	{
		_singleton = this;
		aniModificatorBase = new TrackAniModifier(false);
		modifiers.Insert(aniModificatorBase);
		aniModificatorBase.Launch();

		rotateModificator = new RotationModifier(0f);
		modifiers.Insert(rotateModificator);
		rotateModificator.Launch();
		
		// The index is still -1 here, so ChangeToViewpoint takes its direct-jump path and no move
		// animation plays.
		ChangeToViewpoint(viewPoints[0], false, 1f);
	}
	
	// Update is called once per frame
	void Update ()
	{
		switch(eState) {
		case eCamMovingState.stay:
			break;
		case eCamMovingState.trackMove:
			// A track move ends only when its clip stops; SetState then runs ExitState, which
			// recalculates the enemy zone.
			if(aniModificatorBase.IsPlaying == false) {
				SetState(eCamMovingState.stay);
			}
			break;
		}
		// The set is evaluated from a zero position and identity rotation, so the camera pose
		// comes entirely from the modifiers.
		modifiers.Update(Vector3.zero, Quaternion.identity);
		transform.rotation = modifiers.Rotation;
		transform.position = modifiers.Position;
	}

	public void StartTrackMoving(bool changeViewpoint = true)
	{
		// Starting while busy is only logged, and the move still goes ahead.
		if(eState != eCamMovingState.stay) {
			Debug.LogWarning(Time.time + ": Start camera moving till camera state is " + _singleton.eState);
		}
		int chooseToNext = -1;
		if(viewPoints != null && viewPoints.Length > 0) {
			if(viewPoints[currentCamPointIndex].toTracks != null && viewPoints[currentCamPointIndex].toTracks.Length > 0) {
				chooseToNext = ChooseBranchTrack();
			} else {
				Debug.LogWarning(Time.time + ": Warning! toTracks is null for camIndex " + currentCamPointIndex);
			}
		} else {
			Debug.LogWarning(Time.time + ": Warning! viewPoints is null.");
		}
		// Nothing happens when the current viewpoint has no outgoing tracks. With changeViewpoint
		// false the camera re-enters its current viewpoint without moving, which still re-runs
		// spawn setup.
		if(chooseToNext >= 0) {
			if(changeViewpoint) {
				ChangeToViewpoint(viewPoints[currentCamPointIndex].toTracks[chooseToNext].toViewpoint, true, 1f);
			} else{
				ChangeToViewpoint(viewPoints[currentCamPointIndex], false, 1f);
			}
		}
	}

	public void ChangeToViewpoint(CamViewpoint toViewpoint, bool changeViewpoint = true, float speedMul = 1f)
	{
		// Any camera rotation is cancelled before a new track is chosen.
		rotateModificator.ForceStop();
		//== determine move track
		int findToTrack = -1;
		if(currentCamPointIndex < 0) {
			changeViewpoint = false;
		}
		if(changeViewpoint) {
			if(viewPoints[currentCamPointIndex].toTracks != null && viewPoints[currentCamPointIndex].toTracks.Length > 0) {
				for(int i = 0; i < viewPoints[currentCamPointIndex].toTracks.Length; ++i) {
					if(viewPoints[currentCamPointIndex].toTracks[i].toViewpoint == toViewpoint) {
						findToTrack = i;
						break;
					}
				}
			}
		} else {
			// Direct jump: the target becomes current and its first track is used.
			currentCamPointIndex = FindViewpointIndex(toViewpoint);
			findToTrack = 0;
		}
		// change path
		if(findToTrack < 0) {
			Debug.LogWarning(Time.time + ": Warning! ChangeToViewpoint invalidate viewpoint " + toViewpoint + " for current camera " + currentCamPointIndex);
			findToTrack = FindViewpointIndex(toViewpoint);
			if(findToTrack >= 0) {
				currentCamPointIndex = findToTrack;
				findToTrack = 0;
				changeViewpoint = false;
			}
		}
		if(findToTrack >= 0) {
			CamViewpoint.ToTrack toTrack = viewPoints[currentCamPointIndex].toTracks[findToTrack];
			aniModificatorBase.ChangeAniclip(toTrack.track, !toTrack.reverseTrack, toTrack.speed);
			aniModificatorBase.Launch();
			// The clip comes from the old viewpoint's track list, and only then does the index
			// move to the target. In direct jumps the clip is loaded but stopped, so no move
			// animation plays.
			if(changeViewpoint) {
				currentCamPointIndex = FindViewpointIndex(toViewpoint);
				if(changeSound.clip != null) {
					SoundSystem.instance.PlaySound(changeSound);
				}
			} else {
				aniModificatorBase.StopPlay();
			}
			// Also called when already in trackMove, which re-runs SetupSpawns.
			SetState(eCamMovingState.trackMove);
		}
	}

	int FindViewpointIndex(CamViewpoint vp)
	{
		for(int i = 0; i < viewPoints.Length; ++i) {
			if(viewPoints[i] == vp) {
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Tracks with chance 0 are reserved: when GameStats wants a boss, one of them is picked
	/// uniformly. Otherwise a weighted draw runs over the positive chances. With chances 1 and 3, a
	/// draw of 2.5 leaves 1.5 after the first track and -1.5 after the second, so index 1 is
	/// returned. Tracks with negative chances are never picked.
	/// </summary>
	int ChooseBranchTrack()
	{
		float lotetyTotal = 0f;
		RandomList.ClearList();
		for(int i = 0; i < viewPoints[currentCamPointIndex].toTracks.Length; ++i) {
			float lot = viewPoints[currentCamPointIndex].toTracks[i].chance;
			if(lot > 0f) {
				lotetyTotal += lot;
			} else if(lot == 0f && GameStats.instance.BossWanted()) {
				RandomList.AddValue(i);
			}
		}
		if(RandomList.size > 0) {
			return RandomList.GetRandomVal();
		}
		float random = Random.Range(0f, lotetyTotal);
		for(int i = 0; i < viewPoints[currentCamPointIndex].toTracks.Length; ++i) {
			float lot = viewPoints[currentCamPointIndex].toTracks[i].chance;
			if(lot <= 0f) {
				continue;
			}
			random -= lot;
			// The small tolerance and the last-index return cover rounding when the draw lands
			// near the total.
			if(random <= 0.001f) {
				return i;
			}
		}
		return viewPoints[currentCamPointIndex].toTracks.Length - 1;
	}
	void SetState(eCamMovingState st)
	{
		// ExitState runs for the old state before eState changes.
		if(st != eState) {
			ExitState(st);
			switch(st) {
			case eCamMovingState.stay:
				break;
			case eCamMovingState.trackMove:
				SetupSpawns();
				break;
			}
			eState = st;
		} else if(st == eCamMovingState.trackMove) {
				SetupSpawns();
		}
	}
	void ExitState(eCamMovingState newSt)
	{
		switch(eState) {
		case eCamMovingState.stay:
			break;
		case eCamMovingState.trackMove:
			ExorcCamera.RecalculateEnemyZone();
			break;
		}
	}

	public void SetupSpawns ()
	{
		if(TrackService.instance == null) {
			return;
		}
		// Spawns are reset before the early returns, so a viewpoint without spawn data leaves no
		// spawns set.
		TrackService.instance.ResetSpawns();
		if(viewPoints == null || viewPoints.Length == 0) {
			return;
		}
		if(viewPoints[currentCamPointIndex].spawnList == null) {
			return;
		}
		TrackService.instance.SetTracks(viewPoints[currentCamPointIndex].trackList);
		foreach(CamViewpoint.SpawnPoints list in viewPoints[currentCamPointIndex].spawnList) {
			TrackService.instance.SetSpawnPoints(list.model, list.type, list.minIndex, list.maxIndex);
			if(list.flyTracks != null && list.flyTracks.Length > 0) {
				TrackService.instance.SetTrackList(TrackService.eSpawnType.fly, list.flyTracks);
			}
		}
	}

	/// <summary>
	/// No-op without an instance. This one moves along a random branch, while StayInPoint re-enters
	/// the current viewpoint.
	/// </summary>
	public static void StartRandomMove()
	{
		if(_singleton == null) {
			return;
		}
        _singleton.StartTrackMoving(true);
	}

	public static void StayInPoint()
	{
		if(_singleton == null) {
			return;
		}
        _singleton.StartTrackMoving(false);
	}
}
