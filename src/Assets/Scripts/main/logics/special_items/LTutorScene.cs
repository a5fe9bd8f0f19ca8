/*
 * Shows one tutorial scene built from a prefab. Launch creates the scene and signals the start
 * pipe. The item ends when the scene reports finished, the scene is gone, or a finish event
 * arrives; the finish pipe is then signalled.
 */
using UnityEngine;

public class LTutorScene : LLogicItem
{
	[System.Serializable]
	public class DescrCommandPipes
	{
		public LCommandPipe finish;
		public LCommandPipe start;
	}

	public DescrCommandPipes pipes;

	public GameObject tutorialPrefab;

	TutorScene curTutor;

	// Launch
	public override void Launch()
	{
		ToState(eState.processed);

		curTutor = TutorScene.CreateFromPrefab(tutorialPrefab);

		if ( pipes.start != null )
		{
			// The start pipe receives a none event, not launch.
			pipes.start.InEvent( eLogicEventType.none, this );
		}
	}

	public override void ForceFinish()
	{
		FinishTutor();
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
				FinishTutor();
			}
			break;
		}
	}

	void Update()
	{
		switch( curState )
		{
		case eState.processed:
			if ( ( curTutor == null ) || ( curTutor.IsFinished ) )
			{
				FinishTutor();
			}
			break;
		// A finishing state that was set elsewhere becomes end on the next frame.
		case eState.finishing:
			ToState(eState.end);
			break;
		}
	}

	/// <summary>
	/// The scene is destroyed before the finish pipe is told. A second call finds curTutor null and
	/// only sends the finish event again.
	/// </summary>
	void FinishTutor()
	{
		if ( curTutor != null )
		{
			curTutor.StopTutorial();
			UnityEngine.Object.Destroy(curTutor.gameObject);
			curTutor = null;
		}

		if ( pipes.finish != null )
		{
			pipes.finish.InEvent( eLogicEventType.finish, this );
		}

		ToState(eState.end);
	}
}
