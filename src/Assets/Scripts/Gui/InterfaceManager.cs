using UnityEngine;
using System;

/**
 * Interface manager that keeps all GUI screens in pre-initialized
 * state and allows fast switch between them.
 */

public class InterfaceManager : MonoBehaviour
{

  /** singleton instance of the class */
  private static InterfaceManager _singleton;

  /**
   * reference to the singleton instance
   */
  public static InterfaceManager instance
  {
    get
    {
      return _singleton;
    }
  }

  /** screen that is currently active */
  public BaseScreen curActiveScreen;

  /** in editor - list of all possible screens to switch */
  public BaseScreen[] screenList;

  /** list of all sounds that should be played after any button pressed */
  public SoundSystem.SoundDescr[] clickList;

  /** GUI task screen reference */
  public TaskGui taskGui;

  /** Task messager reference */
  public TaskMessager taskMsg;

  // ui regions
  public FlyIcon.Parameters flyIcon = new FlyIcon.Parameters();

  /**
   * function that initializes all screens    
   */
  private void Awake()
  {
    // Set in Awake, so instance stays null until this object has woken. If several exist, the last
    // one to wake is kept.
    _singleton = this;
    curActiveScreen = null;
    // screenList must be assigned, since it is iterated without a null check.
    foreach (BaseScreen screen in screenList)
    {
      screen.SetupInstance();
    }
    if (taskGui != null)
    {
      // This hides the whole hierarchy and then re-enables only the root, so taskGui starts active
      // with all its children hidden.
      taskGui.gameObject.SetActiveRecursively(false);
      taskGui.gameObject.active = true;
    }
    if (taskMsg != null)
    {
      taskMsg.Setup();
    }
  }

  /** special field for rival to pass to the next frame */
  public ITouchRival frameTouchRival;
  /** shadow corder of the current frame touch rival */
  public float touchRivalOrder;

  public bool disableInput;

  public float touchRivalLimit = -10000;

  private void Update()
  {
    // The single winning rival collected by AddTouchRival is delivered once, then cleared so the
    // next frame starts empty.
    if (frameTouchRival != null)
    {
      frameTouchRival.TouchDone();
      frameTouchRival = null;
    }
  }

  /**
   * function that registers a touch rival for the current frame,
   * keeping the one with the lowest z-order
   */
  public void AddTouchRival(ITouchRival rival, float zOrder)
  {
    bool isOk = false;
    // A limit at or below -1000 turns the limit off, and the default of -10000 does. Otherwise
    // only z below the limit can compete: with a limit of 5, z 3 is accepted and z 7 is ignored.
    if (touchRivalLimit <= -1000 || zOrder < touchRivalLimit)
    {
      if (frameTouchRival == null)
      {
        isOk = true;
      }
      else if (zOrder < touchRivalOrder)
      {
        isOk = true;
      }
    }
    if (isOk)
    {
      frameTouchRival = rival;
      touchRivalOrder = zOrder;
    }
  }

  /**
   * function that sets actual game gem counter on screen
   */
  public void UpdateGems()
  {
    int quantity = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
    // The label is written only when the store screen exists, is active and has its gem label
    // assigned.
    if ((StoreScreen.instance != null) && (StoreScreen.instance.gameObject.active) && (StoreScreen.instance.totalGems != null))
      StoreScreen.instance.totalGems.text = String.Empty + quantity;
  }

  public void DoChangeLanguage()
  {
    if (TaskManager.instance!=null)
     TaskManager.instance.DoChangeLanguage();
    if (StoreScreen.instance!=null)
      StoreScreen.instance.DoChangeLanguage();
  }

}
