/*
 * Attaches a TiedTrail to tieToObject on launch, configured with the interface camera, template
 * index and slice direction. Finishing notifies finishPipe, moves the item to its end state and
 * stops the trail.
 */
using UnityEngine;

public class LTiedTrail : LLogicItem
{
	public LCommandPipe finishPipe;
	public int trailTemplateIndex;

	public GameObject tieToObject;
	public Vector3 tieOffset = Vector3.zero;
	public Vector2 sliceDirection = Vector3.up;

	// Launch
	public override void ForceFinish()
	{
		// Unlike the finish event, this runs in any state.
		FinishTrail();
	}

	public override void Launch()
	{
		base.Launch();

		// An existing component is finished and reconfigured, so the object keeps a single
		// TiedTrail.
		TiedTrail tiedTrail = tieToObject.GetComponent<TiedTrail>();
		if ( tiedTrail == null )
		{
			tiedTrail = tieToObject.AddComponent<TiedTrail>();
		} else {
			tiedTrail.Finish();
		}

		tiedTrail.tiedTo = tieToObject.transform;
		tiedTrail.offset = tieOffset;
		tiedTrail.refCam = ExorcCamera.instance.interfaceCamera;

		tiedTrail.trailTemplateIndex = trailTemplateIndex;
		tiedTrail.direction = sliceDirection;

		tiedTrail.Launch();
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
			// Finish events in other states, such as none or end, are ignored, so the pipe is not
			// notified twice.
			if ( ( curState == eState.processed )
			  || ( curState == eState.delay )
			  || ( curState == eState.prepared ) )
			{
				FinishTrail();
			}
			break;
		}
	}

	void FinishTrail()
	{
		if ( finishPipe != null )
		{
			finishPipe.InEvent( eLogicEventType.finish, this );
		}

		ToState(eState.end);

		TiedTrail tiedTrail = tieToObject.GetComponent<TiedTrail>();
		if ( tiedTrail != null )
		{
			tiedTrail.Finish();
		}
	}
}
