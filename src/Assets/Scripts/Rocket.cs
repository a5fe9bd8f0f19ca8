/*
 * Drives one projectile through attach, flight and explosion phases. CreateInstance clones a
 * prefab and adds this component to it. Callers then supply the attach point, target and path
 * through SetTie, SetTarget and SetTrack before changing phase with SetState. Update moves a
 * flying rocket toward the target over targetTimeout seconds and switches to explode when time
 * runs out. It destroys the object once the explosion animation has stopped, and exploding at a
 * player target calls PlayerController.instance.ReduceHealth.
 */
using UnityEngine;

public class Rocket : MonoBehaviour {
	public enum EState {
		inactive,
		tied,
		fly,
		explode,
	}
	public enum ETarget {
		player,
		enemy,
	}

	private Transform tieTransform = null;
	private Vector3   tieOffset = Vector3.zero;
	private Transform targTransform = null;
	private Vector3   targOffset = Vector3.zero;
	private ETarget   targType;
	private AnimationCurve trackCurve = null;
	private float targetTimeout = 1.0f;
	/// <summary>
	/// Stays negative until SetState(fly) loads it, so Update does not move the rocket before
	/// launch.
	/// </summary>
	private float targetTimeleft = -1.0f;
	private Vector3 startPos = Vector3.zero;
	private bool isTiedWhileFly;

	private EState curState = EState.inactive;

	private Transform  refTransform = null;
	private Animation  refAni = null;
	
	public static Rocket CreateInstance(GameObject prefabRocket) {
		if( prefabRocket == null )
			return null;
		
		GameObject goRocket = Instantiate(prefabRocket) as GameObject;
		if( goRocket == null )
			return null;
		
		Rocket _rocket = goRocket.AddComponent<Rocket>();
		if( _rocket != null ) {
			// Инициализация
			_rocket.curState = EState.inactive;
			_rocket.refTransform = goRocket.transform;
			_rocket.refAni = goRocket.animation;
			_rocket.trackCurve = null;
			_rocket.targetTimeout = 1.0f;
		}
		return _rocket;
	}

	public void SetTie(Transform transformTie, Vector3 offsetTie) {
		tieTransform = transformTie;
		tieOffset    = offsetTie;
	}
	public void SetTarget(Transform transformTarg, Vector3 offsetTarg, ETarget tgType) {
		targTransform = transformTarg;
		targOffset    = offsetTarg;
		targType  = tgType;
	}
	public void SetTrack(AnimationCurve curveTrack, float targTimeout, bool tiedWhileFly) {
		trackCurve = curveTrack;
		targetTimeout = targTimeout;
		isTiedWhileFly = tiedWhileFly;
	}
	private void MakeDamage() {
		switch( targType ) {
		case ETarget.player:
			PlayerController.instance.ReduceHealth(false);
			break;
		case ETarget.enemy:
			break;
		}
	}

	/// <summary>
	/// Asking for the current state again does nothing, so reparenting, animation, timer reset and
	/// damage run once per transition; switching to inactive only records the state.
	/// </summary>
	public void SetState(EState st) {
		if( curState == st )
			return;
		switch( st ) {
		case EState.tied:
			refTransform.parent = tieTransform;
			refTransform.localRotation = Quaternion.identity;
			refTransform.localPosition = tieOffset;
			if( refAni != null && refAni["idle"] != null ) {
				refAni.Play("idle");
			}
			break;
		case EState.explode:
			refTransform.parent = null;
			if( refAni != null && refAni["explode"] != null ) {
				refAni.Play("explode");
			}
			else if( refAni != null ) {
				refAni.Stop();
			}
			MakeDamage();
			break;
		case EState.fly:
			refTransform.parent = null;
			targetTimeleft = targetTimeout;
			if( refAni != null && refAni["fly"] != null ) {
				refAni.Play("fly");
			}
			startPos = refTransform.position;
			break;
		}
		curState = st;
	}

	// ******** Monobehaviour handlers

	void Update() {
		switch( curState ) {
		case EState.explode:
			// With no explode clip the animation was stopped on entry, so the object is destroyed
			// on the next frame.
			if( refAni == null || refAni.isPlaying == false ) {
				SetState(EState.inactive);
				Destroy(this.gameObject);
			}
			break;
		case EState.fly:
			if( targetTimeleft >= 0.0f ) {
				targetTimeleft -= Timer.Delta;
				if( targetTimeleft <= 0.0f ) {
					targetTimeleft = 0.0f;
					// The position below is still computed this frame with t at 0, so the rocket
					// lands on the target as it explodes.
					SetState(EState.explode);
				}
				Vector3 srcPos = startPos;
				// A tied source follows the attach point but keeps the launch height.
				if( isTiedWhileFly ) {
					srcPos = tieTransform.TransformPoint(tieOffset);
					srcPos.y = startPos.y;
				}
				Vector3 destPos = targTransform.TransformPoint(targOffset);
				// t runs from 1 at launch to 0 at impact, and the Lerp runs from destPos to
				// srcPos. With targetTimeout 2 and 0.5 s left, t is 0.25 and the rocket is 75% of
				// the way to the target.
				float t = Mathf.Clamp01( targetTimeleft / targetTimeout );
				Vector3 lerpPos = Vector3.Lerp(destPos, srcPos, t);
				if( trackCurve != null ) {
					float angl = trackCurve.Evaluate(t);
					Quaternion qRotate = Quaternion.AngleAxis(angl, Vector3.up);
					// The curve angle turns the remaining offset around the vertical axis through
					// the target, bending the path into an arc that still ends on the target
					// because the offset shrinks to zero.
					lerpPos = destPos + qRotate * (lerpPos - destPos);
				}
				refTransform.position = lerpPos;
			}
			break;
		}
	}
}
