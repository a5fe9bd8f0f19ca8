/*
 * Registers the first MainScreen as a static singleton. Its update and launch hooks only defer to
 * the base screen.
 */
using UnityEngine;

public class MainScreen : BaseScreen {
	
	private static MainScreen _singleton;
	
	public static MainScreen instance
	{
		get { return _singleton; }
	}
	
	public override bool SetupInstance()
	{
		if (_singleton == null) {
			_singleton = this;			
			return true;
		}
		return false;		
	}
	
	protected override void ScreenUpdate()
	{
		base.ScreenUpdate();
	}	

	protected override void Launch()
	{
		base.Launch();
	}	
}
