/*
 * Shows the pain overlay when OnPain is called, then hides the whole object once showTimeout runs
 * out. A negative timer means it is idle.
 */
using UnityEngine;

public class PainScreenFx : MonoBehaviour
{
	public LayoutTransform[] layouts;
	public float showTimeout = 0.3f;
	
	private float showTimeleft = -1;
	
	void Start()
	{
		SetupLayouts();
	}
	
	private void SetupLayouts()
	{
		LayoutTransform.ApplyArray(layouts, null);
	}
	
	void Update()
	{
		if (showTimeleft < 0) return;
		showTimeleft -= Timer.AbsoluteDelta;
		if (showTimeleft <= 0)
		{
			showTimeleft = -1;
			gameObject.SetActiveRecursively(false);
		}
	}
	
	public void OnPain()
	{
		gameObject.SetActiveRecursively(true);
		// A repeated call restarts the countdown, and Max turns a negative timeout into 0 so the
		// overlay hides on the next frame.
		showTimeleft = Mathf.Max(0, showTimeout);
	}
}
