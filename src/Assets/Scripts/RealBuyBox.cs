/*
 * Store box for real-money purchases, opened through ShowBox and only in the full version. Item
 * buttons move a selector and set purchaseContextIndex. A buyItem event or the restore button
 * starts InappPurchase, and ScreenUpdate moves through connecting, connected and purchasing each
 * frame, granting the item on an ok response. While the box is open it raises
 * InterfaceManager.touchRivalLimit. EndScreen puts the saved limit back, ends the purchase
 * session, sends cancelResult to the caller's eventer and refreshes the store.
 */
using UnityEngine;

public class RealBuyBox : BaseScreen {
	private static RealBuyBox _singleton;	
	
	public TextMesh describeText;	
	public Transform selector;
	public Transform[] items;

	public GameObject statusLine;

	public ScreenButton btnBuy;
	public ScreenButton btnRestore;

	// distance in z-axis, beyond which interface elements cannot react on touch
	public float zOrderLimit = 10.0f;
	
	/// <summary>
	/// Holds the touchRivalLimit saved in Launch, which EndScreen writes back. The two must stay
	/// paired.
	/// </summary>
	private float oldTouchRivalLimit = -10000.0f;

	private bool isRestoring;
	private int purchaseContextIndex;
	/// <summary>
	/// This is the eventer passed to ShowBox. It is sent promptFinish with cancelResult when the
	/// box ends.
	/// </summary>
	private BaseEvent refResultEventer;

	static public RealBuyBox instance
	{
		get { return _singleton; }
	}	
	
	public override bool SetupInstance()
	{
		if (_singleton == null)
		{
			_singleton = this;
			
			return base.SetupInstance();
		}
		return false;
	}
	
	protected override void ScreenUpdate()
	{
		base.ScreenUpdate();
		
		switch(buyState)
		{
		case eBuyState.connecting:
			if(InappPurchase.IsPurchaseReady())
				buyState = eBuyState.connected;
			break;
		case eBuyState.connected:
			if(isRestoring)
			    InappPurchase.RequestForRestore();
			else
			    InappPurchase.RequestForBuy(purchaseContextIndex);
			// Changing state right after the request keeps it from being sent again on the next
			// frame.
			buyState = eBuyState.purchasing;
			break;
		case eBuyState.purchasing:
			string response = InappPurchase.GetResponseForBuy();
			// A non-empty response ends the wait, and only okResult grants the item.
			if(!string.IsNullOrEmpty(response))
			{
				if(string.Compare(response, PromptDialog.okResult) == 0)
				{
					if(isRestoring)
                        ConfirmPurchase(3);
					else
					    ConfirmPurchase(purchaseContextIndex);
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
		if(statusLine != null)
			statusLine.SetActiveRecursively(false);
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
			if(ProfileData.instance.GetIntData(ProfileData.eDataId.playerrank) < 12) 
			{
			    // This flag also lets StartRestore grant the unlock later without contacting the
			    // store.
			    PlayerPrefs.SetInt("rankunlock", 1);
			    ProfileData.instance.SetData(ProfileData.eDataId.playerrank, 12);
			    if(TaskGui.IsVisible && TaskGui.instance != null && TaskGui.instance.rankNum != null)
				   TaskGui.instance.rankNum.text = "" + 12;
			    if(TaskManager.instance != null)
				   TaskManager.instance.ResetTask();
		    }
			break;
		}
		
		if(gemcountchange > 0)
		{
			// recalculate and save new count of gems
			int gemcount = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt)+gemcountchange;
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, gemcount);
				
			InterfaceManager.instance.UpdateGems();
		   		
		    if(TaskGui.IsVisible && TaskGui.instance.gemsCounter != null)
			   TaskGui.instance.gemsCounter.text = "" + gemcount;
		}

		// Any confirmed purchase closes the box, including a restore when rank is already 12.
		CloseBox();
	}
	
	protected override void Launch()
	{
		base.Launch();		
	
		oldTouchRivalLimit = InterfaceManager.instance.touchRivalLimit;
		// The limit becomes the box's z plus zOrderLimit. For example, a box at z 5 with the
		// default 10 gives 15.
		InterfaceManager.instance.touchRivalLimit = transform.position.z + zOrderLimit;
		
		// Each opening starts on the first item with no purchase running.
		SetPurchaseContext(0);		
		buyState = eBuyState.none;		
		if(statusLine != null)
			statusLine.SetActiveRecursively(false);
	}
	
	public static void ShowBox(BaseEvent refEventer = null)
	{
		if(!GameStats.IsFullVersion)
			return;

		if(instance == null)
			return;
		
		// An already open box is left alone, so refEventer is taken only when the box is first
		// opened.
		if(!instance.gameObject.active)
		{
			instance.refResultEventer = refEventer;
			instance.gameObject.SetActiveRecursively(true);
			instance.ActivateScreen(true);
		}		
	}
	
	public override void Execute(eBaseEventType etype, string param)
	{
		switch(etype)
		{
		case eBaseEventType.buyItem:			
			StartPurchase();
			break;		
		case eBaseEventType.buttonActivate:
			PressButton(param);			
			break;
		}
	}

	private void StartPurchase()
	{		
		isRestoring = false;
		InappPurchase.StartPurchase();		
		buyState = eBuyState.connecting;		
		if(statusLine != null)
			statusLine.SetActiveRecursively(true);
	}
	
	private void StartRestore()
	{		
		if(PlayerPrefs.GetInt("rankunlock", 0) != 0)
		{
			// if rank has been already unlocked by purchase previously
			// then no need to do any request to Apple shop
			ConfirmPurchase(3);
			FinishPurchase();
		}
		else
		{
		    isRestoring = true;
		    InappPurchase.StartPurchase();		
		    buyState = eBuyState.connecting;
		    if(statusLine != null)
			    statusLine.SetActiveRecursively(true);
		}
	}
	
	private void PressButton(string btnId)
	{		
		switch(btnId)
		{
		case "cancel":
			CloseBox();
			break;
		
		case "purchase1":
		{
			// Selection changes are ignored while a purchase is in progress.
			if(buyState == eBuyState.none)
				SetPurchaseContext(0);
		}
		break;		

		case "purchase2":
		{
			if(buyState == eBuyState.none)
				SetPurchaseContext(1);
		}
		break;		

		case "purchase3":
		{
			if(buyState == eBuyState.none)
				SetPurchaseContext(2);
		}
		break;		
		
		case "purchase4":
		{
			if(buyState == eBuyState.none)
				SetPurchaseContext(3);
		}
		break;		
			
		case "restore":
			StartRestore();
			break;
		}	
	}	
	
	protected override void PressBackButton()
	{		
		PressButton("cancel");		
	}
	
	
	private void SetPurchaseContext(int purchaseIndex)
	{
		purchaseContextIndex = purchaseIndex;		
		
		Vector3 pos;
		if(selector != null)
		{
			pos = selector.position;
			// An out-of-range index leaves the selector where it is. Only x and y follow the item,
			// and z keeps the selector's own depth.
			if(items != null && purchaseIndex >= 0 && purchaseIndex < items.Length)
				pos = items[purchaseIndex].position;
			pos.z = selector.position.z;
			selector.position = pos;
		}
		
		if(describeText != null)
			describeText.text = LocService.GetLocString("descr_purchase" + (purchaseIndex+1));
		
		bool purchaseEnable = true;
		bool restoreEnable = false;
		// special conditions for fourth purchase
		if(purchaseIndex == 3)
		{
			if(PlayerPrefs.GetInt("rankunlock", 0) != 0)
				purchaseEnable = false;
			
			// can do restore only if new personage (rank 12) is locked
			if(PlayerController.instance.Rank < 12)
				restoreEnable = true;
			else
				purchaseEnable = false;
		}
			
		if(btnBuy != null)
			btnBuy.EnableButton = purchaseEnable;			
		
		if(btnRestore != null)
			btnRestore.EnableButton = restoreEnable;
	}
	
	private void CloseBox()
	{		
		EndScreen();		
	}
	
	protected override void EndScreen()
	{
		InterfaceManager.instance.touchRivalLimit = oldTouchRivalLimit;
		
		base.EndScreen();
		// Ending the InappPurchase session and resetting the state means a closed box stops
		// polling for a response.
		InappPurchase.FinishPurchase();		
		buyState = eBuyState.none;		
		if(refResultEventer != null)
			refResultEventer.Execute(eBaseEventType.promptFinish, PromptDialog.cancelResult);
		
		if(StoreScreen.instance != null)
			StoreScreen.instance.UpdateItems();		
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
