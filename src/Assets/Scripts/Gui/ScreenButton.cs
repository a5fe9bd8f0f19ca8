using UnityEngine;

public class ScreenButton : ScreenElement
{
  // event that that should be sent on the press of the button
  public BaseEvent eventer;
  public eBaseEventType eventType;
  public string eventParam;

  // material to use for the button if it is active
  public Material activeMaterial;
  // material that should apply on unpressed image
  public Material inactiveMaterial;

  // render element of the button
  public MeshRenderer render;
  public bool autoMatChange = true;

  // button rectangle multiplier
  public Vector2 rectScale = Vector2.one;

  // that is live image button
  public bool isMovedElement = false;
  public bool isEnabled = true;

  // image prev
  private Vector2 prevPos = Vector2.zero;

  // text to control on button
  public TextMesh textMesh = null;
  // text materials
  public Material textMatBase;
  public Material textMatSel;
  public Material textMatDis;
  private Renderer textRender = null;

  /// <summary>
  /// Every touch change restyles the button.
  /// </summary>
  protected override bool IsTouched
  {
    get
    {
      return base.IsTouched;
    }
    set
    {
      base.IsTouched = value;
      UpdateMaterial();
    }
  }


  public void Awake()
  {
    clickable = true;
    textRender = (textMesh == null) ? null : textMesh.renderer;
  }

  /** camera that is using for the dimension */
  public Camera refCam = null;

  /** flag that means we need to recalculate size */
  private bool needRecalculate;

  public void Start()
  {

    if (eventer == null)
    {
      eventer = MainEventProcessor.instance;
    }
    needRecalculate = true;
    if (!isEnabled)
    {
      UpdateMaterial();
    }
  }

  public void OnEnable()
  {
    needRecalculate = true;
  }

  public void Update()
  {
    // Moving elements are compared with the last measured position each frame. Static ones are
    // measured only after Start, OnEnable or SetText.
    if (!needRecalculate && isMovedElement)
    {
      if (!Mathf.Approximately(prevPos.x, transform.position.x) || !Mathf.Approximately(prevPos.y, transform.position.y))
      {
        needRecalculate = true;
      }
    }
    // Nothing is measured until a camera is known. The first camera that renders the button
    // supplies it.
    if (needRecalculate && (refCam != null))
    {
      RecalculateRect();
    }
  }

  private void OnWillRenderObject()
  {
    if (refCam == null)
    {
      refCam = Camera.current;
    }
  }

  /**
   * function that recalculates the button rectangle in according to the screen
   */
  private void RecalculateRect()
  {
    if (refCam == null)
    {
      return;
    }
    Vector3 center, size;
    if (render != null)
    {
      center = refCam.WorldToScreenPoint(render.bounds.center);
      // Projected extents give the half size in pixels, which is doubled below.
      size = refCam.WorldToScreenPoint(render.bounds.center + render.bounds.extents) - center;
    }
    else if (textRender != null)
    {
      center = refCam.WorldToScreenPoint(textRender.bounds.center);
      size = refCam.WorldToScreenPoint(textRender.bounds.center + textRender.bounds.extents) - center;
    }
    else
    {
      center = refCam.WorldToScreenPoint(transform.position);
      // With no renderer, the local scale is taken as the world size around the position.
      size = refCam.WorldToScreenPoint(transform.position + 0.5f * transform.localScale) - center;
    }
    rect.width = size.x * 2 * rectScale.x;
    rect.height = size.y * 2 * rectScale.y;
    // Set after the size, so the rectangle is centred with its new width and height.
    rect.center = center;

    prevPos.x = transform.position.x;
    prevPos.y = transform.position.y;
    needRecalculate = false;
  }

  private void UpdateMaterial()
  {
    if (isEnabled)
    {
      if (autoMatChange)
      {
        if (render != null)
        {
          Material mat = IsTouched ? activeMaterial : inactiveMaterial;
          if (mat != null)
          {
            render.material = mat;
          }
        }
        if (textRender != null)
        {
          Material mat = IsTouched ? textMatSel : textMatBase;
          if (mat != null)
          {
            textRender.material = mat;
          }
        }
      }
    }
    else
    {
      if ((textMatDis != null) && (textRender != null))
      {
        textRender.material = textMatDis;
      }
    }
  }

  // button click response
  protected override void DoClickReaction()
  {
    // Inactive or disabled buttons send no event and skip the base reaction.
    if (!gameObject.active || !isEnabled)
    {
      return;
    }
    base.DoClickReaction();
    if (eventer != null)
    {
      eventer.Execute(eventType, eventParam);
    }
  }

  public void SetText(string text)
  {
    if (textMesh != null)
    {
      textMesh.text = text;
      needRecalculate = true;
    }
  }

  public bool EnableButton
  {
    get
    {
      return isEnabled;
    }
    set
    {
      isEnabled = value;
      UpdateMaterial();
    }
  }
}
