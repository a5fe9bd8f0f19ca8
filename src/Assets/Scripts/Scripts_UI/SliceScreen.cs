/*
 * Scrolls movingRoot along one axis as a drag-driven list with inertia and elastic overscroll.
 * MouseMove turns pointer motion into a speed instead of moving the root itself; Update integrates
 * that speed, damps it, and pulls the offset back into 0..maxOffset once it has gone past either
 * end. A drag that adds up to more than offsetBound makes the active screen drop its other
 * touches, so scrolling cancels clicks on the elements beneath. Start measures the frame from
 * frameCamera and derives maxOffset from the chain of ScrLayout items reached from firstLayout,
 * and InsertPrefabLayout appends to that chain.
 */
using UnityEngine;

public class SliceScreen : ScreenElement
{
	public Transform movingRoot;
	
	public Camera	frameCamera;
	public ScrLayout firstLayout;
	
	public bool		isVertical = true;

	public float	maxOffset = 1.0f;	// if < 0 then no limit

	public float	offsetBoundLimit = 100.0f;

	public float	offsetSpeed = 10.0f;
	public float	boundingSpeed = 4.0f;
	public float	maxSpeed = 100.0f;
	
	public float	offsetBound = 80.0f;	// value of ignore clicked objects if scrool more than this bound
	
	public int 		startShowIdx = 0;	// 0 - show start, 1 - show end
	
	private float	offsetValue = 0.0f;
	private Vector2	oldPos = Vector2.zero;
	
	private float	offsetSum = 0.0f;
	private float	sliceSpeed = 0.0f;
	public float	sliceDemping = 2.0f;
	
	public float Offset
	{
		get {
			return offsetValue;
		}
		set {
			offsetValue = value;
			UpdateMoveRoot();
		}
	}
	
	public override void MouseStart(Vector2 pos)
	{
		oldPos = pos;
		offsetSum = 0.0f;
		
		// Reads the root's actual position, so a root moved elsewhere is picked up; the zero speed
		// stops any running inertia under the finger.
		offsetValue = rootOffset;
		sliceSpeed = 0.0f;
		
		UpdateMoveRoot();
		
		base.MouseStart(pos);
	}
	
	public override void MouseMove(Vector2 pos)
	{
		float newOffset = offsetValue;
		
		if (isVertical) {
			newOffset += (pos.y - oldPos.y) * offsetSpeed;
		}
		else {
			newOffset += (pos.x - oldPos.x) * offsetSpeed;			
		}
		
		// Overscroll is clamped to offsetBoundLimit beyond each end; a negative maxOffset removes
		// the upper limit.
		if (newOffset < - offsetBoundLimit) {
			newOffset = - offsetBoundLimit;
		}
		else if (maxOffset >= 0 && newOffset > maxOffset + offsetBoundLimit) {
			newOffset = maxOffset + offsetBoundLimit;
		}
		
		// offsetSum tracks drag distance. With offsetBound 80, moves of 50 and 35 make it 85,
		// touches are reset once, and -10000 keeps the check off until the next MouseStart.
		if (offsetSum <= offsetBound && offsetSum >= -offsetBound) {
			offsetSum += newOffset - Offset;
			if (offsetSum > offsetBound || offsetSum < -offsetBound) {
				offsetSum = -10000;
				if (InterfaceManager.instance.curActiveScreen != null) {
					InterfaceManager.instance.curActiveScreen.ResetAllTouches(this);
				}
			}
		}
		
		if (!Mathf.Approximately(newOffset, offsetValue)) {
			float dTime = Timer.AbsoluteDelta;
			if (dTime > 0) {
				// Speed is offset change per second, clamped to plus or minus maxSpeed. oldPos
				// advances only when the offset would change.
				sliceSpeed = Mathf.Clamp( (newOffset - offsetValue) / dTime, -maxSpeed, maxSpeed);
			}
			oldPos = pos;
		}
	}
	
	void Update()
	{
		if (sliceSpeed != 0) {
			float newOffset = offsetValue + sliceSpeed * Timer.AbsoluteDelta;
			if (newOffset < - offsetBoundLimit) {
				newOffset = - offsetBoundLimit;
				sliceSpeed = 0.0f;
			}
			else if (maxOffset >= 0 && newOffset > maxOffset + offsetBoundLimit) {
				newOffset = maxOffset + offsetBoundLimit;
				sliceSpeed = 0.0f;
			}
			Offset = newOffset;
			// Damping shrinks the speed toward zero at a rate of sliceDemping per second.
			sliceSpeed = Mathf.Lerp(sliceSpeed, 0.0f, Timer.AbsoluteDelta * sliceDemping);
			
			// Past either end, the speed is replaced by a spring toward it: an offset of -20 with
			// boundingSpeed 4 gives speed 80.
			if (Offset < 0) {
				sliceSpeed = -Offset * boundingSpeed;
			}
			else if (maxOffset >= 0 && Offset > maxOffset) {
				sliceSpeed = (maxOffset - Offset) * boundingSpeed;
			}
		}
	}
	
	
	public override void MouseEnd()
	{
		base.MouseEnd();
	}
	
	protected override void DoClickReaction()
	{
	}
	
	void UpdateMoveRoot()
	{
		if (movingRoot != null) {
			Vector3 pos = movingRoot.localPosition;
			if (isVertical) {
				pos.y = offsetValue;
			}
			else {
				pos.x = offsetValue;
			}
			movingRoot.localPosition = pos;
		}
	}
	
	float rootOffset
	{
		get {
			if (movingRoot == null) {
				return offsetValue;
			}
			else {
				if (isVertical) {
					Vector3 pos = movingRoot.localPosition;
					return pos.y;
				}
				else {
					return movingRoot.localPosition.x;
				}
			}
		}
	}
	
	void Start()
	{
		clickable = true;
		
		UpdateRectangle();
	}
	
	void UpdateRectangle()
	{
		if (frameCamera != null) {
			// The rect spans the screen points of viewport corners (-1,-1) and (1,1), centred
			// between them.
			Vector2 vMin = (Vector2)frameCamera.ViewportToScreenPoint(-Vector3.one);
			Vector2 vMax = (Vector2)frameCamera.ViewportToScreenPoint(Vector3.one);
			
			rect.width = vMax.x - vMin.x;
			rect.height = vMax.y - vMin.y;
			rect.center = 0.5f * (vMin + vMax);
		}
		
		float moveRootSize = 0f;
		ScrLayout curLayout = firstLayout;
		while (curLayout != null) {
			moveRootSize += curLayout.layDown.offset;
			
			curLayout = curLayout.layDown.layout;
		}
		
		// maxOffset is the negated total of the layout offsets minus the world y of a point 0.7
		// rect heights up the screen; a negative result becomes 0, so no scrolling past the start.
		maxOffset = -moveRootSize - frameCamera.ScreenToWorldPoint(0.7f * rect.height * Vector3.up).y;
		if (maxOffset < 0) {
			maxOffset = 0;
		}
		
		if (startShowIdx == 0) {
			Offset = 0.0f;
		}
		else {
			Offset = maxOffset;
		}
	}
	
	/// <summary>
	/// Being click-transparent makes BaseScreen treat this as the top element and also touch the
	/// element under it, so both receive moves.
	/// </summary>
	public override bool IsClickTransparent()
	{
		return true;
	}
	
	public ScrLayout InsertPrefabLayout(ScrLayout prefab, BaseScreen controlScreen, Vector3 rootLayoutPos) {
		ScrLayout result = Instantiate(prefab, Vector3.zero, Quaternion.identity) as ScrLayout;
		
		result.transform.parent = movingRoot.transform;
		
		ScreenElement[] list = result.GetComponentsInChildren<ScreenElement>(true);
		foreach (ScreenElement curElement in list) {
			curElement.AddToScreen(controlScreen);
		}
		
		ScrLayout curLayout = firstLayout;
		while (curLayout != null) {
			// Walks to the last layout in the chain; the new layout's own link is cleared so the
			// chain stays terminated. An empty chain makes the new layout firstLayout, placed at
			// rootLayoutPos.
			if (curLayout.layDown.layout == null) {
				break;
			}
			curLayout = curLayout.layDown.layout;
		}
		result.layDown.layout = null;
		
		if (curLayout == null) {
			firstLayout = result;
			result.transform.position = rootLayoutPos;
		}
		else {
			curLayout.layDown.layout = result;			
		}
		
		return result;
	}
}
