/*
 * Base logic node that only records a state value: Launch moves straight to processed, Progress is
 * always 1, and ForceFinish and EventIn do nothing unless overridden.
 */
using UnityEngine;

public class LLogicItem : MonoBehaviour, ILogicItem
{
	public enum eState
	{
		none,
		delay,
		prepared,
		processed,
		finishing,
		end
	}

	public eState curState;
	
	public virtual void Launch()
	{
		ToState(eState.processed);
	}
	public virtual void ForceFinish()
	{
	}
	public virtual float Progress
	{
		get
		{
			return 1f;
		}
	}
	public virtual void EventIn(eLogicEventType evtype, ILogicItem fromItem)
	{
	}
	
	public virtual void ToState(eState newState)
	{
		curState = newState;
	}
}
