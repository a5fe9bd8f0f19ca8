/*
 * Runs one in-app purchase or restore as a self-created component behind a "connecting" dialog.
 * LaunchPurchase creates the GameObject, opens the dialog and starts InappPurchase. Update then
 * moves through connecting, connected and purchasing once per frame and sends a single buy or
 * restore request. On an ok response it grants the item. FinishPurchase then closes the dialog and
 * clears the singleton.
 */
using UnityEngine;

public class PurchasePrompt : BaseEvent {
	
	static private PurchasePrompt _singleton;
	
    private int mPurchaseIndex = -1;
	private bool mIsRestore = false;
    private int mPromptId = -1;

	static public PurchasePrompt instance
	{
		get { return _singleton; }
	}
	
	static public void LaunchPurchase(int purchaseIndex, bool isRestore)
	{
		// Only one purchase runs at a time, so a call made while the singleton is set is ignored.
		if (_singleton != null) 
			return;

		GameObject go = new GameObject("purchase");
		if (go == null)
			return;
		
		_singleton = go.AddComponent<PurchasePrompt>();
		if (_singleton == null) {
			Destroy(go);
			return;
		}
		
		_singleton.mPurchaseIndex = purchaseIndex;
		_singleton.mIsRestore = isRestore;
				
		_singleton.buyState = eBuyState.connecting;
		// The dialog id is kept so that FinishPurchase can close this dialog.
		_singleton.mPromptId = PromptDialog.Launch("", "connecting", PromptDialog.EMode.none, -1.0f, 
		                                         _singleton, PromptDialog.EFinishing.noSkiping);

		InappPurchase.StartPurchase();
		
		_singleton.gameObject.SetActiveRecursively(true);
	}
	
	private void Update()
	{
		switch(buyState)
		{
		case eBuyState.connecting:
			if(InappPurchase.IsPurchaseReady())
				buyState = eBuyState.connected;
			break;
		case eBuyState.connected: {
			if(mIsRestore)
			    InappPurchase.RequestForRestore();
			else
                InappPurchase.RequestForBuy(mPurchaseIndex);
			// Switching straight to purchasing ensures the buy or restore request is sent only
			// once.
			buyState = eBuyState.purchasing;
			break;
		}
		case eBuyState.purchasing:
			string response = InappPurchase.GetResponseForBuy();
			// An empty response means the purchase is still waiting. Any non-empty response ends
			// the purchase, but only okResult grants anything.
			if(!string.IsNullOrEmpty(response))
			{
				if(string.Compare(response, PromptDialog.okResult) == 0)
				{
					if(mIsRestore)
						ConfirmPurchase(3);
					else
			            ConfirmPurchase(mPurchaseIndex);
				}				
				FinishPurchase();
			}
			break;
		}
	}
	
	// finish work with buying
	private void FinishPurchase()
	{		
		buyState = eBuyState.none;		
		if(mPromptId != -1)
		{
			PromptDialog.CloseDialog(mPromptId);
			mPromptId = -1;
		}
		
		// Clearing the singleton allows the next LaunchPurchase to run.
		_singleton = null;
		Destroy(this);
	}
	
	// confirm buy item
	// purchaseIndex - index of item bought
	private void ConfirmPurchase(int purchaseIndex)
	{
		// count of gem is increased for this number
		int gemcountchange=0;
		switch(purchaseIndex)
		{
		case 0:
			gemcountchange = 1000;
			break;
		case 1:
			gemcountchange = 2000;
			break;
		case 2:
			gemcountchange = 3000;
			break;
		case 3:
			// Rank is raised to 12 and the rankunlock flag is stored only if rank is below 12, so
			// a repeated grant changes nothing.
			if(ProfileData.instance.GetIntData(ProfileData.eDataId.playerrank) < 12) 
			{
			    PlayerPrefs.SetInt("rankunlock", 1);
			    ProfileData.instance.SetData(ProfileData.eDataId.playerrank, 12);
			    if(TaskGui.IsVisible && TaskGui.instance != null && TaskGui.instance.rankNum != null)
				   TaskGui.instance.rankNum.text = "" + 12;
			    if(TaskManager.instance != null)
				   TaskManager.instance.ResetTask();
		    }
			break;
		case 4:
			// Item 4 unlocks the full version once. It then refreshes the active checkers, the
			// tasks when the player is at rank 3, and the main fold.
			if(!GameStats.IsFullVersion)
			{				
				GameStats.IsFullVersion = true;
				CheckerFullVersion.UpdateAllActiveCheckers();
				if(PlayerController.instance.Rank == 3)
				{
					TaskManager.instance.ResetTask();					
					if(TaskGui.IsVisible)
						TaskGui.instance.UpdateAfterFullVersion();
				}
				if(MenuManager.instance.foldMain.gameObject.active)
					MenuManager.instance.foldMain.gameObject.SetActiveRecursively(true);
			}
			break;
		}
		
		// Only items 0 to 2 reach this branch. For example, item 1 with 500 gems saves 2500.
		if(gemcountchange > 0)
		{
			// recalculate and save new count of gems
			int gemcount = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt)+gemcountchange;
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, gemcount);			
				
	        InterfaceManager.instance.UpdateGems();
		   		
		    if(TaskGui.IsVisible && TaskGui.instance.gemsCounter != null)
			   TaskGui.instance.gemsCounter.text = "" + gemcount;
		}		  
	}

	private eBuyState buyState = eBuyState.none;
	
	private enum eBuyState
	{
		none=0,
		connecting,
		connected,
		purchasing,
	}
}
