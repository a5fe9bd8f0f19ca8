/*
 * Shows one task message in a popup panel for viewTime seconds. The first instance to run Setup
 * becomes the singleton and hides its object; ShowMessage activates it and opens the panel, and
 * Update closes the panel when the countdown ends.
 */
using UnityEngine;

public class TaskMessager : MonoBehaviour {
	private static TaskMessager _singleton;
	public TextMesh textName;
	private float time;
	public float viewTime = 0.2f;
	public PopupPanel panel = new PopupPanel();

	public static TaskMessager instance {
		get {
			return _singleton;
		}
	}

	public bool IsBuzy {
		get {
			return gameObject.active;
		}
	}

	void Awake() {
		Setup();
	}

	void Update() {
		panel.Update();
		if (!panel.IsMoving) {
			// The countdown runs only while the panel is not moving.
			time -= Timer.AbsoluteDelta;
			if (time <= 0.0f) {
				panel.Show(false);
			}
		}
	}
	
	public void Setup() {
		if (_singleton != null) {
			return;
		}

		_singleton = this;
		gameObject.SetActiveRecursively(false);
	}

	public bool ShowMessage(string taskDescr) {
		// A new message is refused with false while the object is still active.
		if (gameObject.active) {
			return false;
		}
		gameObject.active = true;
		SetText(taskDescr);
		time = viewTime;
		panel.Show(true);

		return true;
	}
	
	private void SetText(string msgText) {
		if (textName != null) {
			textName.text = msgText;
		}
	}
} // TaskMessager
