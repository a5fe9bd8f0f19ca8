/*
 * Registers itself with TouchController on Start and unregisters on OnDestroy, so the controller
 * can ask it for tap and slide hits. Each test moves the incoming world-space rays into
 * refTransform's local space and checks them against the innerCollider shapes, stopping at the
 * first hit. The other members only store values for callers: the next link, slice number and the
 * enable and hit flags.
 */
using System.Xml.Serialization;
using UnityEngine;

public class TouchEntityCollider : MonoBehaviour, ITouchEntity
{
    #region EXTERNAL_DATA
    public bool            tapReaction;
    public bool            slideReaction;
    public BaseEvent       hitEvent;
    public float           fatTouchFactor;
    #endregion
    #region PARAMETERS
    protected ICollider[]  innerCollider;
    protected Transform    refTransform;
    /// <summary>
    /// Starts at -1 and is reset to -1 in Awake.
    /// </summary>
    private   int          _sliceNumber = -1;
    private   ITouchEntity _next;
    private   bool         _enable      = true;
    private   bool         _ishit       = false;
    #endregion
    #region METHODS

    protected void Awake()
    {
        _enable = true;
        _ishit  = false;
        _sliceNumber = -1;
    }

    private void Start()
    {
        TouchController.RegistryTouchEntity(this);
        // Overwrites any value set in the inspector with the controller's shared setting once
        // registered.
        fatTouchFactor = TouchController.instance.fatTouchFactor;
    }

    public virtual void OnDestroy()
    {
        TouchController.UnregistryTouchEntity(this);
    }

    public virtual bool IsTouch()
    {
        return tapReaction && this.gameObject.active;
    }

    public virtual bool IsSlide()
    {
        return slideReaction && this.gameObject.active;
    }

    public virtual bool Touch(Ray ray)
    {
        // With no shapes assigned, nothing can be hit.
        if(innerCollider == null)
        {
            return false;
        }
        // The origin uses the point conversion and the direction the direction conversion, so
        // position affects only the origin.
        ray.origin          = refTransform.InverseTransformPoint(ray.origin);
        ray.direction       = refTransform.InverseTransformDirection(ray.direction);
        if(fatTouchFactor > 0)
        {
            // The radius grows with the distance along the ray to the object's local origin. For
            // example, origin (0,0,-10), direction (0,0,1) and factor 0.05 give |-10| * 0.05 =
            // 0.5.
            float detectRadius  = Mathf.Abs(Vector3.Dot(ray.origin, ray.direction) * fatTouchFactor);
	        for(int i = 0; i < innerCollider.Length; ++i)
	        {
	            // Returns on the first shape that reports a hit, so the remaining shapes are not
	            // tested.
	            if(innerCollider[i].FatTraceTouch(ray, detectRadius))
	            {
	                return true;
	            }
	        }
        }
        else
        {
	        // A factor of zero or below falls back to exact ray tests with no radius.
	        for(int i = 0; i < innerCollider.Length; ++i)
	        {
	            if(innerCollider[i].TraceTouch(ray))
	            {
	                return true;
	            }
	        }

        }
        return false;
    }

    

    public virtual bool Slide(Ray from, Ray to)
    {
        if(innerCollider == null)
        {
            return false;
        }
        // Both rays are moved into the same local space before each shape compares them.
        from.origin          = refTransform.InverseTransformPoint(from.origin);
        from.direction       = refTransform.InverseTransformDirection(from.direction);
        to.origin            = refTransform.InverseTransformPoint(to.origin);
        to.direction         = refTransform.InverseTransformDirection(to.direction);
        for(int i = 0; i < innerCollider.Length; ++i)
        {
            if(innerCollider[i].TraceSlide(from, to))
            {
                return true;
            }
        }
        return false;
    }

    public virtual int SliceNumber
    {
        get { return _sliceNumber; }
        set { _sliceNumber = value; }
    }

    public ITouchEntity next 
    {
        get { return _next; }
        set { _next = value; }
    }

    public void HitEvent(bool isSlice)
    {
        if(hitEvent != null)
        {
            // A slice sends null as the extra argument and a tap sends "t".
            hitEvent.Execute(eBaseEventType.hit, isSlice ? null : "t");
        }
    }

    public bool enable
    {
        get { return _enable; }
        set { _enable = value; }
    }

    public bool ishit
    {
        get { return _ishit; }
        set { _ishit = value; }
    }

    /// <summary>
    /// Does nothing here; subclasses can override it.
    /// </summary>
    public virtual void SetSize(float size)
    {
    }
    #endregion
}
