/*
 * Repeats a charge tutorial. Each finish event that reaches this item either ends it or restarts
 * the spawner and tutorial. The item ends once enough charge-slice kills have been made since the
 * latest launch.
 */
using UnityEngine;

public class LTutorRepeater : LLogicItem
{
	public LCommandPipe finishPipe;

	public LEnemySpawner refSpawner;
	public LTutorScene refTutor;

	int startCounter;
	public int checkMin = -1;

	// Launch
	public override void Launch()
	{
		base.Launch();

		// Baseline kill count; CheckFinish counts only kills made after this point.
		startCounter = GetCheckParam();
		if ( refSpawner != null )
		{
			refSpawner.Launch();
		}
	}

	public void Relaunch()
	{
		ToState(eState.processed);

		startCounter = GetCheckParam();

		if ( refSpawner != null )
		{
			// While the tutorial repeats, touch input is limited to charge hits.
			TouchController.instance.hitFilter = TouchController.eHitFilter.onlyCharge;

			// The spawner is set back to none before Launch, so it starts again from a fresh
			// state.
			refSpawner.ToState( eState.none );
			refSpawner.Launch();
		}

		if ( refTutor != null )
		{
			refTutor.Launch();
		}
	}

	public override void ForceFinish()
	{
		FinishRepeater();
	}

	// Event
	public override void EventIn( eLogicEventType evtype, ILogicItem fromItem )
	{
		switch(evtype)
		{
		case eLogicEventType.launch:
			Launch();
			break;

		case eLogicEventType.finish:
			if ( ( curState == eState.processed )
			  || ( curState == eState.delay )
			  || ( curState == eState.prepared ) )
			{
				if ( CheckFinish() )
				{
					FinishRepeater();
				} else {
					Relaunch();
				}
			}
			break;
		}
	}

	// Internal
	int GetCheckParam()
	{
		return GameStats.instance.ChargeSliceKill;
	}

	bool CheckFinish()
	{
		int curCounter = GetCheckParam() - startCounter;
		// A checkMin of zero or less skips the count, so the first finish ends the item. With
		// checkMin 3, a baseline of 5 and a current count of 7, the difference of 2 is short and
		// the tutorial repeats.
		if ( ( checkMin > 0 ) && ( curCounter < checkMin ) )
		{
			return false;
		}

		return true;
	}

	void FinishRepeater()
	{
		if ( finishPipe != null )
		{
			finishPipe.InEvent( eLogicEventType.finish, this );
		}

		ToState(eState.end);
	}
}
