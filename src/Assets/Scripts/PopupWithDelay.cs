using UnityEngine;

[System.Serializable]
public class PopupWithDelay
{
	public float		delay;
	public PopupPanel	panel = new PopupPanel();

	private float		timeout = -1.0f;
	private bool		toShow = true;

	/// <summary>
	/// Done when no change is pending and the panel has stopped.
	/// </summary>
	public bool IsEndMoving { get { return (timeout < 0.0f) && !panel.IsMoving; } }

	// hides the panel before its screen launches
	public void Prestart()
	{
		timeout = -1.0f;
		panel.ForceHide();
	}

	public void Start()
	{
		panel.ForceHide();
		ChangeShow(delay, true);
	}

	public void ChangeShow(float showDelay, bool show)
	{
		toShow = show;
		// A delay of zero or less applies the change at once.
		if (showDelay > 0.0f)
		{
			timeout = showDelay;
		}
		else
		{
			timeout = -1.0f;
			panel.Show(toShow);
		}
	}

	public void Update()
	{
		if (timeout >= 0.0f)
		{
			timeout -= Timer.AbsoluteDelta;
			if (timeout <= 0.0f)
			{
				timeout = -1.0f;
				panel.Show(toShow);
			}
		}
		// The panel is updated every frame, even while a change is waiting.
		panel.Update();
	}
}
