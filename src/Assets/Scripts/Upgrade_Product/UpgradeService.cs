/*
 * Keeps a catalogue of upgrades bought with gems. Each configured item records how many times it
 * has been bought and has its own price and cap rules. BuyItem checks the cap and the gem balance,
 * deducts gems, raises the count and rewrites the save string for that item's block of twenty.
 * ReloadData zeroes every count and rebuilds them by parsing three profile strings of
 * comma-separated tokens, each a two-character id followed by a count. Static members reach the
 * single instance assigned in Awake, and they do nothing before it runs.
 */
using UnityEngine;

public class UpgradeService : MonoBehaviour {
    private static UpgradeService _singleton;
    public static UpgradeService instance {get {return _singleton;}}

    [System.Serializable]
    public class ItemDescribe {
        public string id;
        public int   costBase = 1000;
        public int   costByQuantity;
        public int   costProgress;
        public int[] costList;
        public enum eLimit {
            one = 1, two = 2, three = 3, four = 4, five = 5, liveSlots = 100
        }
        public eLimit limitQuantity = eLimit.three;
        public int   baseGrade;
        public int   rank;
        public Material icon;

        [System.NonSerialized]
        public int quantity;

        /// <summary>
        /// Uses the costList entry for the current count while one exists; past the end of costList
        /// the price comes from the quadratic formula. For example, costBase 1000, costByQuantity
        /// 200, costProgress 50 and quantity 2 give 1000 + 400 + 200 = 1600.
        /// </summary>
        public int GetCurPrice () {
            if (costList != null && quantity < costList.Length)
                return costList[quantity];
            return costBase + quantity*costByQuantity + costProgress*quantity*quantity;
        }

        public int maxQuantity {get{
            int maxQ = (int)limitQuantity;
            switch (limitQuantity) {
                // The liveSlots cap is the absolute count of item "hs" minus one. If "hs" is not
                // configured, that count is 0, so the cap is -1 and the item can never be bought.
                case eLimit.liveSlots: maxQ = UpgradeService.instance.GetItemAbsQuantity("hs") - 1; break;
            }
            return maxQ;
        }}

        public bool IsLock {get {
          // An item whose rank equals the player's rank is unlocked; only a strictly higher rank
          // locks it.
          if (rank > PlayerController.instance.Rank)
            return true;
          return false;
        }}

        public string UnlockTips {get {
            return LocService.GetLocString("storeRequiredRank", string.Empty + rank);
        }}
    }
    public ItemDescribe[] items;

    [System.Serializable]
    public class ReviveParams {
        public int[] cost = new int[] {200, 500, 1500};
        private int reviveIndex;
        public int ReviveIndex {
            get {return reviveIndex;}
            set { reviveIndex = value;}
        }

        /// <summary>
        /// Clamping keeps any index inside the table: with the default costs, index 5 gives 1500
        /// and -1 gives 200.
        /// </summary>
        public int ReviveCost {get {
            int reviveIdx = Mathf.Clamp(reviveIndex, 0, cost.Length - 1);
            return cost[reviveIdx];
        }} 
    }
    public ReviveParams reviveData;

	/// <summary>
	/// Returns false without changing anything for an unknown id, a reached cap or too few gems.
	/// Items priced at zero or less skip the gem check and are granted for free.
	/// </summary>
	public static bool BuyItem (string itemId) {
        if (_singleton == null)
            return false;
        int itemIndex = _singleton.GetItemIndex(itemId);
        if (itemIndex < 0)
            return false;
        UpgradeService.ItemDescribe  item = _singleton.items[itemIndex];
        // check on quantity
        if (item.quantity >= item.maxQuantity)
            return false;
        // check on cost
        int cost = item.GetCurPrice();
        if (cost > 0) {
            int playerGems = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
            if (cost > playerGems)
                return false;
            playerGems -= cost;
            ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, playerGems);
            // The gem label is refreshed only while a store screen with a gem text exists.
            if (StoreScreen.instance != null && StoreScreen.instance.totalGems != null)
                StoreScreen.instance.totalGems.text = string.Empty + playerGems;
        }
        // confirm buy
        item.quantity ++;
        // Saving happens after the increment, so the stored string already holds the new count.
        _singleton.SaveItem(itemIndex);

        // special item check

      switch (item.id) {
        // Buying item "ma" also calls PrepareToWork on the magic manager after the purchase is
        // saved.
        case "ma": MagicManager.instance.PrepareToWork(); break;
      }
        return true;
	}
	
    /// <summary>
    /// Moves an item's count up or down by one without touching gems. Counts stay between 0 and
    /// maxQuantity, and each change is saved immediately.
    /// </summary>
    public void ChitUpgrade(string itemId, bool up) {
        if (_singleton == null)
            return;
        int itemIndex = _singleton.GetItemIndex(itemId);
        if (itemIndex < 0)
            return;
        UpgradeService.ItemDescribe  item = _singleton.items[itemIndex];
        // check on quantity
        if (up && item.quantity >= item.maxQuantity)
            return;
        if (! up && item.quantity < 1)
            return;
        // confirm buy
        if (up)
            item.quantity ++;
        else 
            item.quantity --;

        _singleton.SaveItem(itemIndex);
    }

	public float[] criticalChance = new float[] {1, 4, 8};
    public float[] criticalDamage = new float[] {10, 16, 24};
    public float[] freezeTimeout = new float[] {4, 6, 8};
    public float[] magicDropTimeout = new float[] {30, 25, 20};
    public float[] clasterDropChance = new float[]{10, 20, 40};
    public float[] revengeTime = new float[] {1, 1.5f, 2};
    public float chanceOfferGemsTap = 100;

	// Use this for initialization
	void Awake () {
        _singleton = this;
	}

    /// <summary>
    /// Every count is zeroed first, so any item missing from all three saved strings ends at 0
    /// instead of keeping a stale value.
    /// </summary>
    public static void ReloadData () {
        if (_singleton == null)
            return;
        if (ProfileData.instance == null)
            return;
        // reset profile
        foreach(ItemDescribe item in _singleton.items)
            item.quantity = 0;
        // parse all saved lists
        _singleton.SetPurchases(ProfileData.instance.GetStrData(ProfileData.eDataId.storeList1));
        _singleton.SetPurchases(ProfileData.instance.GetStrData(ProfileData.eDataId.storeList2));
        _singleton.SetPurchases(ProfileData.instance.GetStrData(ProfileData.eDataId.storeList3));
    }

    /// <summary>
    /// Unlike BuyItem, this reports false for items priced at zero or less.
    /// </summary>
    public bool IsCanBuyItem(string itemId) {
        UpgradeService.ItemDescribe item = FindItem(itemId);
        if (item == null)
            return false;
        // check on quantity
        if (item.quantity >= item.maxQuantity)
            return false;
        // check on cost
        int cost = item.GetCurPrice();
        if (cost <= 0)
            return false;
        if (cost > ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt))
            return false;
        return true;
    }

    public int GetItemQuantity(string itemId) {
        UpgradeService.ItemDescribe item = FindItem(itemId);
        if (item == null)
            return 0;
        return item.quantity;
    }

    /// <summary>
    /// Adds the configured baseGrade to the bought count; for example, baseGrade 3 with quantity 1
    /// gives 4.
    /// </summary>
    public int GetItemAbsQuantity(string itemId) {
        UpgradeService.ItemDescribe item = FindItem(itemId);
        if (item == null)
            return 0;
        return item.quantity + item.baseGrade;
    }

    public int GetItemMaxQuantity(string itemId) {
        UpgradeService.ItemDescribe item = FindItem(itemId);
        if (item == null)
            return 0;
        return item.maxQuantity;
    }

    private void SaveItem(int itemIndex) {
        // Item indices 0–19 map to storeList1, 20–39 to storeList2 and all higher indices to
        // storeList3. Only the string for the affected block is rewritten.
        ProfileData.eDataId saveList = (itemIndex < 20) ? ProfileData.eDataId.storeList1 : ((itemIndex < 40) ? ProfileData.eDataId.storeList2 : ProfileData.eDataId.storeList3);
        SaveList(saveList);
    }

    private void SaveList(ProfileData.eDataId listId) {
        string saveData = null;
        switch (listId) {
            case ProfileData.eDataId.storeList1: saveData = ListForRange(0, 20); break;
            case ProfileData.eDataId.storeList2: saveData = ListForRange(20, 40); break;
            case ProfileData.eDataId.storeList3: saveData = ListForRange(40, 60); break;
        }
        ProfileData.instance.SetData(listId, saveData);
    }

    /// <summary>
    /// Builds "id+count" tokens joined by commas for items in [start, end), skipping items with a
    /// count of zero. For example, "ab" at 2 and "cd" at 1 give "ab2,cd1". The end index is clamped
    /// to the number of items, and null is returned when the range is empty or nothing in it was
    /// bought.
    /// </summary>
    private string ListForRange(int startItemIndex, int endItemIndex) {
        if (startItemIndex < 0 || startItemIndex >= items.Length)
            return null;
        if (endItemIndex > items.Length)
            endItemIndex = items.Length;
        if (endItemIndex <= startItemIndex)
            return null;
        string resStr = string.Empty;
        for (int itemIndex = startItemIndex; itemIndex < endItemIndex; itemIndex ++) {
            if (items[itemIndex].quantity > 0) {
                if (!string.IsNullOrEmpty(resStr))
                    resStr += ",";
                resStr += items[itemIndex].id + items[itemIndex].quantity;
            }
        }
      if (string.IsNullOrEmpty(resStr))
        return null;
        return resStr;
    }

    private void SetPurchases(string buyList) {
        if (string.IsNullOrEmpty(buyList))
            return;
        // Splits on the comma character, the same separator ListForRange writes.
        string[] itemPairs = buyList.Split(","[0]);
        if (itemPairs == null)
            return;
        foreach (string pair in itemPairs) {
            if (pair == null)
                continue;
            // A token needs at least a two-character id plus one digit; shorter tokens are
            // skipped.
            if (pair.Length < 3)
                continue;
            string itemId = pair.Substring(0, 2);
            // Everything after the id is read as the count, so int.Parse throws if the rest is not
            // numeric.
            int itemQnt = int.Parse(pair.Substring(2));
            SetBuyValue(itemId, itemQnt);
        }
    }

    /// <summary>
    /// Ids that match no configured item are ignored.
    /// </summary>
    private void SetBuyValue(string itemId, int quantity) {
        UpgradeService.ItemDescribe item = FindItem(itemId);
        if (item != null) {
            item.quantity = quantity;
        }
    }

    /// <summary>
    /// Linear search returning the first item whose id compares equal, so with duplicate ids the
    /// earlier one wins.
    /// </summary>
    public UpgradeService.ItemDescribe FindItem(string itemId) {
        foreach(ItemDescribe item in items)
            if (string.Compare(item.id, itemId) == 0)
                return item;
        return null;
    }
    
    private int GetItemIndex(string itemId) {
        for(int idx = 0; idx < items.Length; idx ++)
            if (string.Compare(items[idx].id, itemId) == 0)
                return idx;
        return -1;
    }

  /// <summary>
  /// First looks for another item of the same rank placed after descr in array order and returns
  /// it. Failing that, it returns the item with the lowest rank above descr's rank, taking the
  /// earliest one on ties, or null if there is none. When descr is null the rank is 0 and found
  /// never becomes true, so rank-0 items are skipped and the lowest positive rank is returned.
  /// </summary>
  public UpgradeService.ItemDescribe NextGradeByRank(UpgradeService.ItemDescribe descr) {
      bool    found = false;
      int     itemRank = (descr != null) ? descr.rank : 0;
      int     nextIdx = -1;
      for (int i = 0; i < items.Length; i ++) {
        if (items[i] == descr) { found = true; continue; }
        if (items[i].rank < itemRank) continue;
        if (items[i].rank == itemRank) { if (found) return items[i]; continue;}
        if (nextIdx == -1 || items[i].rank < items[nextIdx].rank) {nextIdx = i;}
      }
      if (nextIdx < 0) return null;
      return items[nextIdx];
  }
}
