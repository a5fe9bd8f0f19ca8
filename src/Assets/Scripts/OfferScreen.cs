/*
 * Offers the player a gem-priced bonus before a game starts. Launch fills the texts and picks the
 * price material. PressButton either spends offerCost gems on "buyOffer", skips with "next", or
 * opens RealBuyBox. Both "buyOffer" and "next" close the screen and resume startup through
 * MainEventProcessor. IsNeedOffer decides whether the screen is worth showing at all.
 */
using UnityEngine;

public class OfferScreen : BaseScreen {
	
	private static OfferScreen _singleton;
	public TextMesh offerDescribe;		
	public TextMesh totalGems;
	public TextMesh offerPrice;		
	public Material offerEnable;
	public Material offerDisable;


	static public OfferScreen instance
	{
		get { return _singleton; }
	}

	protected override void Launch()
	{
		base.Launch();	

		if(offerDescribe != null)
		    offerDescribe.text= LocService.GetLocString("offerDescrGemsTap");
			
		if(totalGems != null)
           totalGems.text = "" + ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
	
	    if(offerPrice != null)			
		   offerPrice.renderer.material = (ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) >= offerCost ? offerEnable : offerDisable);
	}

	protected override void EndScreen()
	{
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

	public override bool SetupInstance()
	{
		if (_singleton == null) 
		{
			_singleton = this;			

			return base.SetupInstance();
		}		
		return false;	
	}

	private void PressButton(string btnId)
	{
		switch (btnId) {
		case "next":
			ActivateScreen(false);
			MainEventProcessor.instance.Execute(eBaseEventType.continueStartGame, null);			
			break;
		case "buyreal":
			RealBuyBox.ShowBox(null);			
			break;
		case "buyOffer":
			// The purchase happens only if the balance still covers the cost. Otherwise the screen
			// stays open and nothing changes.
			if(ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) >= offerCost) 
			{
				ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) - offerCost);
				// This flag is set only after the gems have been deducted.
				PlayerController.instance.isTapGiveGem = true;
				ActivateScreen(false);
				MainEventProcessor.instance.Execute(eBaseEventType.continueStartGame, null);
			}
			break;
		}
	}

	protected override void PressBackButton()
	{
		PressButton("next");
	}	
	
	public static bool IsNeedOffer
	{
		get	
		{
			// Ranks 2 and below never get the offer. The getter also needs instance to be set,
			// because offerCost is read from it.
			if(PlayerController.instance.Rank <= 2)			
			   return false;
			
			if(ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) < instance.offerCost)
				return false;
			
			return GameUtils.ChanceIsSucessfull(UpgradeService.instance.chanceOfferGemsTap);			
		}		
	}	
	
	/// <summary>
	/// This price in gems is shared by the display, the purchase check and IsNeedOffer.
	/// </summary>
	private int offerCost = 100;
}
