/*
 * A screen that adds nothing to BaseScreen's launch behavior.
 */
using UnityEngine;

public class DemonsBook : BaseScreen
{	
	protected override void Launch()
	{
		base.Launch();
	}
}
