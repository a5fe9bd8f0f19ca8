/*
 * Holds the current set of three tasks built from TaskTable's current preset and stores its
 * completion in the profile. The set is loaded in Start, or later in Update once a preset exists.
 * Each frame, newly completed tasks are announced through TaskMessager, and registered and saved
 * only when the message is accepted. When the whole set is complete, Reward pays out, resets the
 * table, builds a fresh set, saves it and refreshes TaskGui if visible.
 */
using UnityEngine;

// класс работает со списком заданий для уровня
public class TaskManager : MonoBehaviour {
	#region members
	private static TaskManager _singleton;
	/// <summary>
	/// Null means no task set; the public accessors then return false, null or 0.
	/// </summary>
	private TaskSet curTasks = null;
	#endregion

	#region property
	public static TaskManager instance {
		get {
			return _singleton;
		}
	}

	public bool IsHaveTask {
		get {
			return curTasks != null;
		}
	}

	public bool HaveCompletedTask {
		get {
			if (curTasks == null) {
				return false;
			}
			return curTasks.IsHaveNewCompleted();
		}
	}
	#endregion

	#region messages
	void Awake() {
		_singleton = this;
	}

	void Start() {
		LoadCurTasks();
		PostinitTaskSet();
	}

	void Update() {
		// если таскаем экран - может быть и задания не загружены полностью
		if (curTasks == null) {
			// Until a preset exists, the set stays null and the per-task checks below are skipped.
			if (TaskTable.instance.CurPreset() != null) {
				LoadCurTasks();
				if (curTasks != null) {
					PostinitTaskSet();
				}
			}
			return;
		}

		// A completed task is retried each frame until ShowMessage accepts it, then registered so
		// it is announced once.
		for (int i = 0; i < 3; ++i) {
			if (curTasks.IsRegistry(i)) {
				continue;
			}
			if (!curTasks.CheckComplete(i)) {
				continue;
			}
			if (TaskMessager.instance.ShowMessage(curTasks.GetTaskDescribe(i))) {
				curTasks.RegistrateComplete(i);
				SaveCurTasks();
			}
		}
	}
	#endregion

	#region methods

	private void ReleaseTaskSet() {
		if (curTasks == null) {
			return;
		}
		curTasks.Release();
		curTasks = null;
	}

	/// <summary>
	/// Saved counters are a comma string: "0,-1,0" gives counters 0, -1 and 0. Fewer than three
	/// parts leaves all zeros, and a non-numeric part makes int.Parse throw.
	/// </summary>
	public void LoadCurTasks() {
		ReleaseTaskSet();

		if (TaskTable.instance.CurPreset() == null) {
			return;
		}

		int t1=0, t2=0, t3=0;
		string savedCounters = ProfileData.instance.GetStrData(ProfileData.eDataId.taskSet);
		if (!string.IsNullOrEmpty(savedCounters)) {
			string[] counterTags = savedCounters.Split(",".ToCharArray()[0]);
			if (counterTags != null && counterTags.Length >= 3) {
				t1 = int.Parse(counterTags[0]);
				t2 = int.Parse(counterTags[1]);
				t3 = int.Parse(counterTags[2]);
			}
		}
		curTasks = new TaskSet();
		curTasks.Set(TaskTable.instance.CurPreset());
		curTasks.SetCounters(t1, t2, t3);
	}

	/// <summary>
	/// Only completion is saved, as -1 for a complete task and 0 otherwise, so progress inside an
	/// incomplete task is not kept. With no set, an empty string is stored, which loads as all
	/// zeros.
	/// </summary>
	public void SaveCurTasks() {
		if (curTasks == null) {
			ProfileData.instance.SetData(ProfileData.eDataId.taskSet, string.Empty);
			return;
		}
		string counters = !curTasks.CheckComplete(0) ? "0" : "-1";
		counters += "," + (!curTasks.CheckComplete(1) ? "0" : "-1");
		counters += "," + (!curTasks.CheckComplete(2) ? "0" : "-1");
		ProfileData.instance.SetData(ProfileData.eDataId.taskSet, counters);
	}

	// сброс новых заданий
	public void ResetTask() {
		// Same reset as Reward, but without paying out.
		TaskTable.instance.ResetTaskSet();
		ReleaseTaskSet();
		curTasks = CreateTaskSet();
		SaveCurTasks();
		if (TaskGui.IsVisible) {
			TaskGui.instance.UpdateGuiData();
		}
	} // ResetTask

	private TaskSet CreateTaskSet() {
		PredefinedTaskSet preset = TaskTable.instance.CurPreset();
		if (preset != null) {
			TaskSet ret = new TaskSet();
			ret.Set(preset);
			return ret;
		}
		return null;
	}

	public bool IsNewComplete(int index) {
		if (curTasks != null && curTasks.IsNewCompleted(index)) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// -1 asks about the whole set and 0 to 2 about one task; any other index returns false.
	/// </summary>
	public bool IsCompleteTask(int index) {
		if (curTasks == null) {
			return false;
		}

		bool ret = false;
		switch (index) {
			case -1: {
				ret = curTasks.IsComplete;
			} break;
			case 0:
			case 1:
			case 2: {
				ret = curTasks.CheckComplete(index);
			} break;
			default: break;
		}

		return ret;
	} // IsCompleteTask

	// после спавна объектов задани сразу проверить не выполнено и начислить награду если выполнено
	private void PostinitTaskSet() {
		// A set that is already complete on load is paid out at once; Reward refreshes the GUI
		// itself, hence the else.
		if (curTasks != null && curTasks.IsComplete) {
			Reward();
		} else 
		// update task gui after load
		if (TaskGui.IsVisible) {
			TaskGui.instance.UpdateGuiData();
		}
	}
	
	public string TaskProgressString(int taskIdx) {
		if (curTasks == null) {
			return null;
		}
		return curTasks.TaskProgressString(taskIdx);
	}
	
	public string TaskDescribe(int taskIdx) {
		if (curTasks == null) {
			return null;
		}
		return curTasks.GetTaskDescribe(taskIdx);
	}

	public void StartSession() {
		if (curTasks != null) {			
			curTasks.StartSession();
		}
	}

	/// <summary>
	/// Does nothing until all tasks are complete. The new set from CreateTaskSet is null when the
	/// table has no current preset.
	/// </summary>
	public void Reward() {
		if (!IsCompleteTask(-1)) {
			return;
		}
		if (curTasks != null) {
			curTasks.DoReward();
		}
		TaskTable.instance.ResetTaskSet();

		// auto reset tasks set
		ReleaseTaskSet();
		curTasks = CreateTaskSet();
		SaveCurTasks();
		
		// обновляем надпись в гуи если она на экране
		if (TaskGui.IsVisible) {
			TaskGui.instance.UpdateGuiData();
		}
	} // Reward

	public int RewardGems {
		get {
			return curTasks != null ? curTasks.RewardGems : 0;
		}
	}

	public void TestSetAllComplete() {
		if (curTasks != null) {
			curTasks.TestDoTasksComplete();
		}
	}
	
	/// <summary>
	/// Rebuilds the set from the preset and the saved counters, only when a set is loaded.
	/// </summary>
	public void DoChangeLanguage() {
		if (curTasks != null) {
			LoadCurTasks();
		}
	}
	
	public void SetTaskComplete(int idx) {
		if (curTasks != null) {
			curTasks.SetTaskComplete(idx);
		}
	}
	#endregion
} // TaskManager
