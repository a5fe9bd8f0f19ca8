/*
 * Slides a root transform between a shown local position and that position plus hideOffset.
 * showRate runs from 0 to 1, and moveDir gives the direction of travel. The shown position is
 * captured once, at the first SetupPos, Show or ForceHide, from where root stands then. Show
 * activates the root and animates it in, Show(false) animates it out, and Update deactivates the
 * root when the hide ends.
 */
using UnityEngine;

// panel that slides between its shown position and a hidden one
[System.Serializable]
public class PopupPanel
{
	public Transform	root;
	public Vector3		hideOffset = Vector3.zero;	// hidden position relative to the shown one (local)
	public float		moveTime = 300.0f / 1000.0f;

	private bool		havePos = false;
	private Vector3		shownPos;

	private float		showRate = 0.0f;		// 0 - hidden, 1 - shown
	private float		moveDir = 0.0f;		// 1 - showing, -1 - hiding

	private bool		enable = false;
	public bool IsEnable { get { return enable; } }
	public bool IsMoving { get { return moveDir != 0.0f; } }

	// root stands at its shown (or hidden) place now: keep it there
	public void SetupPos(bool shown)
	{
		if (!havePos)
		{
			shownPos = shown ? root.localPosition : root.localPosition - hideOffset;
			havePos = true;
		}
		moveDir = 0.0f;
		showRate = shown ? 1.0f : 0.0f;
		PlaceRoot();
	}

	public void Show(bool show)
	{
		if (!havePos)
		{
			SetupPos(true);
		}
		if (show)
		{
			if (!enable)
			{
				enable = true;
				// A fresh show always starts from fully hidden.
				showRate = 0.0f;
				PlaceRoot();
				root.gameObject.SetActiveRecursively(true);
			}
			// If the panel is already fully shown, there is no movement.
			moveDir = (showRate < 1.0f) ? 1.0f : 0.0f;
		}
		else
		{
			if (!enable)
			{
				return;
			}
			moveDir = -1.0f;
		}
	}

	public void ForceHide()
	{
		if (!havePos)
		{
			SetupPos(true);
		}
		enable = false;
		moveDir = 0.0f;
		showRate = 0.0f;
		PlaceRoot();
		root.gameObject.SetActiveRecursively(false);
	}

	public void Update()
	{
		if (moveDir == 0.0f)
		{
			return;
		}
		if (moveTime > 0.0f)
		{
			// Uses AbsoluteDelta, so the panel moves even while game time is paused or scaled. For
			// example, moveTime 0.3 at a delta of 0.03 adds 0.1 per frame.
			showRate += moveDir * Timer.AbsoluteDelta / moveTime;
		}
		else
		{
			showRate = moveDir;
		}

		if (moveDir > 0.0f && showRate >= 1.0f)
		{
			showRate = 1.0f;
			moveDir = 0.0f;
		}
		else if (moveDir < 0.0f && showRate <= 0.0f)
		{
			showRate = 0.0f;
			moveDir = 0.0f;
			PlaceRoot();
			enable = false;
			root.gameObject.SetActiveRecursively(false);
			return;
		}
		PlaceRoot();
	}

	void PlaceRoot()
	{
		root.localPosition = Vector3.Lerp(shownPos + hideOffset, shownPos, showRate);
	}
}
