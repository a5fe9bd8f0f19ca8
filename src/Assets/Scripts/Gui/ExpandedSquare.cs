using UnityEngine;

/// <summary>
/// Folder-like element. A folderState event toggles it open or closed, which swaps visibility
/// between openList and closeList and moves the layouts below through ownLayout.
/// </summary>
public class ExpandedSquare : BaseEvent
{
  // descriptor of self layout line
  public GameObject[] openList;  // objects to be visible on open event
  public GameObject[] closeList; // objectst to be invisible on open event
  public GameObject[] commonList; // objects to be visible all the time
  public BaseEvent[] openEvents; // events to be loaded on open
  public float closeLayoutHeight = 100; // down offset position of layout
  public float openLayoutHeight = 200; // down offset position of layout
  public ScrLayout ownLayout = null; // ref to self layout

  public SoundSystem.SoundDescr soundOpen; // sound to play on open
  public SoundSystem.SoundDescr soundClose; // sound to play on close

  private bool isOpen = false;

  public bool IsOpen { get { return isOpen; } }

  private void Awake()
  {
    isOpen = false;
  }

  public override void Execute(eBaseEventType etype, string param)
  {

    switch (etype)
    {
      case eBaseEventType.folderState:
        Expand(!isOpen);
        break;
      case eBaseEventType.activateElement:
        Activate(true);
        break;
    }
    base.Execute(etype, param);
  }

  private void Expand(bool doOpen)
  {
    // A request for the current state does nothing, so the layout, the lists, the events and the
    // sounds change only on a real transition.
    if (isOpen == doOpen)
    {
      return;
    }
    isOpen = doOpen;

    if (doOpen)
    {
      if (ownLayout != null)
      {
        // Setting DownOffset also repositions every layout chained below ownLayout.
        ownLayout.DownOffset = openLayoutHeight;
      }

      if (closeList != null)
      {
        foreach (GameObject obj in closeList)
        {
          obj.SetActiveRecursively(false);
        }
      }

      if (openList != null)
      {
        foreach (GameObject obj in openList)
        {
          obj.SetActiveRecursively(true);
        }
      }

      if (openEvents != null)
      {
        foreach (BaseEvent evnt in openEvents)
        {
          // Every entry is called without a null check, so each one must be assigned.
          evnt.Execute(eBaseEventType.folderOpen, null);
        }
      }

      if (soundOpen.clip != null)
        SoundSystem.instance.PlaySound(soundOpen);

    }
    else
    {
      if (ownLayout != null)
      {
        ownLayout.DownOffset = closeLayoutHeight;
      }

      if (openList != null)
      {
        foreach (GameObject obj in openList)
        {
          obj.SetActiveRecursively(false);
        }
      }

      if (closeList != null)
      {
        foreach (GameObject obj in closeList)
        {
          obj.SetActiveRecursively(true);
        }
      }
      if (soundClose.clip != null)
        SoundSystem.instance.PlaySound(soundClose);
    }
  }

  public void Activate(bool isActive)
  {
    if (isActive)
    {
      if (commonList != null)
      {
        foreach (GameObject obj in commonList)
        {
          obj.SetActiveRecursively(true);
        }
      }

      // Forcing isOpen to true lets Expand(false) get past the same-state guard, so activation
      // always applies the closed state.
      isOpen = true;
      Expand(false);
    }
    else
    {
      gameObject.SetActiveRecursively(false);
    }
  }
}
