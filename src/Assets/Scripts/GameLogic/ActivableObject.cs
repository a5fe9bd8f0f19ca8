/*
 * Shows a scene object on demand, optionally after a delay, and spawns an effect and a sound when
 * it launches. ActivableObjectDelayed adds an outer wait: it hides the object, counts down, then
 * calls ActivableObject.Start, and after that it forwards each Update so the inner activation
 * delay can run. Both timers use -1 to mean "not running" and count down by Timer.AbsoluteDelta,
 * so the owner calls Start once and then Update every frame.
 */
using UnityEngine;

[System.Serializable]
public class ActivableObjectDelayed
{
	public float					delay;	
	public ActivableObject			refObj = new ActivableObject();

	private float timeout = -1.0f;
	
	public void Start()
	{
		if (delay > 0.0f) {
			timeout = delay;
			refObj.ForceHide();
		} else {
			timeout = -1.0f;
			Launch();
		}
	}

	public void Update()
	{
		if (timeout < 0.0f) {
			refObj.Update();
		} else {
			timeout -= Timer.AbsoluteDelta;
			if (timeout <= 0.0f) {
				timeout = -1.0f;
				Launch();
			}
		}
	}

	void Launch()
	{
		refObj.Start();
	}
}

[System.Serializable]
public class ActivableObject
{
	public GameObject 				refObj;
	public float					activateDelay;
	public Vector3					effectOffset = Vector3.zero;
	public EffectManager.FxDescribe	effectFx = new EffectManager.FxDescribe();
	public SoundSystem.SoundDescr	sndLaunch = new SoundSystem.SoundDescr();

	private bool	enable = false;
	public bool IsEnable { get { return enable; } }
	
	private float	activateTimeout = -1.0f;
	
	public void Start()
	{
		// Repeated Start calls are ignored until ForceHide clears enable, so the effect and sound
		// play once per activation.
		if (enable) {
			return;
		}
		enable = true;
		activateTimeout = -1.0f;

		if (refObj != null) {
			if (activateDelay <= 0.0f) {
				refObj.SetActiveRecursively(true);
			} else {
				refObj.SetActiveRecursively(false);
				activateTimeout = activateDelay;
			}
			if (effectFx.prefab != null) {
				// effectOffset is in refObj's local space, and TransformPoint turns it into a
				// world position; the effect and sound fire here even when showing the object is
				// delayed.
				EffectManager.instance.CreateEffect(effectFx, refObj.transform.TransformPoint(effectOffset), Vector3.forward);
			}
			if (sndLaunch.clip != null) {
				SoundSystem.instance.PlaySound (sndLaunch);
			}
		}
	}

	public void ForceHide()
	{
		enable = false;
		if (refObj != null) {
			refObj.SetActiveRecursively(false);
		}
	}

	public void Update()
	{
		if (!enable) {
			return;
		}
		if (activateTimeout >= 0.0f) {
			activateTimeout -= Timer.AbsoluteDelta;
			if (activateTimeout <= 0.0f) {
				activateTimeout = -1.0f;
				refObj.SetActiveRecursively(true);
			}
		}
	}

	void End()
	{
		enable = false;
	}
}
