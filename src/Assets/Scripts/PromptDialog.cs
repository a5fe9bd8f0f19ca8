/*
 * Shows modal prompts as a stack of dialogs kept in a ListEntity chain headed by rootDialog, and
 * all of them draw into one shared set of title, message and button meshes. The static Launch
 * creates a DialogInstance, which links itself into the chain and then fills the shared widgets.
 * ScreenUpdate ticks every instance for timeouts and finish conditions. When the head is removed,
 * by a button, the back key, CloseDialog or Finish, the new head is redrawn, or the screen is shut
 * once the chain is empty.
 */
using UnityEngine;

public class PromptDialog : BaseScreen {
	
	public enum EMode
	{
		none=0,
		YesNo,
		Ok
	}

	public enum EFinishing
	{
		none=0,		
		gameCenter,
		noSkiping
	}

	public const string okResult = "ok";
	public const string failResult = "no";
	public const string cancelResult = "cancel";

	private static PromptDialog _singleton;
		
	public TextMesh refTitleText;
	public TextMesh refMessageText;
	public TextMesh refOkButton;
	public TextMesh refNoButton;
	public TextMesh refCancelButton;
	public GameObject refCloseButton;	

	public ListEntity rootDialog;	
	
	public class DialogInstance : ListEntity
	{
		public int dialogId;		
		private IBaseEvent refEventer;
		private EMode curMode;
		private string title;
		private string msg;
		private EFinishing finCond;		
		/// <summary>
		/// A negative value means no timeout; SelfUpdate counts down only while it is zero or more.
		/// </summary>
		private float timeleft = -1;

		public DialogInstance(int id, IBaseEvent eventer, float timeout, EMode mode, EFinishing finishCondition, string sTitle, string sMsg)
		{
			dialogId = id;
			refEventer = eventer;
			timeleft = timeout;
			curMode = mode;
			title = sTitle;
			msg = sMsg;
			finCond = finishCondition;

			// Reaching the singleton here means a DialogInstance can only be built once a
			// PromptDialog has run SetupInstance.
			AddToRoot(ref PromptDialog.instance.rootDialog);
		}
		
		public IBaseEvent Eventer
		{
			get {return refEventer;}	
		}
		
		protected override void SelfUpdate()
		{
			// Counts down with Timer.RealDelta, so a timeout of 5 finishes after five seconds of
			// real delta; a timeout of 0 finishes on the first update.
			if (timeleft >= 0) 
			{			
				timeleft -= Timer.RealDelta;			
				if (timeleft <= 0) 
					Finish ();
			}	

			switch(finCond)
			{
			// Waits for GCManager to stop connecting, then closes this dialog; if Game Center is
			// still unavailable, a 5-second Ok notice without an eventer follows it.
			case EFinishing.gameCenter:
				if(!GCManager.IsConnecting())
				{
					Finish();
					if(!GCManager.IsAvailable())
						PromptDialog.Launch(LocService.GetLocString("ttlGameCenter"), LocService.GetLocString("UnableToConnect"), PromptDialog.EMode.Ok, 5.0f, null, EFinishing.none);
				}
				break;			
			}
		}
		
		public void Finish()
		{
			// This must be read before removal, because only a dialog that was the head needs the
			// next one redrawn into the shared widgets.
			bool wasOnTop = PromptDialog.instance.rootDialog == this;
			
			if (refEventer != null) 
			{			
				// A finish by timeout or condition always reports cancelResult to the eventer.
				refEventer.Execute(eBaseEventType.promptFinish, cancelResult);			
			}			
			
			RemoveFromRoot(ref PromptDialog.instance.rootDialog);
			
			if(PromptDialog.instance.rootDialog == null)			
				PromptDialog.instance.ActivateScreen(false);					
			else if(wasOnTop)			
				((DialogInstance) PromptDialog.instance.rootDialog).Launch();				
		}
		
		public void Launch()
		{
			PromptDialog.instance.refTitleText.gameObject.SetActiveRecursively(false);
			if(title != null)
			{
				PromptDialog.instance.refTitleText.gameObject.SetActiveRecursively(true);
				PromptDialog.instance.refTitleText.text = title;
			}
			
			PromptDialog.instance.refMessageText.gameObject.SetActiveRecursively(false);
			if(msg != null)
			{
				PromptDialog.instance.refMessageText.gameObject.SetActiveRecursively(true);
				PromptDialog.instance.refMessageText.text = msg;			
			}

			PromptDialog.instance.refOkButton.gameObject.SetActiveRecursively(false);			
			PromptDialog.instance.refNoButton.gameObject.SetActiveRecursively(false);
			PromptDialog.instance.refCancelButton.gameObject.SetActiveRecursively(false);
		    // The close button is hidden only for noSkiping, so the user cannot dismiss that
		    // dialog.
		    if(PromptDialog.instance.refCloseButton != null) 
				PromptDialog.instance.refCloseButton.SetActiveRecursively(finCond != EFinishing.noSkiping);
			
			// In mode none no button is shown, so only a timeout, a finish condition or
			// CloseDialog can end the dialog.
			switch(curMode)
			{
			case EMode.Ok:
				PromptDialog.instance.refOkButton.gameObject.SetActiveRecursively(true);
				GameUtils.SetTransformX(PromptDialog.instance.refOkButton.transform, 0);
				PromptDialog.instance.refOkButton.text = "Ok";					
				break;
				
			case EMode.YesNo:
				PromptDialog.instance.refOkButton.gameObject.SetActiveRecursively(true);
				PromptDialog.instance.refNoButton.gameObject.SetActiveRecursively(true);
				GameUtils.SetTransformX(PromptDialog.instance.refOkButton.transform, -100);
				GameUtils.SetTransformX(PromptDialog.instance.refNoButton.transform, 100);
				PromptDialog.instance.refOkButton.text = LocService.GetLocString("Yes");
				PromptDialog.instance.refNoButton.text = LocService.GetLocString("No");				
				break;					
			}
		}		
		
		/// <summary>
		/// Back acts as Ok in Ok mode and as No in YesNo mode; it returns false in mode none so the
		/// caller leaves the dialog open.
		/// </summary>
		public bool PressBackBtn()
		{
			bool result = false;
			switch(curMode)
			{
			case EMode.Ok:
				Eventer.Execute(eBaseEventType.promptFinish, okResult);
				result = true;
				break;
				
			case EMode.YesNo:
				Eventer.Execute(eBaseEventType.promptFinish, failResult);
				result = true;
				break;					
			}			
			return result;			
		}
	}
	
	public static PromptDialog instance
	{
		get { return _singleton; }
	}	

	protected override void PressBackButton()
	{
		// Dialogs without an eventer ignore the back key.
		if(rootDialog != null) 
		{
			DialogInstance cd = (DialogInstance) rootDialog;
			if(cd.Eventer != null)
			{
				if(cd.PressBackBtn())
					CloseDialog();
			}
		}
	}		
	
	public override bool SetupInstance()
	{
		// Only the first instance becomes the singleton; later ones return false.
		if (_singleton == null) {
			_singleton = this;			
			
			lastDialogId = 0;
			return base.SetupInstance();
		}
		
		return false;		
	}

	protected override void ScreenUpdate()
	{
		base.ScreenUpdate();
		ListEntity.UpdateAll(rootDialog);
	}	
	

	protected override void Launch()
	{
		base.Launch();
	}	
	
	public static int Launch(string title, string msg, EMode mode, float timeout, IBaseEvent eventer, EFinishing finishCondition = EFinishing.none)
	{
		if(instance == null)
			return -1;
		
		// An inactive screen is turned back on before a new dialog is added.
		if(!instance.gameObject.active)
		{
			instance.gameObject.SetActiveRecursively(true);
			instance.ActivateScreen(true);
		}

		// Each '#' in the title or message becomes a line break; ids count up from 0, and the
		// returned id is the key for CloseDialog(int).
		DialogInstance cd = new DialogInstance(instance.lastDialogId++, eventer, timeout, mode, finishCondition,
		                                       title == null ? null : title.Replace("#", "\n"), msg == null ? null : msg.Replace("#", "\n"));
		cd.Launch();
		
		return cd.dialogId;
	}
	
	public static void CloseDialog(int dialogId)
	{
		// Closing the head goes through the private CloseDialog so the next dialog is redrawn; a
		// lower dialog is unlinked quietly, without notifying its eventer. An id that is not found
		// changes nothing.
		if(((DialogInstance) instance.rootDialog).dialogId == dialogId)
		{
			instance.CloseDialog();
		}
		else
		{
			// Holds the entry before cd so RemoveFromPrev can relink around the match.
			ListEntity pd = null;
			for(DialogInstance cd = (DialogInstance) instance.rootDialog; cd != null; cd = (DialogInstance) cd.Next)
			{
				if(cd.dialogId == dialogId)
				{
					cd.RemoveFromPrev(ref instance.rootDialog, pd);
					break;
				}
				else pd = cd;
			}			
		}
	}	

	public override void Execute(eBaseEventType etype, string param)
	{
		switch(etype)
		{
		case eBaseEventType.buttonActivate:
		    if (rootDialog != null) {			
			    if(((DialogInstance) rootDialog).Eventer != null) {
				
				// Any button parameter other than okResult or failResult is reported as
				// cancelResult; the head is closed even when it has no eventer.
				if(param == okResult) {
					((DialogInstance) rootDialog).Eventer.Execute(eBaseEventType.promptFinish, okResult);
				} else if(param == failResult) {
					((DialogInstance) rootDialog).Eventer.Execute(eBaseEventType.promptFinish, failResult);
				} else {
					((DialogInstance) rootDialog).Eventer.Execute(eBaseEventType.promptFinish, cancelResult);
				}
			}
			
			CloseDialog();
		    }
		    break;
		}
	}
	
	private void CloseDialog()
	{
		// The next dialog is relaunched because every dialog shares the same widgets and they
		// still show the removed one.
		rootDialog.RemoveFromRoot(ref rootDialog);		

		if(rootDialog == null)		
			EndScreen();		
		else		
			((DialogInstance) rootDialog).Launch();		
	}
	
	/// <summary>
	/// Gives the next dialog id; SetupInstance resets it to 0.
	/// </summary>
	private int lastDialogId = 0;
}
