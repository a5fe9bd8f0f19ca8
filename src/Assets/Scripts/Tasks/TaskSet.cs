/// <summary>
/// Holds three tasks and a reward, built from a serializable preset whose three task strings each
/// set up one TaskDescriber. Set copies a preset in. StartSession clears the per-session completion
/// flags and resets counters. RegistrateComplete or SetTaskComplete mark a task done in the current
/// session, and DoReward pays gems and can raise rank. The slots in task and inSessionComplete
/// share indices 0 to 2.
/// </summary>
[System.Serializable]
public class PredefinedTaskSet
{
	   public enum eTaskReward { none, gems }

		public PredefinedTaskSet() {}

		public eTaskReward 	rewardType = eTaskReward.none;
		public int			rewardCount = 0;		
		public int			rankRequired = 1;
		public bool			rankIncrement = true;
		public string 		task1 = null;
		public string 		task2 = null;
		public string 		task3 = null;
}

public class TaskSet
{
   /// <summary>
   /// Reward kind and amount copied from the preset; RewardGems reports the amount only when the
   /// kind is gems.
   /// </summary>
   private PredefinedTaskSet.eTaskReward rewardType = PredefinedTaskSet.eTaskReward.none;
   private int                           rewardCount = 0;
   
   private TaskDescriber[]               task = new TaskDescriber[3];
   private bool                          rankIncrement = true;
   /// <summary>
   /// True for a slot completed during the current session. StartSession clears it, so
   /// IsHaveNewCompleted reports only this session's completions, not progress kept inside a
   /// TaskDescriber.
   /// </summary>
   private bool[]                        inSessionComplete = new bool[3];
   
   /// <summary>
   /// True only when all three slots exist and each reports complete, so a set never filled by Set
   /// is never complete.
   /// </summary>
   public bool IsComplete
   {
      get
      {
         for (int i = 0; i < 3; i++)
         {
            if (task[i] == null || !task[i].IsComplete)
               return false;
         }
         return true;
      }
   }
   
   public bool IsHaveNewCompleted()
   {
      for (int i = 0; i < 3; i++)
         if (inSessionComplete[i])
            return true;
      return false;
   }
   
   public bool IsNewCompleted(int idx)
   {
      if (idx < 0 || idx >= 3)
         return false;
      return inSessionComplete[idx];
   }
   
   public bool IsRegistry(int idx)
   {
      if (idx < 0 || idx >= 3)
         return false;
      if (task[idx].IsRegistry)
         return true;
      return false;
   }
   
   /// <summary>
   /// Creates missing describers on first use and reuses them afterwards, then configures each from
   /// its preset string; reward and rank settings are overwritten on every call.
   /// </summary>
   public void Set(PredefinedTaskSet predefTaskSet)
   {
      for (int i = 0; i < 3; i++)
      {
         if (task[i] == null)
            task[i] = new TaskDescriber();
      }

      task[0].SetupByString(predefTaskSet.task1);
      task[1].SetupByString(predefTaskSet.task2);
      task[2].SetupByString(predefTaskSet.task3);
      
      rewardType = predefTaskSet.rewardType;
      rewardCount = predefTaskSet.rewardCount;
      rankIncrement = predefTaskSet.rankIncrement;
   }
   
   public void SetCounters(int c1, int c2, int c3)
   {
      if (task == null || task.Length < 3)
         return;
      task[0].SetCounter(c1);
      task[1].SetCounter(c2);
      task[2].SetCounter(c3);
   }
   
   public bool CheckComplete(int idx)
   {
      if (task == null || idx < 0 || idx >= task.Length)
         return false;
      if (task[idx] == null || !task[idx].IsComplete)
         return false;
      return true;
   }
   
   public void Release()
   {
      for (int i = 0; i < 3; i++)
         task[i].Release();
   }
   
   /// <summary>
   /// Records completion for this session and registers it with the describer; the index check uses
   /// task.Length, which is 3.
   /// </summary>
   public void RegistrateComplete(int idx)
   {
      if (task == null || idx < 0 || idx >= task.Length)
         return;
      inSessionComplete[idx] = true;
      task[idx].Registrate();
   }
   
   public string GetTaskDescribe(int idx)
   {
      if (task == null || idx < 0 || idx >= task.Length)
         return null;
      return task[idx].LocDescribe;
   }
   
   public string TaskProgressString(int idx)
   {
      if (task == null || idx < 0 || idx >= task.Length)
         return null;
      return task[idx].ProgressString;
   }
   
   public void StartSession()
   {
      for (int i = 0; i < 3; i++)
      {
         inSessionComplete[i] = false;
         if (task[i] != null)
            task[i].ResetCounter();
      }
   }
   
   /// <summary>
   /// A none reward pays nothing, but rank still rises when rankIncrement is set; the random
   /// presets built by TaskTable turn it off.
   /// </summary>
   public void DoReward()
   {
      switch (rewardType)
      {
         case PredefinedTaskSet.eTaskReward.gems:
               PlayerController.instance.AddGems(rewardCount);
               break;
      }
      if (rankIncrement)
         PlayerController.instance.IncrementRank();
   }
   
   public void TestDoTasksComplete()
   {
      for (int i = 0; i < 3; i++)
      {
         inSessionComplete[i] = true;
         if (task[i] != null)
            task[i].SetCounter(-1);
      }
   }
   
   /// <summary>
   /// Unlike TestDoTasksComplete, this touches a single slot, and indices outside 0..2 are ignored.
   /// </summary>
   public void SetTaskComplete(int idx)
   {
      if (idx < 0 || idx > 2)
         return;
      inSessionComplete[idx] = true;
      if (task[idx] != null)
         task[idx].SetCounter(-1);
   }
   
   public int RewardGems
   {
      get
      {
         return (rewardType == PredefinedTaskSet.eTaskReward.gems) ? rewardCount : 0;
      }
   }
}
