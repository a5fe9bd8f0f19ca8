/*
 * Places and scales screen elements against the edges of the interface camera's view. ApplyArray
 * takes the world position of the viewport's top-right corner and passes it to each entry's
 * ApplyLayout. ApplyLayout treats the view as spanning from minus to plus that point, and sets the
 * position, and optionally the horizontal scale, from the align flags.
 */
using UnityEngine;
using System;

// one element of screens
[Serializable]
public class LayoutTransform
{
  public Transform transform = null;
  // aligment mode
  public enum eAlign
  {
    /// <summary>
    /// Bits 1 and 2 pick the horizontal edge, and bits 4 and 8 pick the vertical one. Setting both
    /// bits of a pair means centered, so ct = 7 is centered horizontally and aligned to the top.
    /// Bit 16 adds horizontal sizing.
    /// </summary>
    none = 0,
    left = 1,
    right = 2,
    top = 4,
    bottom = 8,
    lt = 5,
    rt = 6,
    lb = 9,
    rb = 10,
    horz = 3,
    vert = 12,
    ct = 7,
    cb = 11,
    lc = 13,
    rc = 14,
    center = 15,
    sizeHorz = 16,
    leftAndHSize = 17,
    centerAndHSize = 19,
    topCenterHSize = 23,
    botCenterHSize = 27
  }
  public eAlign align = eAlign.none;
  // offset after aligment
  public Vector2 offset = Vector2.zero;
  // uses for siseHorz state
  public Vector2 sizeToOffsetAdd = Vector2.zero;

  // transform size
  public Vector2 size = Vector2.one;

  public void ApplyLayout(Vector2 maxPnt)
  {
    if (transform == null)
    {
      return;
    }
    Vector3 pos = transform.position;
    Vector3 lscale = transform.localScale;
    int alignFlags = (int)align;
    // first we adjust horizontal size
    if ((alignFlags & (int)eAlign.sizeHorz) != 0)
    {
      // Example: maxPnt.x = 600 and size.x = 10 give 1200 - 1024 + 10 = 186.
      lscale.x = maxPnt.x * 2 - 1024.0f + size.x;
    }

    // This is computed after the scale, so the extra shift follows any width set just above.
    float addOffset = sizeToOffsetAdd.x * lscale.x;
    // lets align the horizontal position
    switch (((eAlign)alignFlags) & eAlign.horz)
    {
      case eAlign.left:
        pos.x = offset.x + addOffset - maxPnt.x;
        break;
      case eAlign.right:
        pos.x = offset.x + addOffset + maxPnt.x;
        break;
      case eAlign.horz:
        pos.x = offset.x + addOffset;
        break;
    }

    // lets align the vertical position
    switch (((eAlign)alignFlags) & eAlign.vert)
    {
      case eAlign.top:
        pos.y = offset.y + maxPnt.y;
        break;
      case eAlign.bottom:
        pos.y = offset.y - maxPnt.y;
        break;
      case eAlign.vert:
        pos.y = offset.y;
        break;
    }
    transform.position = pos;
    transform.localScale = lscale;
  }

  public static void ApplyArray(LayoutTransform[] layouts, Camera cam)
  {
    if (layouts == null)
    {
      return;
    }
    if (cam == null)
    {
      if ((ExorcCamera.instance == null) || (ExorcCamera.instance.interfaceCamera == null))
      {
        Debug.LogWarning(Time.time + ": Warning - cant apply layouts because not founded the interface camera");
        return;
      }
      cam = ExorcCamera.instance.interfaceCamera;
    }
    if (cam == null)
    {
      return;
    }
    Vector2 maxPnt = cam.ViewportToWorldPoint(Vector3.one);
    foreach (LayoutTransform l in layouts)
    {
      l.ApplyLayout(maxPnt);
    }
  }

}
