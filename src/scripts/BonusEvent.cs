/*
 * Takes the assigned bonus when a hit event arrives, then runs base event handling.
 */
using UnityEngine;

public class BonusEvent : BaseEvent
{
	public BaseBonus    bonus = null;
	
	public override void Execute (eBaseEventType etype, string param)
	{
		if (etype == eBaseEventType.hit)
		{
			bonus.Take();
		}
		base.Execute(etype, param);
	}
}
