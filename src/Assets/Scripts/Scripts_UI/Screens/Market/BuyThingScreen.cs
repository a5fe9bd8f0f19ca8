/*
 * A purchase dialog that is only reached through a static singleton. StartBuying stores the cost
 * and the caller's event target, fills the price, title, message, icon and gem total, and
 * activates the screen. Button events go through Execute to PressButton, and "buyOffer" takes the
 * cost from the profile's gem count when there are enough gems. Otherwise it opens RealBuyBox with
 * this screen as its target. When the screen ends, the caller gets promptFinish "ok" only after a
 * completed purchase.
 */
using UnityEngine;

public class BuyThingScreen : BaseScreen
{
	/// <summary>
	/// Set by the first SetupInstance call; StartBuying dereferences it, so that call must come
	/// first.
	/// </summary>
	private static BuyThingScreen _singleton;
	
	public TextMesh 		purchaseTitle;
	public TextMesh 		purchaseMsg;
	public TextMesh 		purchasePrice;
	public Renderer 		purchaseIcon;
	
	public TextMesh			totalGems;
	
	/// <summary>
	/// Captured by StartBuying and compared with the gem count when "buyOffer" is pressed.
	/// </summary>
	private int				purchaseCost = 0;
	/// <summary>
	/// Caller's event target; EndScreen reports the outcome to it.
	/// </summary>
	private BaseEvent		resultEventer = null;
	
	//result buying: 0 - none, 1 - success
	private int				dialogResult = 0;
	
	
	public static BuyThingScreen instance {
		get {
			return _singleton;
		}
	}
	
	public static void StartBuying(string buyTitle, string buyMsg, Material iconMat, int cost, BaseEvent refEventer, bool showTotalGems)
	{
		_singleton.resultEventer = refEventer;
		_singleton.purchaseCost = cost;
		// Reset so that a success from an earlier dialog is not reported again for this one.
		_singleton.dialogResult = 0;
		
		if (_singleton.purchasePrice != null) {
			_singleton.purchasePrice.text = string.Empty + cost;
		}
		
		_singleton.ActivateScreen(true);
				
		if (_singleton.purchaseTitle != null) {
			// An empty title hides the title object instead of leaving the previous text.
			if (string.IsNullOrEmpty(buyTitle)) {
				_singleton.purchaseTitle.gameObject.active = false;
			}
			else {
				_singleton.purchaseTitle.text = buyTitle;
			}
		}
		if (_singleton.purchaseMsg != null) {
			if (string.IsNullOrEmpty(buyMsg)) {
				_singleton.purchaseMsg.gameObject.active = false;
			}
			else {
				_singleton.purchaseMsg.text = buyMsg;
			}
		}
		if (_singleton.purchaseIcon != null) {
			if (iconMat == null) {
				_singleton.purchaseIcon.gameObject.active = false;
			}
			else {
				_singleton.purchaseIcon.material = iconMat;
			}
		}
		
		if (_singleton.totalGems != null) {
			_singleton.totalGems.gameObject.SetActiveRecursively(showTotalGems);
		}
	}

	protected override void Launch()
	{
		base.Launch();
		
		UpdateTotalGems();
	}
	
	protected override void EndScreen()
	{
		base.EndScreen();
		
		// A result of 0 (cancel, back or closed without buying) notifies nobody; 1 is reported as
		// "ok".
		if (resultEventer != null && dialogResult != 0) {
			resultEventer.Execute(eBaseEventType.promptFinish, dialogResult > 0 ? "ok" : "no");
		}
	}
	
	
	public override void Execute (eBaseEventType etype, string param)
	{
		switch (etype) {
		case eBaseEventType.buttonActivate:
			PressButton(param);
			break;
			
		// RealBuyBox is given this screen as its target, so its promptFinish arrives here and the
		// displayed gem total is re-read.
		case eBaseEventType.promptFinish:
			UpdateTotalGems();
			break;			
		}
	}
	
	public override bool SetupInstance()
	{
		// Only the first instance claims the singleton and runs base setup; later ones return
		// false.
		if (_singleton == null) {
			_singleton = this;
			return base.SetupInstance();
		}
		return false;
	}
	
	void PressButton(string btnId)
	{
		switch(btnId) {
		case "cancel":
			dialogResult = 0;
			ActivateScreen(false);
			break;
			
		case "buyreal":
			RealBuyBox.ShowBox(this);
			break;
			
		case "buyOffer":
			// Example: with 30 gems and a cost of 50, RealBuyBox opens and the dialog stays open.
			// With 80 gems, 30 remain, the result becomes 1 and the dialog closes.
			if (ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) < purchaseCost) {
				RealBuyBox.ShowBox(this);
			}
			else {
				ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) - purchaseCost);
				dialogResult = 1;
				ActivateScreen(false);
			}								
			break;
		}
	}
	
	
	protected override void PressBackButton()
	{
		PressButton("cancel");
	}
	
	void UpdateTotalGems()
	{
		if (totalGems != null) {
			totalGems.text = string.Empty + ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
		}
	}
}
