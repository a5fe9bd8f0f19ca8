/*
 * Pause menu that shows the task panel and disables GuiManager while it is open. "continue"
 * re-enables the GUI, clears Timer.GamePause and closes the screen. "exit" posts the session and
 * returns to the main screen.
 */
using UnityEngine;

public class PauseScreen : BaseScreen {
	protected override void Launch()
	{		
		base.Launch();

		TaskGui.instance.Activate(true);
		GuiManager.instance.ActivateManager(false);

	}
	
	protected override void EndScreen()
	{
		TaskGui.instance.Activate(false);

		base.EndScreen();

	}
	
	public override void Execute(eBaseEventType etype, string param)
	{
		switch(etype)
		{
		case eBaseEventType.buttonActivate:
			PressButton(param);
			break;
		}
	}
	
	private void PressButton(string btnId)
	{
		switch(btnId)
		{		
		case "continue":
			GuiManager.instance.ActivateManager(true);
		    Timer.GamePause = false;
			ActivateScreen(false);			
			break;

		case "exit":
			MainEventProcessor.instance.PostSession();			
			ActivateScreen(false);
			MainEventProcessor.instance.Execute(eBaseEventType.startMainScreen, null);
			break;		
		}
	}
	
	protected override void PressBackButton()
	{
		// The back key and the menu key both resume the game rather than exit.
		PressButton("continue");		
	}

	protected override void PressMenuButton ()
	{
		PressButton ("continue");
	}	
}
