/*
 * Drives a model through hidden, coming, standing, leaving and finished. Launch activates it,
 * turns it toward modelToDir and moves it from modelPos + comeOffset to modelPos; BackReturn moves
 * it back out and deactivates it on arrival. StartMove and Update share fromPos, toPos and
 * moveTimeleft, where -1 means no move is running. EndMove picks the next state from the state the
 * move began in. With realtimeAni set, moves use unscaled time and the current clip is pushed
 * forward to real speed.
 */
using UnityEngine;

// model of a dialog scene: comes to its place, plays its animations, goes back
public class AnimModelController : MonoBehaviour
{
	private enum eState
	{
		hidden,
		coming,
		standing,
		leaving,
		finished
	}

	public Vector3		modelPos = Vector3.zero;
	public Vector3		modelToDir = Vector3.zero;		// the point the model faces
	public Vector3		comeOffset = Vector3.zero;		// where it comes from and goes back to, from modelPos
	public float		moveTime = 1.0f;
	public string		moveAni;
	public string		standAni = "idle";

	private bool		realtimeAni = false;
	public bool IsRealtimeAni
	{
		get { return realtimeAni; }
		set { realtimeAni = value; }
	}

	private eState		state = eState.hidden;
	public bool IsStanding { get { return state == eState.standing; } }
	public bool IsFinished { get { return state == eState.finished; } }

	private Animation	refAni;
	private string		curAniName;

	private Vector3		fromPos;
	private Vector3		toPos;
	private float		moveTimeleft = -1.0f;

	void Awake()
	{
		refAni = GetComponentInChildren<Animation>();
		// The model starts hidden, so its object stays switched off until Launch turns it on.
		if (state == eState.hidden)
		{
			gameObject.SetActiveRecursively(false);
		}
	}

	void Update()
	{
		float delta = realtimeAni ? Timer.RealDelta : Timer.Delta;

		if (realtimeAni && refAni != null && !string.IsNullOrEmpty(curAniName))
		{
			// the animation runs on real time, whatever the game time scale is
			AnimationState aniState = refAni[curAniName];
			if (aniState != null)
			{
				// The clip has already advanced by the scaled Time.deltaTime; adding the
				// difference makes its total advance equal real time. For example, at timeScale
				// 0.5 with a real delta of 0.02, it advanced 0.01 and gets another 0.01 times
				// speed.
				aniState.time += (Timer.RealDelta - Time.deltaTime) * aniState.speed;
			}
		}

		if (moveTimeleft >= 0.0f)
		{
			moveTimeleft -= delta;
			if (moveTimeleft <= 0.0f)
			{
				moveTimeleft = -1.0f;
				transform.position = toPos;
				EndMove();
			}
			else
			{
				// moveTimeleft / moveTime falls from 1 to 0, so the lerp runs from fromPos to
				// toPos. For example, moveTime 1 with 0.25 left puts the model three quarters of
				// the way.
				transform.position = Vector3.Lerp(toPos, fromPos, moveTimeleft / moveTime);
			}
		}
	}

	public void Launch()
	{
		state = eState.coming;
		gameObject.SetActiveRecursively(true);

		Vector3 fwd = modelToDir - modelPos;
		fwd.y = 0.0f;
		// A target straight above or at modelPos gives no horizontal direction, so the rotation is
		// left as it was.
		if (fwd.sqrMagnitude > 0.001f)
		{
			transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
		}

		StartMove(modelPos + comeOffset, modelPos);
	}

	public void BackReturn()
	{
		// Never launched or already done: there is nothing to walk back, so it is only marked
		// finished.
		if (state == eState.hidden || state == eState.finished)
		{
			state = eState.finished;
			return;
		}
		state = eState.leaving;
		// It leaves from where it stands now, so a return during the approach starts part-way.
		StartMove(transform.position, modelPos + comeOffset);
	}

	public void Finish()
	{
		state = eState.finished;
		moveTimeleft = -1.0f;
		if (refAni != null)
		{
			refAni.Stop();
		}
	}

	public void PlayAnimation(string name)
	{
		curAniName = name;
		if (refAni != null)
		{
			refAni.Play(name);
		}
	}

	public bool IsPlaying(string name)
	{
		return refAni != null && refAni.IsPlaying(name);
	}

	void StartMove(Vector3 from, Vector3 to)
	{
		fromPos = from;
		toPos = to;
		transform.position = fromPos;
		// A zero or negative moveTime places the model at once and ends the move within this call.
		if (moveTime > 0.0f)
		{
			moveTimeleft = moveTime;
			if (!string.IsNullOrEmpty(moveAni))
			{
				PlayAnimation(moveAni);
			}
		}
		else
		{
			moveTimeleft = -1.0f;
			transform.position = toPos;
			EndMove();
		}
	}

	void EndMove()
	{
		if (state == eState.coming)
		{
			state = eState.standing;
			if (!string.IsNullOrEmpty(standAni))
			{
				PlayAnimation(standAni);
			}
		}
		else if (state == eState.leaving)
		{
			state = eState.finished;
			gameObject.SetActiveRecursively(false);
		}
	}
}
