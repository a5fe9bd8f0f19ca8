/*
 * Runs a second animated model, made from a prefab and attached to a named bone of the host enemy,
 * through idle, attack, pain and death states. SetState plays the clip for a new state and loads
 * timeleft. Update, called each frame, counts timeleft down with Timer.Delta and moves between
 * states. Idle waits a random delay and then attacks. Attack raises makeAttack after a set time
 * and goes back to idle when its clip ends. Death detaches the model halfway through and hides it
 * at the end.
 */
using UnityEngine;
using System;

using Object = UnityEngine.Object;

public class InsideModel
	{
#region Enum
	public enum EInsideState
		{
		inactive,
		idle,
		attack,
		death,
		pain,
		born,
		}
#endregion

	private BaseEnemy refEnemy;
	private Animation refAni;

	EInsideState curState = EInsideState.inactive;
	float timeleft = -1;

	private RangeValue attackDelay = new RangeValue(-1, -1);
	private float attackTimeout = 0;
	/// <summary>
	/// Set to true by Update when the attack timer runs out; Update never clears it.
	/// </summary>
	public bool makeAttack = false;
	private float painTimeout = 0.4f;

#region Init
	public InsideModel(BaseEnemy hostEnemy, GameObject modelPrefab, string tieBoneName)
		{
		refEnemy = hostEnemy;
		GameObject newObject = Object.Instantiate(modelPrefab) as GameObject;
		refAni = newObject.animation;
		if (refAni == null)
			Debug.LogWarning(Time.time + ": Warning! Model prefab " + modelPrefab + " have not animation.");

		Transform tieBone = GameUtils.FindBoneWithName(refEnemy.ModelAnim.transform, tieBoneName);
		if (tieBone == null)
			Debug.LogWarning(Time.time + ": Warning! Enemy " + hostEnemy + " have not bone with name " + tieBoneName);

		// Parents the model to the bone with zero local offset and rotation, so it follows that
		// bone.
		refAni.transform.parent = tieBone;
		refAni.transform.localRotation = Quaternion.identity;
		refAni.transform.localPosition = Vector3.zero;

		// Keeps the model animating and its bounds updating even while it is off screen.
		SkinnedMeshRenderer meshRender = refAni.GetComponentInChildren<SkinnedMeshRenderer>();
		if ( meshRender != null )
			meshRender.updateWhenOffscreen = true;

		refAni.cullingType = AnimationCullingType.AlwaysAnimate;
		refAni.enabled = false; refAni.enabled = true;
		makeAttack = false;

		// Nothing plays until SetState is first called.
		curState = EInsideState.inactive;
		}
#endregion

	//-------------------------------------------------------
	public EInsideState State
		{
		get { return curState; }
		}
	//-------------------------------------------------------
	public Animation Ani
		{
		get { return refAni; }
		}
	//-------------------------------------------------------
	public void SetAttackDelay( RangeValue delay, float makeAttackTimeout	 )
		{
		attackDelay = delay;
		attackTimeout = makeAttackTimeout;
		}
	//-------------------------------------------------------
	public void SetPainTimeout(float fTimeout)
		{
		painTimeout = fTimeout;
		}
	//-------------------------------------------------------
	public void SetState( EInsideState newState )
		{
		// A request for the current state is ignored, except for pain once its timer has run out.
		// Pain is then dropped to inactive, stopped and entered again, which restarts the clip.
		// With painTimeout 0.4, a repeat pain request within 0.4 s does nothing.
		if ( curState != newState )
			{
			switch (newState)
				{
				// inactive and born play no clip; only the state value changes.
				case EInsideState.idle:
					refAni.Play("idle");
					timeleft = attackDelay.GetRandom();
					break;
				case EInsideState.attack:
					refAni.Play("attack");
					timeleft = attackTimeout;
					break;
				case EInsideState.death:
					refAni.Play("death");
					// Half the death clip's length is the time until the model is detached.
					timeleft = refAni["death"].length * 0.5f;
					break;
				case EInsideState.pain:
					refAni.Play("pain");
					timeleft = painTimeout;
					break;
				}

			curState = newState;
			}
		else if (curState == EInsideState.pain && timeleft <= 0)
			{
			curState = EInsideState.inactive;
			refAni.Stop();
			SetState(newState);
            }
		}

	//---------------------------------------------------
	public void Update()
		{
		switch (curState)
			{
			case EInsideState.idle:
				// A negative timeleft turns the countdown off.
				if (timeleft >= 0)
					{
					timeleft -= Timer.Delta;
					if (timeleft <= 0)
						{
						timeleft = -1;
						SetState(EInsideState.attack);
						}
					}
				break;
			case EInsideState.attack:
				if ( timeleft >= 0)
					{
					timeleft -= Timer.Delta;
					if (timeleft <= 0)
						{
						timeleft = -1;
						makeAttack = true;
						}
					}

				if ( refAni.isPlaying == false )
					SetState(EInsideState.idle);
				break;
			case EInsideState.death:
				if ( refAni.isPlaying == false )
					{
					SetState(EInsideState.inactive);
					HideModel(true);
					}
				else if ( timeleft >= 0 )
					{
					timeleft -= Timer.Delta;
					if ( timeleft <= 0 )
						{
						timeleft = -1;
						// Unparents the model so the rest of the death plays in place instead of
						// following the bone.
						refAni.transform.parent = null;
						}
					}
				break;
			case EInsideState.pain:
				// Here the timer only controls re-entry in SetState; the state leaves pain when
				// its clip ends.
				if (timeleft >= 0)
					timeleft -= Timer.Delta;

				if (refAni.isPlaying == false)
					SetState(EInsideState.idle);
				break;
			}
		}

	//---------------------------------------------------
	public void HideModel( bool isHide )
		{
		refAni.gameObject.SetActiveRecursively(!isHide);
		}
	//---------------------------------------------------
	public void ReleaseAll()
		{
		if ( refAni != null )
			{
			// Destroys the instance and clears the reference, so later calls do nothing.
			GameObject.Destroy(refAni.gameObject);
			refAni = null;
			}
		}
	//---------------------------------------------------
	}
