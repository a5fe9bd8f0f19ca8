/*
 * One upgrade entry in the store, bound by itemId to an UpgradeService item through SetUpgrade.
 * Execute routes the events. activateElement refreshes the visuals, and buyItem buys through
 * UpgradeService and refreshes the whole store. folderState updates the buy button and asks
 * StoreScreen to open this item's slot when the entry is open, and buttonActivate handles the
 * RealBuyBox buttons. UpdateVisual sets the grade icon, quantity, price color and lock state,
 * records disableBuy, and finishes with ButtonUpdate. ButtonUpdate reads that flag and then
 * redraws the upgrade slots, so the flag is current only after UpdateVisual has run.
 */
using UnityEngine;

public class StoreItem : ExpandedSquare
{
	public string			itemId;
	
	public Renderer			gradeIcon;
	public TextMesh			nameText;		// localized!
	public TextMesh			descrText;		// localized!
	public TextMesh			quantityText;
	public TextMesh			buyButton;
	/// <summary>
	/// Slot i is drawn as bought while i is below the item's quantity.
	/// </summary>
	public Renderer[]		upgradeSlots;	
	public Material			upgradeSlotEmpty;
	public Material			upgradeSlotBuy;
	public TextMesh			rankReqLabel;

	// bottom icon
	public Renderer			buyIcon;
	
	// price
	public TextMesh			priceText;
	public GameObject		priceIcon;
	public Renderer			lockIcon;
	public GameObject		buyRealIcon;
	
	// buy effect
	public EffectManager.FxDescribe buySlotFx;

	public override void Execute (eBaseEventType etype, string param = null)
	{
		base.Execute (etype, param);
		
		switch (etype) {
		case eBaseEventType.activateElement:
			UpdateVisual();
			break;
			
		case eBaseEventType.buyItem:
			DoBuy();
			break;
			
		case eBaseEventType.folderState:
			ButtonUpdate();
			if (IsOpen) {
				StoreScreen.instance.OpenUpgradeSlot(this);
			}
			break;
			
		case eBaseEventType.buttonActivate:
			PressButton(param);
			break;
		}
	}
	
	void DoBuy()
	{
		// The buy effect and the store refresh happen only when BuyItem reports success.
		if (UpgradeService.BuyItem(itemId)) {
			LaunchBuyEffect();
			
			StoreScreen.instance.UpdateItems();
		}
	}
	
	void LaunchBuyEffect()
	{
		if (buySlotFx.prefab == null) {
			return;
		}
		
		// The quantity after the purchase selects the newest slot. Example: a quantity of 3 places
		// the effect on slot index 2, and an index out of range skips the effect.
		int slotIdx = UpgradeService.instance.GetItemQuantity(itemId) - 1;
		if (slotIdx < 0 || upgradeSlots == null || slotIdx >= upgradeSlots.Length) {
			return;
		}
		
		Vector3 fxPos = upgradeSlots[slotIdx].transform.position;
		// Offsets the effect 2 units along negative z from the slot.
		fxPos.z -= 2;
		EffectManager.instance.CreateEffect(buySlotFx, fxPos, Vector3.forward);
	}
	
	/// <summary>
	/// Set by UpdateVisual for locked items; it forces the buy button hidden even when IsCanBuyItem
	/// allows buying.
	/// </summary>
	bool disableBuy = false;
	void ButtonUpdate()
	{
		if (IsOpen) {
			bool isCanBuy = UpgradeService.instance.IsCanBuyItem(itemId);
			
			if (disableBuy) {
				isCanBuy = false;
			}
			
			if (buyButton != null) {
				buyButton.gameObject.SetActiveRecursively(isCanBuy);
			}
		}
		
		UpdateGradeSlots();
	}
	
	public void UpdateVisual()
	{
		int itemQuantity = UpgradeService.instance.GetItemQuantity(itemId);
		
		if (buyIcon != null) {
			int iconIdx = itemQuantity;
			if (iconIdx > 0) {
				// Clamps to the last grade icon. Example: with 3 icons, a quantity of 5 uses index
				// 2, a quantity of 1 uses index 0, and 0 hides the icon.
				if (iconIdx > StoreScreen.instance.gradeIcons.Length) {
					iconIdx = StoreScreen.instance.gradeIcons.Length;
				}
				
				buyIcon.material = StoreScreen.instance.gradeIcons[iconIdx - 1];
				buyIcon.enabled = true;
			}
			else {
				buyIcon.enabled = false;
			}
		}
		
		if (quantityText != null) {
			quantityText.text = string.Empty + itemQuantity;
		}
		
		// Cleared on each refresh so that an unlocked item can be bought again; it is only set
		// again when priceText exists.
		disableBuy = false;
		if (priceText != null) {
			UpgradeService.ItemDescribe upgrade = UpgradeService.instance.FindItem(itemId);
			if (upgrade != null) {
				if (upgrade.IsLock) {
					priceText.gameObject.SetActiveRecursively(false);
					
					if (lockIcon != null) {
						lockIcon.gameObject.active = true;
					}
					
					disableBuy = true;
				}
				else {
					priceText.gameObject.SetActiveRecursively(true);
					priceText.text = string.Empty + upgrade.GetCurPrice();
					
					// An unaffordable price gets the disabled material and shows buyRealIcon.
					if (upgrade.GetCurPrice() > ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt)) {
						priceText.renderer.material = StoreScreen.instance.matPriceDisable;
						
						if (buyRealIcon != null) {
							buyRealIcon.SetActiveRecursively(true);
						}
					}
					else {
						priceText.renderer.material = StoreScreen.instance.matPriceEnable;
						
						if (buyRealIcon != null) {
							buyRealIcon.SetActiveRecursively(false);
						}
					}

					if (lockIcon != null) {
						lockIcon.gameObject.active = false;
					}
				}
			}
		}
		
		// Called last so that ButtonUpdate sees the disableBuy value just computed.
		ButtonUpdate();
	}
	
	void UpdateGradeSlots()
	{
		UpgradeService.ItemDescribe upgrade = UpgradeService.instance.FindItem(itemId);
		if (upgrade == null) {
			return;
		}
		
		// A maxed item hides its price; this runs after UpdateVisual shows the price, so hiding
		// wins.
		if (priceText != null && upgrade.quantity >= upgrade.maxQuantity) {
			priceText.gameObject.SetActiveRecursively(false);
		}
		
		if (upgradeSlots == null || upgradeSlots.Length <= 0) {
			return;
		}
		
		// A locked, closed item hides the parent of the first slot and shows the unlock
		// requirement text.
		if (upgrade.IsLock && !IsOpen) {
			// disable slots, but show request lock text
			if (upgradeSlots[0] != null) {
				upgradeSlots[0].transform.parent.gameObject.SetActiveRecursively(false);
			}
			if (rankReqLabel != null) {
				rankReqLabel.gameObject.active = true;
			}
		}
		else {
			// enable slots, and hide request lock text
			if (rankReqLabel != null) {
				rankReqLabel.gameObject.active = false;
			}
			
			for(int i=0; i<upgradeSlots.Length; i++) {
				if (upgradeSlots[i] == null) {
					continue;
				}
				
				// Example: maxQuantity 3, quantity 1 and 5 slots give slot 0 bought, slots 1–2
				// empty and slots 3–4 hidden.
				if (i >= upgrade.maxQuantity) {
					upgradeSlots[i].gameObject.active = false;
				}
				else {
					upgradeSlots[i].gameObject.active = true;
					
					upgradeSlots[i].material = (i >= upgrade.quantity) ? upgradeSlotEmpty : upgradeSlotBuy;
				}
			}
		}

	}
	
	public void SetUpgrade(UpgradeService.ItemDescribe upgrade)
	{
		itemId = upgrade.id;
		gradeIcon.material = upgrade.icon;
		
		LanguageUpdate(upgrade);
	}
	
	void PressButton(string btnId)
	{
		switch(btnId) {
		case "buyreal":
			// Both buttons open RealBuyBox with no event target, and only when
			// GameStats.IsFullVersion is true.
			if (GameStats.IsFullVersion) {
				RealBuyBox.ShowBox(null);	
			}
			break;
			
		case "buyunlock":
			if (GameStats.IsFullVersion) {
				RealBuyBox.ShowBox(null);
			}
			break;
		}
	}
	
	public void LanguageUpdate()
	{
		UpgradeService.ItemDescribe upgrade = UpgradeService.instance.FindItem(itemId);
		if (upgrade != null) {
			LanguageUpdate(upgrade);
		}
	}
	
	public void LanguageUpdate(UpgradeService.ItemDescribe upgrade)
	{
		if (rankReqLabel != null) {
			rankReqLabel.text = upgrade.UnlockTips;
		}
		
		if (nameText != null) {
			// The name and description keys are built from itemId with the prefixes "store_" and
			// "storedesc_".
			nameText.text = LocService.GetLocString("store_" + itemId);
		}
		if (descrText != null) {
			descrText.text = LocService.GetLocString("storedesc_" + itemId);
		}
		
		if (buyButton != null) {
			buyButton.text = LocService.GetLocString("store_buy");
		}
	}
}
