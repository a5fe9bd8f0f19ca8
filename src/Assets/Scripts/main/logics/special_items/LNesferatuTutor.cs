/*
 * Runs a scripted tutorial against the nesferatu enemy, one condition at a time. While the item is
 * processed, Update first waits until the enemy can be found. It then hands the enemy the current
 * condition's attack point and watches the enemy's state, showing the matching attack or parry
 * hint prefab. Each step advances when the attack or parry is over. Running past the last
 * condition finishes the item and signals finishPipe, and at most one hint scene exists at a time.
 */
using UnityEngine;
using System;

public class LNesferatuTutor : LLogicItem
{
    [Serializable]
	public class Condition
	{
		public GameObject attackTutor;
		public GameObject parryTutor;
		/// <summary>
		/// attackPoint and attackDir are joined as "point,dir" (2 and 1 give "2,1") and sent to the
		/// enemy when the step starts.
		/// </summary>
		public int attackPoint = -1;
		public int attackDir = -1;
	}

	public LCommandPipe finishPipe;
	public Condition[] conditions;

	enum eConditionState
	{
		none,
		enemySetup,
		prepare,
		wait,
		attack,
		parry,
	};
	eConditionState condState;

	BaseEnemy refEnemy;

	TutorScene curTutor;
	/// <summary>
	/// Index of the active condition; -1 means none, and ConditionProcess then does nothing.
	/// </summary>
	int condIdx = -1;
	
	// Init
	public override void Launch()
    {
        base.Launch();

		ReleaseTutorScene();

        refEnemy = null;
        condIdx = -1;
		// enemySetup makes Update search for the enemy before the first step starts.
		condState = eConditionState.enemySetup;
    }

    public override void ForceFinish()
	{
		Finish();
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
				Finish();
			}
			break;
		}
	}

	void ToCondition( int condIndex )
	{
		ReleaseTutorScene();

		condIdx = condIndex;
		// A missing array or an index past the last entry ends the whole item through ForceFinish.
		if ( (conditions == null) || (condIdx >= conditions.Length) )
		{
			condIdx = -1;
		}

		if ( condIdx < 0 )
		{
			ForceFinish();
			return;
		}

		refEnemy.SetSpecialParam(BaseEnemy.ESpecParamId.attackPoint, conditions[condIdx].attackPoint + "," + conditions[condIdx].attackDir);

		condState = eConditionState.wait;
	}

	void Update ()
	{
        switch ( curState )
        {
        case eState.processed:
			if ( condState == eConditionState.enemySetup )
			{
				if ( refEnemy == null )
				{
					// The search repeats every frame until the enemy exists.
					refEnemy = EnemesManager.instance.FindEnemyById(BaseEnemy.eEnemyID.nesferatu, null);
				}

				if ( refEnemy != null )
				{
					ToCondition( 0 );
				}
			} else {
				ConditionProcess();
			}
            break;
		}
	}

	void ConditionProcess()
	{
		if ( condIdx < 0 )
		{
			return;
		}

		// While the enemy is dead the hint is removed, but the step and its state are kept.
		if ( !refEnemy.IsAlive() )
		{
			ReleaseTutorScene();
			return;
		}

		switch( condState )
		{
		case eConditionState.wait:
			if ( refEnemy.State == BaseEnemy.EnemyState.attack )
			{
				condState = eConditionState.attack;
				StartTutorScene(conditions[condIdx].attackTutor);
			} else if ( refEnemy.State == BaseEnemy.EnemyState.parry ) {
				condState = eConditionState.parry;
				StartTutorScene(conditions[condIdx].parryTutor);
			}
			break;
		case eConditionState.attack:
			if ( refEnemy.State == BaseEnemy.EnemyState.parry )
			{
				condState = eConditionState.parry;
				StartTutorScene(conditions[condIdx].parryTutor);
			}else if ( 
				(refEnemy.State == BaseEnemy.EnemyState.hide)
				|| (refEnemy.State == BaseEnemy.EnemyState.ambush) ) {
				// Once the enemy hides or ambushes after attacking, the step counts as done and
				// the next one starts.
				ReleaseTutorScene();
				ToCondition( condIdx + 1 );
			}
			break;
		case eConditionState.parry:
			if ( refEnemy.State != BaseEnemy.EnemyState.parry )
			{
				ReleaseTutorScene();
				ToCondition( condIdx + 1 );
			} else if ( (curTutor != null) && (refEnemy.ani.IsBlended) ) {
				ReleaseTutorScene();
			}
			break;
		}
	}

	void ReleaseTutorScene()
	{
		if ( curTutor != null )
		{
			curTutor.StopTutorial();
			UnityEngine.Object.Destroy(curTutor.gameObject);
			curTutor = null;
		}
	}

	void StartTutorScene(GameObject scenePrefab)
	{
		ReleaseTutorScene();

		curTutor = TutorScene.CreateFromPrefab(scenePrefab);
	}

	// Events
	void Finish()
	{
		ToState(eState.end);

		ReleaseTutorScene();

		if ( finishPipe != null )
		{
			finishPipe.InEvent( eLogicEventType.finish, this );
		}
	}
}
