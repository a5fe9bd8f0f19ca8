/*
 * Turns a space-separated task string into a stat counter type, a localized description and a
 * target count, then tracks progress by subscribing a delegate to GameStats for that counter type.
 * SetupByString clears all state, unsubscribes the previous delegate, picks the type from the
 * first tag (and from the second tag for mag, kill and freeze), and reads the target from the last
 * tag. Progress then grows through that delegate until Registrate locks in completion and
 * unsubscribes. ResetCounter and SetCounter adjust progress from outside, and Release drops the
 * subscription.
 */
using UnityEngine;

public class TaskDescriber
{
   private GameStats.eCounterType counterType = GameStats.eCounterType.none;
   /// <summary>
   /// counter is progress toward maxCount, and SetupByString keeps maxCount at 1 or more.
   /// </summary>
   private int                    maxCount     = 1, counter = 0;
   /// <summary>
   /// Set only by Registrate once the task is complete, and cleared only by SetupByString.
   /// </summary>
   private bool                   isRegistryComplete = false;
   private string                 taskDescribe = null;
   /// <summary>
   /// The delegate instance is kept so that exactly this instance can be removed from GameStats
   /// later.
   /// </summary>
   private StatIncrement          incrFunc = null;

   public bool IsComplete
   {
      get { return (counter >= maxCount); }
   }
   
   public bool IsRegistry
   {
      get { return isRegistryComplete; }
   }
   
   public string LocDescribe
   {
      get { return taskDescribe; }
   }
   
   public string ProgressString
   {
      get
      {
         // For time tasks counter holds elapsed amount, so the remaining time shown is maxCount
         // minus counter.
         if (counterType == GameStats.eCounterType.timeReach)
            return LocService.GetLocString("taskd_lefttime", Timer.TimeString(maxCount - counter));
         else
            return LocService.GetLocString("taskd_leftcount", 
                                 string.Empty + counter,
                                 string.Empty + maxCount);
      }
   }
   
   /// <summary>
   /// A complete task is frozen: the flag is set and the delegate removed, so counter stops
   /// changing. An incomplete task loses its partial progress instead. Once registered, later calls
   /// return at once.
   /// </summary>
   public void Registrate()
   {
      if (isRegistryComplete)
         return;
      if (IsComplete)
      {
         isRegistryComplete = true;
         DelIncrementFunc();
      }
      else
         counter = 0;
   }
   
   public void SetupByString(string taskStr)
   {
      // This must run before counterType is overwritten, because the removal is keyed by the type
      // used when subscribing.
      DelIncrementFunc();
      counterType = GameStats.eCounterType.none;
      maxCount = 1; counter = 0;
      taskDescribe = null;
      isRegistryComplete = false;
      
      string[] taskTags = taskStr.Split(" "[0]);
      if (taskTags != null && taskTags.Length > 0)
      {
         // This placeholder stays when the first tag matches no case; counterType then remains
         // none.
         taskDescribe = "test unknown task";
         maxCount = GetCounterFromTags(taskTags);
         if (maxCount < 1)
            maxCount = 1;
         switch (taskTags[0])
         {
            case "wave":
                  counterType = GameStats.eCounterType.waveReach;
                  // increasing wave require + 1 because then transitioned to next wave
                  taskDescribe = LocService.GetLocString("taskd_waves", 
                              string.Empty + maxCount);
                  // For example, "wave 5" shows 5 in the text but needs a counter of 6 to
                  // complete.
                  maxCount += 1;
                  break;
            case "time":
                  counterType = GameStats.eCounterType.timeReach;
                  taskDescribe = LocService.GetLocString("taskd_time",
                               string.Empty + Timer.TimeString(maxCount));
                  break;
            case "charge":
                  counterType = GameStats.eCounterType.chargeKill;
                  taskDescribe = LocService.GetLocString("taskd_charge",
                              string.Empty + maxCount);
                  break;
            case "combo":
                  counterType = GameStats.eCounterType.comboExecute;
                  taskDescribe = LocService.GetLocString("taskd_combo",
                              string.Empty + maxCount);
                  break;
            case "mag":
                  // A missing second tag passes null, which the helper handles in its default
                  // case.
                  SetAsMagic(taskTags.Length > 1 ? taskTags[1] : null);
                  break;
            case "kill":
                  SetAsKill(taskTags.Length > 1 ? taskTags[1] : null);
                  break;
            case "fatal":
                  counterType = GameStats.eCounterType.fatalityKill;
                  taskDescribe = LocService.GetLocString("taskd_fatal",
                              string.Empty + maxCount);
                  break;
            case "gems":
                  counterType = GameStats.eCounterType.collectGems;
                  taskDescribe = LocService.GetLocString("taskd_gems",
                              string.Empty + maxCount);
                  break;
            case "freeze":
                  SetAsFreeze(taskTags.Length > 1 ? taskTags[1] : null);
                  break;
         }
      }
      // This subscribes under whatever type was chosen, including none for unrecognized tags.
      SetupIncrementEvent();
   }
   
   void SetAsFreeze(string enemyId)
   {
      string key = null;
      switch (enemyId)
      {
         case "portal":
               counterType = GameStats.eCounterType.freezePortal;
               key = "taskd_portal";
               break;
         default:
               counterType = GameStats.eCounterType.freezeEnemy;
               key = "taskd_enemy";
               break;
      }
      // Plural keys are formed by appending "s". For example, "freeze portal 3" uses
      // "taskd_portals" inside "taskd_magfreezeq" with 3.
      if (maxCount > 1)
         key = key + "s";
      string targetName = LocService.GetLocString(key);
      if (maxCount > 1)
         taskDescribe = LocService.GetLocString("taskd_magfreezeq", 
                              string.Empty + maxCount, targetName);
      else
         taskDescribe = LocService.GetLocString("taskd_magfreeze", targetName);
   }
   
   /// <summary>
   /// An unknown or missing enemy id counts generic kills under the "taskd_enemy" name.
   /// </summary>
   void SetAsKill(string enemyId)
   {
      string key = null;
      switch (enemyId)
      {
         case "bat":
               counterType = GameStats.eCounterType.bat;
               key = "taskd_bat";
               break;
         case "pig":
               counterType = GameStats.eCounterType.pig;
               key = "taskd_pig";
               break;
         case "pigking":
               counterType = GameStats.eCounterType.pigking;
               key = "taskd_pigking";
               break;
         case "necr":
               counterType = GameStats.eCounterType.necrophage;
               key = "taskd_necr";
               break;
         case "necrofather":
               counterType = GameStats.eCounterType.necrofather;
               key = "taskd_necrofather";
               break;
         case "pin":
               counterType = GameStats.eCounterType.pinhead;
               key = "taskd_pin";
               break;
         case "grend":
               counterType = GameStats.eCounterType.grendel;
               key = "taskd_grend";
               break;
         case "witch":
               counterType = GameStats.eCounterType.witch;
               key = "taskd_witch";
               break;
         case "nesf":
               counterType = GameStats.eCounterType.nesferatu;
               key = "taskd_nesf";
               break;
         case "skull":
               counterType = GameStats.eCounterType.skull;
               key = "taskd_skull";
               break;
         default:
               counterType = GameStats.eCounterType.kill;
               key = "taskd_enemy";
               break;
      }
      if (maxCount > 1)
         key = key + "s";
      string targetName = LocService.GetLocString(key);
      if (maxCount > 1)
         taskDescribe = LocService.GetLocString("taskd_killq", string.Empty + maxCount, targetName);
      else
         taskDescribe = LocService.GetLocString("taskd_kill", targetName);
   }
   
   void SetAsMagic(string magId)
   {
      switch (magId)
      {
         case "freeze":
               counterType = GameStats.eCounterType.magFreeze;
               break;
         case "thunder":
               counterType = GameStats.eCounterType.magThunder;
               break;
         case "light":
               counterType = GameStats.eCounterType.magLight;
               break;
         default:
               counterType = GameStats.eCounterType.magAny;
               break;
      }
      // The "any magic" case passes an empty name. Otherwise the name key is built from the id, so
      // "mag thunder 4" looks up "taskd_thunder".
      if (counterType == GameStats.eCounterType.magAny)
         taskDescribe = LocService.GetLocString("taskd_magic", string.Empty,
                              string.Empty + maxCount);
      else
      {
         string magName = LocService.GetLocString("taskd_" + magId);
         taskDescribe = LocService.GetLocString("taskd_magic", magName,
                              string.Empty + maxCount);
      }
   }
   
   /// <summary>
   /// The count comes from the last tag only when there are at least two tags and that tag starts
   /// with a digit. For example, "kill bat 3" gives 3, while "kill bat" and "wave" give 1, as does
   /// a parsed value below 1.
   /// </summary>
   int GetCounterFromTags(string[] taskTags)
   {
      if (taskTags == null)
         return 1;
      int tagNum = taskTags.Length;
      if (tagNum < 2)
         return 1;
      string lastTagString = taskTags[tagNum - 1];
      char firstLastChar = lastTagString[0];
      if (firstLastChar < "0"[0] || firstLastChar > "9"[0])
         return 1;
      int count = int.Parse(lastTagString);
      if (count < 1)
         return 1;
      return count;
   }
   
   /// <summary>
   /// A negative count means "mark complete". Any count below the target discards progress to 0,
   /// and any other count clamps to maxCount and registers. For example, with maxCount 6,
   /// SetCounter(4) gives 0 and SetCounter(-1) gives 6 and registers.
   /// </summary>
   public void SetCounter(int count)
   {
      if (count < 0)
         count = maxCount;
      if (count < maxCount)
      {
         counter = 0;
      }
      else
      {
         counter = maxCount;
         Registrate();
      }
   }
   
   public void Release()
   {
      DelIncrementFunc();
   }
   
   void SetupIncrementEvent()
   {
      if (incrFunc != null)
         DelIncrementFunc();
      // Each amount GameStats reports for this counter type is added to counter. The delegate
      // stays subscribed until Registrate, SetupByString or Release removes it.
      incrFunc = delegate(int q) {
                        counter += q;
                 };
      GameStats.instance.AddStatDelegate(counterType, incrFunc);
   }
    
   void DelIncrementFunc()
   {
      if (incrFunc != null)
      {
         GameStats.instance.DelStatDelegate(counterType, incrFunc);
         incrFunc = null;
      }
   }
   
   public void ResetCounter()
   {
      // Only partial progress is cleared. A reached target is kept, so a completed task is not
      // undone.
      if (counter >= 0 && counter < maxCount)
         counter = 0;
   }
   
}
