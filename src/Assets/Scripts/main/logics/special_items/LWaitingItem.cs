/*
 * Waits until every configured condition holds, then signals finishPipe and ends. Update checks
 * the conditions each frame while the item is processed. Each condition latches success once it is
 * met, so later frames skip it. A condition can wait for a timeout in real time, or for the
 * spawner's first enemy to enter or leave checkState or a blended animation.
 */
using UnityEngine;

public class LWaitingItem : LLogicItem
{
	public enum eWaitingType
	{
		none,
		timeout,
		enemyStateIn,
		enemyStateOut,
		enemyBlendAniIn,
		enemyBlendAniOut,
	};
	
	[System.Serializable]
	public class WaitingCondition
	{
		public eWaitingType wait;

		/// <summary>
		/// The latched result is cleared by Launch each time the item starts.
		/// </summary>
		bool isSuccess;
		public bool IsSuccess
		{
			get
			{
				return isSuccess;
			}
			set
			{
				isSuccess = value;
			}
		}

		public void Launch()
		{
			isSuccess = false;
		}
	};

	public LCommandPipe finishPipe;
	public WaitingCondition[] conditions;

	public LEnemySpawner refSpawner;
	public BaseEnemy.EnemyState checkState;
	BaseEnemy refEnemy;

	/// <summary>
	/// A negative timeout makes the timeout condition succeed on its first check.
	/// </summary>
	public float timeout = -1f;
	float timeleft = -1f;

	// Init
	public override void Launch()
	{
		base.Launch();

		foreach( WaitingCondition condition in conditions )
		{
			condition.Launch();
		}

		timeleft = timeout;
	}

	public override void ForceFinish()
	{
		FinishWaiting();
	}
	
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
				FinishWaiting();
			}
			break;
		}
	}

	void Update ()
	{
        switch ( curState )
        {
        case eState.processed:
			if ( CheckAllSuccess() )
			{
				FinishWaiting();
			}
            break;
		}
	}

	bool CheckAllSuccess()
	{
		if ( conditions == null )
		{
			return true;
		}

		foreach( WaitingCondition condition in conditions )
		{
			if ( !CheckSuccess( condition ) )
			{
				return false;
			}
		}

		return true;
	}

	bool CheckSuccess( WaitingCondition condition )
	{
		if ( condition.IsSuccess )
		{
			return true;
		}

		switch( condition.wait )
		{
		case eWaitingType.timeout:
			if ( timeleft >= 0f )
			{
				// Counts down by real-time delta. A timeout of 1.0 with a 0.4 delta goes 0.6, 0.2,
				// then below zero, so it succeeds on the third frame.
				timeleft -= Timer.RealDelta;

				if ( timeleft <= 0f )
				{
					timeleft = -1f;
				}
			}

			if ( timeleft <= 0f )
			{
				condition.IsSuccess = true;
			}
			break;
		case eWaitingType.enemyStateIn:
			// If the spawner is missing or has ended, no enemy can be found and the wait counts as
			// met.
			if ( (refEnemy == null) && !FindEnemy() )
			{
				condition.IsSuccess = true;
			}
			if ( (refEnemy != null) && (refEnemy.State == checkState) )
			{
				condition.IsSuccess = true;
			}
			break;
		case eWaitingType.enemyStateOut:
			if ( (refEnemy == null) && !FindEnemy() )
			{
				condition.IsSuccess = true;
			}
			if ( (refEnemy != null) && (refEnemy.State != checkState) )
			{
				condition.IsSuccess = true;
			}
			break;
		case eWaitingType.enemyBlendAniIn:
			if ( (refEnemy == null) && !FindEnemy() )
			{
				condition.IsSuccess = true;
			}
			if ( (refEnemy != null) && (refEnemy.ani.IsBlended) )
			{
				condition.IsSuccess = true;
			}
			break;
		case eWaitingType.enemyBlendAniOut:
			if ( (refEnemy == null) && !FindEnemy() )
			{
				condition.IsSuccess = true;
			}
			if ( (refEnemy != null) && (!refEnemy.ani.IsBlended) )
			{
				condition.IsSuccess = true;
			}
			break;
		// none and any unhandled type succeed at once.
		default:
			condition.IsSuccess = true;
			break;
		}
		
		return condition.IsSuccess;
	}

	bool FindEnemy()
	{
		if ( refSpawner == null )
		{
			return false;
		}

		if ( refSpawner.curState == eState.none )
		{
			// A spawner that has not launched yet returns true without an enemy, so the condition
			// stays pending and is retried next frame.
			return true;
		}

		if ( refSpawner.curState == eState.end )
		{
			return false;
		}

		// The spawner's first enemy is stored and reused by later checks.
		refEnemy = refSpawner.GetEnemy(0);
		return true;
	}
	
	// Event
	void FinishWaiting()
	{
		if ( finishPipe != null )
		{
			finishPipe.InEvent( eLogicEventType.finish, this );
		}

		ToState(eState.end);
	}
}
