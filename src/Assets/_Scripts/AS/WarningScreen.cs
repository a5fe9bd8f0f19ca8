/*
 * Fades a set of renderers in, pulses their alpha between alphaMax and alphaMin, then fades them
 * out, all driven by a state machine. OnWithTimeout starts it at fadein. When fadein ends, the
 * idle timeout is loaded and the state alternates between idleDown and idleUp every timeIdle
 * seconds until that timeout runs out. Then fadeout leads to inactive, which deactivates the
 * object.
 */
using UnityEngine;

public class WarningScreen : MonoBehaviour
{
	public enum eWarningState
	{
		none = 0,
		inactive,
		fadein,
		idleUp,
		idleDown,
		fadeout
	}
	
	public Renderer[] refRenders;
	public LayoutTransform[] layouts;
	
	public float curTime;
	public float curTimeout;
	
	public float timeIn = 0.3f;
	public float timeOut = 0.2f;
	public float timeIdle = 0.8f;
	
	public float alphaMax = 1.0f;
	public float alphaMin = 0.5f;
	
	public eWarningState curState = eWarningState.inactive;
	public float idleTimeout = 1.0f;
	
	public float timemul = 1.0f;
	
	void Start()
	{
		SetupLayouts();
	}
	void SetupLayouts()
	{
		LayoutTransform.ApplyArray(layouts, null);
	}
	
	// Update is called once per frame
	void Update()
	{
		if(curState==eWarningState.inactive)
			return;
		
		// Timers only count down while non-negative, so the -1 set when a fade starts keeps
		// curTimeout from expiring during the fade.
		if(curTime>=0.0f) curTime -= Timer.AbsoluteDelta;
		if(curTimeout>=0.0f) curTimeout -= Timer.AbsoluteDelta;
		
		switch(curState)
		{
		// timemul is 1/timeIn, so curTime*timemul runs from 1 to 0. With timeIn 0.3 and curTime
		// 0.15 the factor is 0.5 and alpha is half of alphaMax, reaching alphaMax as the fade
		// ends.
		case eWarningState.fadein:
			if(curTime<=0.0f)
			{
				curTimeout = idleTimeout;
				SetupTimemulByTime(timeIdle);
				SetState(eWarningState.idleDown);
			}
			else
				SetAlpha(Mathf.Lerp(alphaMax, 0.0f, curTime*timemul));
			break;
		case eWarningState.fadeout:
			if(curTime<=0.0f)
				SetState(eWarningState.inactive);
			else
				SetAlpha(Mathf.Lerp(0.0f, alphaMax, curTime*timemul));
			break;
		case eWarningState.idleUp:
		case eWarningState.idleDown:
			if(curTimeout<=0.0f)
				SetState(eWarningState.fadeout);
			else if(curTime<=0.0f)
				SetState((curState==eWarningState.idleUp) ? eWarningState.idleDown : eWarningState.idleUp);
			else
			{
				// The idle phases reuse the timemul set from timeIdle: idleDown goes from alphaMax
				// down to alphaMin, and idleUp goes back up.
				if(curState==eWarningState.idleUp)
					SetAlpha(Mathf.Lerp(alphaMax, alphaMin, curTime*timemul));
				else
					SetAlpha(Mathf.Lerp(alphaMin, alphaMax, curTime*timemul));
			}
			break;
		}
	}
	
	void SetupTimemulByTime(float t)
	{
		// A duration of zero or less falls back to a factor of 1.
		timemul = (t>0.0f) ? (1.0f/t) : 1.0f;
	}
	
	void SetState(eWarningState newSt)
	{
		// Asking for the current state again does nothing, so its timer is not restarted.
		if(curState==newSt)
			return;
		
		switch(newSt)
		{
		case eWarningState.fadein:
			gameObject.SetActiveRecursively(true);
			curTime = timeIn;
			curTimeout = -1.0f;
			SetAlpha(0.0f);
			SetupTimemulByTime(timeIn);
			break;
		case eWarningState.fadeout:
			curTime = timeOut;
			curTimeout = -1.0f;
			SetAlpha(alphaMax);
			SetupTimemulByTime(timeOut);
			break;
		case eWarningState.idleUp:
			curTime = timeIdle;
			SetAlpha(alphaMin);
			break;
		case eWarningState.idleDown:
			curTime = timeIdle;
			SetAlpha(alphaMax);
			break;
		case eWarningState.inactive:
			gameObject.SetActiveRecursively(false);
			break;
		}
		
		curState = newSt;
	}
	
	void SetAlpha(float alpha)
	{
		for(int i=0;i<refRenders.Length;++i)
		{
			if(refRenders[i]!=null)
			{
				Color col = refRenders[i].material.color;
				col.a = alpha;
				refRenders[i].material.color = col;
			}
		}
	}
	
	public bool IsWarning
	{
		get { return (gameObject.active && (curState!=eWarningState.inactive) && (curState!=eWarningState.fadeout)); }
	}
	
	public void OnWithTimeout(float timeoutForIdle)
	{
		if(IsWarning)
			return;
		
		idleTimeout = timeoutForIdle;
		// run fadein
		SetState(eWarningState.fadein);
	}
	
	public void ChangeTimeout(float timeoutForIdle)
	{
		if(IsWarning)
		{
			// already visible - just changed timer
			curTimeout = timeoutForIdle;
		}
		else
			OnWithTimeout(timeoutForIdle);
	}
	
	public void ForceHide()
	{
		if(curState==eWarningState.inactive)
			return;
		if(curState==eWarningState.fadeout)
			return;
		
		SetState(eWarningState.fadeout);
	}
	
}
