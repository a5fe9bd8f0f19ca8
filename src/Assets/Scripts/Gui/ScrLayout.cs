/*
 * Stacks screen blocks vertically: each layout places the next one in its layDown chain at its own
 * y plus an offset, so moving one or changing its offset shifts everything below it.
 */
using UnityEngine;
using System;

public class ScrLayout : MonoBehaviour
{

  // single side parameters
  [Serializable]
  public class LayoutSide
  {
    public ScrLayout layout = null;
    public float offset = 0.0f;
  }

  // descriptor of bottom line
  public LayoutSide layDown;

  // actions to be executed when current menu item is selected
  public GameObject[] onObjects; // object list to put on optionaly from prefab
  public BaseEvent[] onEvents; // events for object activation


  public float DownOffset
  {
    get
    {
      return layDown.offset;
    }
    set
    {
      layDown.offset = value;
      UpdateDown();
    }
  }

  public bool Activated
  {
    get
    {
      return gameObject.active;
    }
    set
    {
      Activate(value);
    }
  }

  void Awake()
  {
  }

  public float Top
  {
    get
    {
      return transform.position.y;
    }
    set
    {
      Vector3 pos = transform.position;
      pos.y = value;
      transform.position = pos;
      UpdateDown();
    }
  }

  private void UpdateDown()
  {

    if (layDown.layout != null)
    {
      // Setting the next layout's Top runs that layout's own UpdateDown, so the shift cascades
      // down the chain; for example, Top 50 with offset 200 puts the next block at 250.
      layDown.layout.Top = Top + layDown.offset;
    }
  }

  /// <summary>
  /// Turning on sets only this object active, then enables onObjects and sends activateElement to
  /// each non-null event; turning off hides the whole hierarchy.
  /// </summary>
  private void Activate(bool isActive)
  {
    if (isActive)
    {
      gameObject.active = true;

      if (onObjects != null)
      {
        foreach (GameObject obj in onObjects)
        {
          obj.SetActiveRecursively(true);
        }
      }
      if (onEvents != null)
      {
        foreach (BaseEvent evnt in onEvents)
        {
          if (evnt != null)
          {
            evnt.Execute(eBaseEventType.activateElement, null);
          }
        }
      }
    }
    else
    {
      gameObject.SetActiveRecursively(false);
    }
  }
}
