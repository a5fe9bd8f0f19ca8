/*
 * Runs the task panel GUI as a state machine inside Update. A pending enable or disable request is
 * applied first, then both PopupPanels are advanced, and each popup or hide state moves on once
 * its panel stops moving. UpdateGuiData fills the visible content from TaskManager, profile data
 * and the player rank. It runs when the GUI leaves the disabled state, while tasks arrive late,
 * and when called from outside. Skipping a task takes two steps: the chosen index is stored and a
 * purchase screen is opened, and the task is completed only when Execute later receives the OK
 * prompt result.
 */
using UnityEngine;

// gui for task system
public class TaskGui : BaseEvent {
	#region members
	/// <summary>
	/// The normal cycle is disable, commonPopup, commonView, optionally taskPopup, taskView and
	/// taskHide back to commonView, and finally commonHide to disable. The popup and hide states
	/// last only while the matching panel is moving. none is only the value before Awake's first
	/// SetState.
	/// </summary>
	public enum eState {
		none,
		disable,
		commonPopup,
		commonView,
		commonHide,
		taskPopup,
		taskView,
		taskHide
	};
	/// <summary>
	/// Set in Awake, so the last TaskGui to wake becomes the instance.
	/// </summary>
	private static TaskGui _singleton;

	// reffering
	public Renderer[] comstars = new Renderer[3];
	public Transform commonFolder;
	public Transform tasksFolder;
	public TextMesh[] taskText = new TextMesh[3];
	public TextMesh titleText;
	public Renderer[] taskStars = new Renderer[3];
	public TextMesh taphint;
	public GameObject fullVerBtn;
	public TextMesh gemsCounter;
	public TextMesh rankNum;

	public PopupPanel titlePanel = new PopupPanel(); 
	public PopupPanel taskPanel = new PopupPanel();
	public Renderer taskBack;
	public Material starIncomplete;
	public Material starComplete;
	public Color completeTaskColor = Color.black;
	public Color incompleteTaskColor = Color.white;
	// skip task
	public GameObject[] taskSkip = new GameObject[3];
	public int skipTaskCost = 1000;

	// local data
	private eState curState;
	/// <summary>
	/// isDisable is the applied state and setDisable the requested one. Activate writes only
	/// setDisable, and Update applies the difference through Activation on the next frame.
	/// </summary>
	private bool isDisable = true;
	private bool setDisable = true;
	/// <summary>
	/// Static index of the task whose skip purchase is pending. SkipTask(int) sets it and
	/// SkipTask() reads it when the prompt returns; it is -1 until a skip button is pressed.
	/// </summary>
	private static int skipTaskNumber = -1;
	#endregion members

	#region properties
	public static TaskGui instance {
		get {
			return _singleton;
		}
	}

	/// <summary>
	/// Hide states still count as visible, so TaskManager keeps refreshing the GUI data during the
	/// closing animation.
	/// </summary>
	public static bool IsVisible {
		get {
			return _singleton != null && _singleton.curState != eState.disable;
		}
	}
	#endregion

	#region messages
	/// <summary>
	/// SetState(disable) runs while curState is still none, so ExitToState does nothing and only
	/// the title panel is force-hidden.
	/// </summary>
	void Awake() {
		_singleton = this;
		isDisable = true;
		setDisable = isDisable;
		SetState(eState.disable);
	}

	void Update() {
		if (setDisable != isDisable) {
			Activation(setDisable);
		}
		// While disabled, the panels are not updated, so none of the transitions below can fire.
		if (curState == eState.disable) {		// IsDisable etc.
			return;
		}

		// updating when load offline tasks
		if (!comstars[0].gameObject.active && TaskManager.instance.IsHaveTask) {
			// Reached while tasks exist but the first common star is still inactive, as when tasks
			// load after the GUI was set up without them; the data is refreshed every frame while
			// that holds.
			UpdateGuiData();
		}

		titlePanel.Update();
		taskPanel.Update();

		// Each transient state waits for its panel to stop. taskHide returns to commonView, or to
		// commonHide if a disable was applied meanwhile.
		switch (curState) {
			case eState.commonPopup: {
				if (!titlePanel.IsMoving) {
					SetState(eState.commonView);
				}
			}
			break;
			case eState.commonHide: {
				if (!titlePanel.IsMoving) {
					SetState(eState.disable);
				}
			}
			break;
			case eState.taskPopup: {
				if (!taskPanel.IsMoving) {
					SetState(eState.taskView);
				}
			}
			break;
			case eState.taskHide: {
				if (!taskPanel.IsMoving) {
					if (isDisable) {
						SetState(eState.commonHide);
					} else {
						SetState(eState.commonView);
					}
				}
			}
			break;
		} // switch
	}
	#endregion messages

	#region methods
	/// <summary>
	/// Skip button i is shown only while task i is incomplete, so array positions must match task
	/// indices; null entries are skipped.
	/// </summary>
	private void UpdateSkipButtons() {
		if (taskSkip == null) {
			return;
		}

		for (int i=0; i < taskSkip.Length; ++i) {
			if (taskSkip[i] == null) {
				continue;
			}
			taskSkip[i].SetActiveRecursively(!TaskManager.instance.IsCompleteTask(i));
		}
	} // UpdateSkipButtons

	/// <summary>
	/// Example: with tasks loaded and task 1 complete, slot 1 gets starComplete on both star sets
	/// and its text is the bare description in completeTaskColor. Slots 0 and 2 append
	/// TaskProgressString and use incompleteTaskColor. Without tasks, the slots are hidden unless a
	/// disable is pending.
	/// </summary>
	public void UpdateGuiData() {
		for (int i=0; i < 3; ++i) {
			if (TaskManager.instance.IsHaveTask) {
				bool isComplete = TaskManager.instance.IsCompleteTask(i);
				Material tmat = isComplete ? starComplete : starIncomplete;
				comstars[i].material = tmat;
				taskStars[i].material = tmat;

				taskText[i].text = TaskManager.instance.TaskDescribe(i)
					+ (isComplete ? string.Empty : TaskManager.instance.TaskProgressString(i));
				taskText[i].renderer.material.color = isComplete ? completeTaskColor : incompleteTaskColor;
			} else if (!setDisable) {
				comstars[i].gameObject.SetActiveRecursively(false);
				taskStars[i].gameObject.SetActiveRecursively(false);
				taskText[i].gameObject.SetActiveRecursively(false);
			}
		}
		if (gemsCounter != null) {
			gemsCounter.text = string.Empty + ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
		}
		if (rankNum != null) {
			rankNum.text = string.Empty + PlayerController.instance.Rank;
		}

		// With no tasks and the GUI staying on, the title replaces the tap hint; in every other
		// case the full-version button is hidden.
		if (!TaskManager.instance.IsHaveTask && !setDisable) {
			if (taphint != null)
				taphint.gameObject.active = false;
			if (titleText != null)
				titleText.gameObject.active = true;
		} else if (fullVerBtn != null) {
			fullVerBtn.SetActiveRecursively(false);
		}
	} // UpdateGuiData

	/// <summary>
	/// Runs the exit work for curState, not for the target. Leaving disable turns on the common
	/// folder, hides the task folder, starts the title panel and pre-positions the task panel
	/// before filling the data.
	/// </summary>
	private void ExitToState(eState newState) {
		switch (curState) {
			case eState.disable: {
				if (commonFolder != null) {
					commonFolder.gameObject.SetActiveRecursively(true);
				}
				if (tasksFolder != null) {
					tasksFolder.gameObject.SetActiveRecursively(false);
				}
				if (taskBack != null) {
					taskBack.gameObject.active = true;
				}
				titlePanel.Show(true);
				taskPanel.SetupPos(true);
				UpdateGuiData();
			} break;
			// Leaving taskHide undoes what taskPopup hid and showed.
			case eState.taskHide: {
				if (taphint != null) {
					taphint.gameObject.active = true;
				}
				if (titleText != null) {
					titleText.gameObject.active = false;
				}
				foreach (Renderer r in comstars) {
					r.gameObject.active = true;
				}
			} break;
		} // switch
	} // ExitToState

	/// <summary>
	/// A request for the current state is ignored, so exit and entry work run once per real change;
	/// curState is updated only after both.
	/// </summary>
	private void SetState(eState newState) {
		if (newState == curState) {
			return;
		}

		ExitToState(newState);

		switch (newState) {
			case eState.disable: {
				titlePanel.ForceHide();
			} break;
			case eState.commonPopup: {
				titlePanel.Show(true);
				if (titleText != null) {
					titleText.gameObject.active = false;
				}
			} break;
			case eState.commonView: {
			} break;
			case eState.commonHide: {
				titlePanel.Show(false);
			} break;
			// Opening the task view hides the tap hint and common stars and shows the title. It
			// also refreshes the skip buttons so they match current completion.
			case eState.taskPopup: {
				if (taphint != null) {
					taphint.gameObject.active = false;
				}
				if (titleText != null) {
					titleText.gameObject.active = true;
				}
				foreach (Renderer r in comstars) {
					r.gameObject.active = false;
				}
				taskPanel.Show(true);
				UpdateSkipButtons();
			} break;
			case eState.taskView: {
			} break;
			case eState.taskHide: {
				taskPanel.Show(false);
			} break;
		}
		curState = newState;
	} // SetState

	public void Activate(bool isActive) {
		setDisable = !isActive;
	}

	/// <summary>
	/// Disabling sends any shown or popping state into its hide state and lets the animation
	/// finish; other states go straight to disable. Enabling acts only from disable, starting with
	/// commonPopup. setDisable is synced at the end so Update stops calling this.
	/// </summary>
	private void Activation(bool doDisable) {
		if (doDisable == isDisable) {
			return;
		}

		if (doDisable) {
			isDisable = true;
			switch (curState) {
				case eState.taskPopup: {
					SetState(eState.taskHide);
				} break;
				case eState.taskView: {
					SetState(eState.taskHide);
				} break;
				case eState.commonPopup: {
					SetState(eState.commonHide);
				} break;
				case eState.commonView: {
					SetState(eState.commonHide);
				} break;
				case eState.commonHide: {
				} break;
				case eState.taskHide: {
				} break;
				default: {
					SetState(eState.disable);
				} break;
			}
		} else {
			isDisable = false;
			if (curState == eState.disable) {
				SetState(eState.commonPopup);
			}
		}

		setDisable = isDisable;
	} // Activation

	/// <summary>
	/// Buttons are dispatched by id. A promptFinish whose param equals PromptDialog.okResult
	/// (string.Compare returns 0) completes the pending skip.
	/// </summary>
	public override void Execute(eBaseEventType etype, string param) {
		switch (etype) {
			case eBaseEventType.buttonActivate: {
				PressButton(param);
			}break;
			case eBaseEventType.promptFinish: {
				if (string.Compare(PromptDialog.okResult, param) == 0) {
					SkipTask();
				}
			}break;
			default: break;
		}
	} // Execute

	private void PressButton(string btnId) {
		switch (btnId) {
			// Opens the task panel only from commonView with tasks loaded, and closes it only from
			// taskView; presses during animations are ignored.
			case "task": {
				if (curState == eState.commonView && TaskManager.instance.IsHaveTask) {
					SetState(eState.taskPopup);
				} else if (curState == eState.taskView) {
					SetState(eState.taskHide);
				}
			} break;
			case "buyreal": {
				if (GameStats.IsFullVersion) {
					RealBuyBox.ShowBox(null);
				}
			} break;
			// Ids skip1 to skip3 map to task indices 0 to 2.
			case "skip1": {
				SkipTask(0);
			} break;
			case "skip2": {
				SkipTask(1);
			} break;
			case "skip3": {
				SkipTask(2);
			} break;
			case "buyFullVer": {
				GameUtils.LaunchFullVersionPurchase();
			} break;
			default: break;
		}
	} // PressButton

	/// <summary>
	/// Uses skipTaskNumber from SkipTask(int). Marks that task done, shows it as complete without
	/// progress text, refreshes the gems counter after the purchase, hides its skip button and
	/// saves the task state.
	/// </summary>
	private void SkipTask() {
		TaskManager.instance.SetTaskComplete(skipTaskNumber);
		comstars[skipTaskNumber].material = starComplete;
		taskStars[skipTaskNumber].material = starComplete;
		taskText[skipTaskNumber].text = TaskManager.instance.TaskDescribe(skipTaskNumber);
		taskText[skipTaskNumber].renderer.material.color = completeTaskColor;
		if (gemsCounter != null) {
			gemsCounter.text = string.Empty + ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
		}
		UpdateSkipButtons();
		TaskManager.instance.SaveCurTasks();
	} // SkipTask

	/// <summary>
	/// Only records the index and opens the purchase screen with this object as the event target.
	/// Nothing changes until Execute receives the OK result.
	/// </summary>
	private void SkipTask(int idx) {
		skipTaskNumber = idx;
		BuyThingScreen.StartBuying(LocService.GetLocString("Skip task"), null, null, skipTaskCost, this, true);
	}

	// полная версия куплена - отображаем все элементы
	public void UpdateAfterFullVersion() {
		// Null stars are skipped, then UpdateGuiData refills the reactivated elements.
		foreach (Renderer c in comstars) {
			if (c != null) {
				c.gameObject.active = true;
			}
		}
		taphint.gameObject.active = true;
		gemsCounter.gameObject.SetActiveRecursively(true);

		UpdateGuiData();
	} // UpdateAfterFullVersion
	#endregion
} // TaskGui
