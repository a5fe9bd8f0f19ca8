using UnityEngine;
using System;

/// <summary>
/// Elements of a screen form a singly linked list headed by screen.rootElement. The element added
/// last sits at the head.
/// </summary>
public class ScreenElement : MonoBehaviour, ITouchRival
{
  /** flag that the element can be clicked */
  protected bool clickable;
  /** flag that the element was touched by the player and is in pressed state */
  private bool isTouched;

  /** sound that is played on the click on this element */
  public AudioClip clickSound;

  /** element under the transparent element (for groups only) */
  public ScreenElement underTransparent;

  /** somebody upper in the menu */
  private ScreenElement next;

  /** rectangle of the element in the screen coordinates*/
  protected Rect rect;

  /** z-order of the current element */
  private float myZOrder;

  /**
   * function that processes pressing of the elment
   */
  protected virtual bool IsTouched
  {
    get
    {
      return isTouched;
    }
    set
    {
      isTouched = value;
    }
  }

  /**
   * function that adds element to the screen element list
   * @user - to add element from the outside
   */
  public void AddToScreen(BaseScreen screen)
  {
    next = screen.rootElement;
    screen.rootElement = this;
    // z is read once, when the element is added. Later changes to z are not seen.
    myZOrder = transform.position.z;
  }

  /**
   * function that process touch at this element
   */
  public virtual void MouseStart(Vector2 pos)
  {
    IsTouched = true;
  }

  /**
   * function that changes touching position
   */
  public virtual void MouseMove(Vector2 pos)
  {
    if (isTouched)
    {
      // Dragging out of the rect cancels the press, and moving back in does not restore it.
      if (!rect.Contains(pos))
      {
        IsTouched = false;
      }
    }
  }

  /**
   * function that releases touch at this element
   */
  public virtual void MouseEnd()
  {
    // The click fires only if the element is still pressed when released.
    if (isTouched)
    {
      DoClickReaction();
      IsTouched = false;
    }
  }

  /**
   * function that searchs the element should get the click
   */
  public ScreenElement ClickElement(Vector2 pos, ref float zOrder, ScreenElement exclude)
  {
    // The rest of the list is searched first. Because the comparison below is strict, on equal z
    // an element added earlier keeps the choice. The caller must pass a zOrder above every
    // element's z. Recursion depth equals the list length.
    ScreenElement prevChoice = null;
    if (next != null)
    {
      prevChoice = next.ClickElement(pos, ref zOrder, exclude);
    }
    // Only this element is skipped. The elements after it are still searched.
    if (exclude == this)
    {
      return prevChoice;
    }
    if (clickable && gameObject.active && rect.Contains(pos) && (myZOrder < zOrder))
    {
      zOrder = myZOrder;
      prevChoice = this;
    }
    return prevChoice;
  }

  /**
   * function that resets IsTouched flag
   */
  public static void ResetAllTouches(BaseScreen scr)
  {
    for (ScreenElement e = scr.rootElement; e != null; e = e.next)
    {
      e.isTouched = false;
    }
  }

  /** function that activates on pressed click of the element */
  protected virtual void DoClickReaction()
  {
    // With no clip of its own, the element plays from the shared click list.
    if (clickSound == null)
      SoundSystem.instance.PlaySoundFromList(InterfaceManager.instance.clickList);
    else
      SoundSystem.instance.PlaySound(clickSound, Vector3.zero, 1.0f);
  }

  /**
   * function that tells true if the element can pass some function to
   * the screen under itself
   */
  public virtual bool IsClickTransparent()
  {
    return false;
  }

  /**
   * function that resets touching
   */
  public void ResetTouching()
  {
    isTouched = false;
    underTransparent = null;
  }

  /**
   * function that calls touch reaction
   */
  public void TouchDone()
  {
    // Called for the frame's winning rival. A transparent element also passes the press to the
    // element underneath it.
    MouseStart(TouchController.instance.TouchPos);
    if (IsClickTransparent()&&(underTransparent!=null))
    {
      underTransparent.MouseStart(TouchController.instance.TouchPos);
    }
  }

}
