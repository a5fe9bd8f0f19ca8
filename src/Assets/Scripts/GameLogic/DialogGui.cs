using UnityEngine;

// dialog box of the dialog scenes: shows the given text, a tap while it shows moves the dialog on
public class DialogGui : MonoBehaviour
{
	public enum EState
	{
		inactive,
		launch,
		show,
		changeText,
		skip,
		hide
	}

	private static DialogGui _singleton;
	public static DialogGui instance { get { return _singleton; } }

	public PopupPanel	panel = new PopupPanel();
	public TextMesh		textRef;

	private EState		state = EState.inactive;
	private string		dialogText = string.Empty;

	public string DialogText
	{
		get { return dialogText; }
		set { dialogText = value; }
	}

	public EState State
	{
		get { return state; }
		set
		{
			state = value;
			switch (state)
			{
				case EState.inactive:
					panel.ForceHide();
					break;
				case EState.launch:
					dialogText = string.Empty;
					textRef.text = string.Empty;
					break;
				case EState.changeText:
					textRef.text = string.IsNullOrEmpty(dialogText) ? string.Empty : LocService.GetLocString(dialogText);
					break;
				case EState.show:
					panel.Show(true);
					break;
				case EState.hide:
					panel.Show(false);
					break;
			}
		}
	}

	void Awake()
	{
		_singleton = this;
		State = EState.inactive;
	}

	void Update()
	{
		panel.Update();
		if (state == EState.show && !panel.IsMoving && TouchController.instance.IsTouchBeg)
		{
			// text is read: keep it until the next one or the hide
			state = EState.changeText;
		}
	}
}
