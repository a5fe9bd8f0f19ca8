/*
 * Draws a screen-space trail that follows an offset point on a transform, registering it with
 * TrailManager on Start and deleting it on destroy. Each frame the point is projected to the
 * screen, and a segment is added once it has moved far enough; movement against direction marks
 * the trail finished instead.
 */
using UnityEngine;

public class TiedTrail : MonoBehaviour
{
	public Vector3 offset = Vector3.zero;
	public Transform tiedTo;
	
	public Camera refCam;
	
	public int trailTemplateIndex;
	
	public Vector2 direction = Vector2.up;
	
	/// <summary>
	/// -1 means no trail is registered, so Launch and Finish each act only once.
	/// </summary>
	private int trailId = -1;
	
	private Vector2 lastPos = Vector2.zero;
	private bool havePrevPoint;
	
	private bool makeDirectionFilter;
	
	private void OnDestroy()
	{
		Finish();
	}
	private void Start()
	{
		if (tiedTo == null)
		{
			tiedTo = transform;
		}
		
		if (refCam == null)
		{
			refCam = ExorcCamera.instance.interfaceCamera;
		}
		
		Launch();
	}
	
	public void Launch()
	{		
		if (trailId == -1)
		{
			trailId = TrailManager.instance.CreateTrail(trailTemplateIndex);
		}
		
		// A zero direction turns the filter off, so segments in any direction are added.
		makeDirectionFilter = direction.sqrMagnitude > 0.001f;
	}
	
	private void Update()
	{		
		if (trailId < 0)
		{
			return;
		}
		
		Vector2 curPos = refCam.WorldToScreenPoint(tiedTo.TransformPoint(offset));
		
		if (!havePrevPoint)
		{
			havePrevPoint = true;

			lastPos = curPos;
		}
		
		Vector2 trailDir = curPos-lastPos;
		// This is squared distance, about 8.4 pixels: a move of (6,6) gives 72 and adds a segment.
		if (trailDir.sqrMagnitude > 70.0f)
		{
			if (makeDirectionFilter && Vector2.Dot(trailDir, direction) < 0)
			{
				// Close trail
				TrailManager.MarkFinish(trailId);
			}
			else
			{
				TrailManager.AddTrail(lastPos,curPos,trailId);
			}
			lastPos = curPos;
		}
	}
	
	public void Finish()
	{
		if (trailId != -1)
		{
			TrailManager.instance.DeleteTrail(trailId);
			trailId = -1;
		}
	}
}
