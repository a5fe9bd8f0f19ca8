/*
 * Applies the stored layouts once at start, then each frame moves each tracked transform to a
 * fixed offset from its parent entry's transform. Entries find their parent by index into the same
 * array, so running them in array order lets a parent move before its children within one frame.
 */
using UnityEngine;
using System;

[Serializable]
public class LayoutUpdater
{
  public Transform refTransform = null;
  // true - element is active, false - incative
  private bool oldActive = false;

  public int parentIdx = -1; // parent element index
  public bool childUpdate = true;

  // reference position offset for submenus
  public Vector2 offsetOff = Vector2.zero;
  public Vector2 offsetOn = Vector2.zero;

  public void Start()
  {
    childUpdate = true;
    oldActive = false;
  }

  public void Update(LayoutUpdater[] updaters)
  {
    if (refTransform != null)
    {
      // An index of -1 marks a root entry that is never repositioned.
      LayoutUpdater parent = (parentIdx == -1) ? null : updaters[parentIdx];

      if ((parent != null) && (parent.childUpdate))
      {
        if (parent.refTransform != null)
        {
          // offsetOn applies while the parent object is active and offsetOff while it is hidden; x
          // and y follow the parent, and the child keeps its own z.
          Vector3 ofs = parent.refTransform.gameObject.active ? offsetOn : offsetOff;
          ofs.x += parent.refTransform.position.x;
          ofs.y += parent.refTransform.position.y;
          ofs.z = refTransform.position.z;
          refTransform.position = ofs;
        }
        childUpdate = true;
      }

      if (oldActive)
      {
        if (!refTransform.gameObject.active)
        {
          oldActive = false;
          childUpdate = true;
        }
      }
      else
      {
        if (refTransform.gameObject.active)
        {
          oldActive = true;
          childUpdate = true;
        }
      }
    }
  }

}

public class LayoutsTransformObj : MonoBehaviour
{

  public LayoutTransform[] layouts = null;
  public LayoutUpdater[] updates = null;
  public Camera refCamera = null;

  /**
   * starts to monitor all elements
   */
  private void Start()
  {
    LayoutTransform.ApplyArray(layouts, refCamera);
    // adjust update table
    if (updates == null)
    {
      // With no update table the component disables itself, so Update stops running.
      this.enabled = false;
    }
    else
    {
      foreach (LayoutUpdater upd in updates)
      {
        upd.Start();
      }
    }
  }

  private void Update()
  {
    if (updates != null)
    {
      foreach (LayoutUpdater upd in updates)
      {
        upd.Update(updates);
      }
    }
  }

}
