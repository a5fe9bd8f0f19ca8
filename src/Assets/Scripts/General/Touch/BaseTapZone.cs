using UnityEngine;

// zone that takes a touch for itself (no slice trail); interface layer zones use the interface camera ray
public class BaseTapZone : MonoBehaviour, ITouchZone
{
	public const int	interfaceLayer = 30;

	protected ICollider	tapCollider;
	protected Transform	refTransform;
	protected bool		isTouched = false;
	private ITouchZone	_next;

	protected void Awake()
	{
		refTransform = transform;
		isTouched = false;
	}

	private void Start()
	{
		TouchController.RegistryTapZone(this);
	}

	public virtual void OnDestroy()
	{
		TouchController.UnregistryTapZone(this);
	}

	public virtual ITouchZone StartTouch(Ray gameRay, Ray guiRay)
	{
		// Interface-layer zones are hit-tested with the GUI camera ray, all others with the game
		// ray.
		Ray ray = gameObject.layer != interfaceLayer ? gameRay : guiRay;
		if(gameObject.active && tapCollider != null && tapCollider.TraceTouch(ray))
		{
			isTouched = true;
			return this;
		}
		// Zones form a chain. The first zone hit takes the touch, and misses pass it down.
		if(_next != null)
		{
			return _next.StartTouch(gameRay, guiRay);
		}
		return null;
	}

	public virtual bool MoveTouch(Ray to)
	{
		// Sliding off reports false but keeps isTouched until EndTouch.
		return isTouched && gameObject.active && tapCollider.TraceTouch(to);
	}

	public virtual void EndTouch()
	{
		isTouched = false;
	}

	public ITouchZone next
	{
		get { return _next; }
		set { _next = value; }
	}
};
