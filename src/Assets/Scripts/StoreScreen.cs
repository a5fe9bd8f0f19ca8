/*
 * Runs the upgrade store. It fills a scrolling list with one layout per upgrade, shows the gem
 * total and player rank, and can open a rate-the-app prompt. On its first launch the list is built
 * by calling NextGradeByRank, starting from null and passing the previous result each time, until
 * null is returned. Each later launch only re-activates the existing layouts. The layouts form a
 * chain that starts at sliceScr.firstLayout and continues through layDown.layout, and each one
 * carries its StoreItem as onEvents[0]. UpdateItems, UpgradeSlotById and DoChangeLanguage all walk
 * that chain. OpenUpgradeSlot keeps at most one item unfolded at a time.
 */
using UnityEngine;

public class StoreScreen : BaseScreen
{
    private static StoreScreen _singleton;
    public static StoreScreen instance { get { return _singleton; } }

    public PopupPanel titlePanel = new PopupPanel();
    public SliceScreen sliceScr;

    public GameObject[] activateObjects;
    public GameObject[] activateSelf;

    public TextMesh totalGems;

    public TextMesh playerRank;
	
	public Material matPriceEnable;
	public Material matPriceDisable;

    public Material[] gradeIcons;

    public ScrLayout layoutPrefab;

    public float rootLayoutY = 330;

    /// <summary>
    /// The item last unfolded through OpenUpgradeSlot. Launch clears it.
    /// </summary>
    private StoreItem openStoreItem;
    /// <summary>
    /// True while a rate prompt opened by TryModalLaunch is still in progress. ScreenUpdate clears
    /// it once PluginRateApp.IsRateProcess returns false.
    /// </summary>
    private bool waitRateMe;
    private void OnPressButton(string btnName)
    {
        switch (btnName)
        {
            case "exit":
                StartScreen.instance.ActivateScreen(true);
                break;
            case "play":
                // Ends this screen directly and then starts a game with the "survive" parameter.
                EndScreen();
                MainEventProcessor.instance.Execute(eBaseEventType.startGame, "survive");
                break;
            case "buyreal":
                RealBuyBox.ShowBox();
                break;
        }
    }
    protected override void PressBackButton()
    {
        OnPressButton("exit");
    }
    private void Start()
    {
        UpgradeService.ReloadData();
    }
    protected override void ScreenUpdate()
    {
        base.ScreenUpdate();

        // While enabled, the title panel is animated each frame. Once hidden, it is shown again
        // only when TaskGui's own title panel is not enabled.
        if (titlePanel.IsEnable)
        {
            titlePanel.Update();
        }
        else
        {
            if (!TaskGui.instance.titlePanel.IsEnable)
            {
                titlePanel.Show(true);
            }
        }

        if (waitRateMe)
        {
            if (!PluginRateApp.IsRateProcess())
            {
                waitRateMe = false;
            }
        }
    }
    protected override void Launch()
    {
        base.Launch();

        if (activateObjects != null)
        {
            foreach (GameObject obj in activateObjects)
            {
                obj.SetActiveRecursively(true);
            }
        }

        if (activateSelf != null)
        {
            foreach (GameObject obj in activateSelf)
            {
                obj.active = true;
            }
        }

        UpgradeService.ReloadData();
        if (totalGems != null)
        {
            totalGems.text = string.Empty+ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
        }

        if (sliceScr != null)
        {
            // The list is built only once. Later launches reuse the layouts already in the chain.
            if (sliceScr.firstLayout == null)
            {
                // NextGradeByRank(null) yields the first upgrade and each later call yields the
                // one after its argument; a null result ends the loop.
                for (UpgradeService.ItemDescribe curUpg = UpgradeService.instance.NextGradeByRank(null); curUpg != null; curUpg = UpgradeService.instance.NextGradeByRank(curUpg))
                {
                    InsertUpgrade(curUpg);
                }
            }

            ScrLayout curLay = sliceScr.firstLayout;
            while (curLay != null)
            {
                curLay.Activated = true;
                // Moves along the chain; the loop ends when a layout's layDown.layout is null.
                curLay = curLay.layDown.layout;
            }

            if (sliceScr.firstLayout != null)
            {
                // Reassigns Top to its own current value only so that the Top setter runs again
                // for the first layout.
                sliceScr.firstLayout.Top = sliceScr.firstLayout.Top;
            }
        }

        openStoreItem = null;
		// Hiding the panel here lets ScreenUpdate's else branch show it again on a later frame,
		// once TaskGui's title panel is not enabled.
		titlePanel.ForceHide();

        // Update rank
        if (playerRank != null)
        {
            playerRank.text = string.Empty + PlayerController.instance.Rank;
        }

        // The rate check runs at the end of every launch.
        TryModalLaunch();
    }

    private void TryModalLaunch()
    {
        if (IsNeedRate())
        {
            PluginRateApp.ShowRatePromt();
            waitRateMe = true;
        }
        else
        {
            waitRateMe = false;
        }
    }
    private bool IsNeedRate()
    {
        // Any earlier decline or completed rating stops the prompt for good, as does a rank below
        // 7 or a missing PlayerController.
        if (PlayerPrefs.GetInt("rateDecline", 0) != 0)
            return false;

        if (PlayerPrefs.GetInt("rateDid", 0) != 0)
            return false;

        if (PlayerController.instance == null || PlayerController.instance.Rank < 7)
            return false;

        int rateLaterCount = PlayerPrefs.GetInt("rateLater", 0);

        if (rateLaterCount > 0)
        {
            // "rateLater" counts down the checks that fall outside a 150 s window starting at
            // "rateTime". Example with rateLater 2 and rateTime 100: at time 180 the check is
            // inside the window and returns false. At time 300, rateTime becomes 300 and the count
            // drops to 1, still false. The next check outside the window drops the count to 0 and
            // returns true. Because timeSinceLevelLoad restarts with each level, a stored time
            // above the current one also counts as outside the window.
            float setTime = PlayerPrefs.GetFloat("rateTime", 0.0f);
            float curTime = Time.timeSinceLevelLoad;

            if (curTime >= setTime && curTime <= setTime + 150.0f)
            {
                return false;
            }
            else
            {
                PlayerPrefs.SetFloat("rateTime", Time.timeSinceLevelLoad);

                --rateLaterCount;
                PlayerPrefs.SetInt("rateLater", rateLaterCount);

                if (rateLaterCount > 0)
                    return false;
            }
        }

        return true;
    }

    protected override void EndScreen()
    {
        base.EndScreen();
    }

    public override bool SetupInstance()
    {
        _singleton = this;
        return base.SetupInstance();
    }
    public override void Execute(eBaseEventType etype, string param)
    {
        switch (etype)
        {
            case eBaseEventType.buttonActivate:
                OnPressButton(param);
                break;
        }

        // Button presses are handled first and then every event also goes to the base class.
        base.Execute(etype, param);
    }

    public void OpenUpgradeSlot(StoreItem storeItem)
    {
        // Reopening the same item changes nothing. A previous item is folded through a folderState
        // event, but only if it is still open.
        if (storeItem != openStoreItem)
        {
            if (openStoreItem != null)
            {
                if (openStoreItem.IsOpen)
                {
                    openStoreItem.Execute(eBaseEventType.folderState);
                }
            }

            openStoreItem = storeItem;
        }
    }

    public void UpdateItems()
    {
        if (sliceScr == null || sliceScr.firstLayout == null)
        {
            return;
        }

        // Update rank
        if (playerRank != null)
        {
            playerRank.text = string.Empty+PlayerController.instance.Rank;
        }

        // update items state
        for (ScrLayout curLay = sliceScr.firstLayout; curLay != null; curLay = curLay.layDown.layout)
        {
            // Get and validate
            StoreItem curItem = null;
            // Layouts without handlers are skipped. onEvents[0] is expected to be the StoreItem,
            // and the cast throws for any other type.
            if (curLay.onEvents != null && curLay.onEvents.Length > 0)
            {
                curItem = (StoreItem)curLay.onEvents[0];
            }

            if (curItem == null)
                continue;

            curItem.UpdateVisual();
        }
    }
    private void InsertUpgrade(UpgradeService.ItemDescribe upgrade)
    {
        if (sliceScr == null)
        {
            return;
        }

        // Upgrades whose id is already in the chain are not inserted again, so repeated inserts
        // add nothing.
        if (UpgradeSlotById(upgrade.id) != null)
        {
            return;
        }

        // Each new layout is placed at rootLayoutY units up.
        ScrLayout nextLay = sliceScr.InsertPrefabLayout(layoutPrefab, this, Vector3.up * rootLayoutY);

        if (nextLay != null)
        {
            // The prefab has to carry a StoreItem component, because its result is used without a
            // null check.
            StoreItem newUpgrade = nextLay.GetComponent<StoreItem>();
            newUpgrade.SetUpgrade(upgrade);
        }
    }
    private ScrLayout UpgradeSlotById(string id)
    {
        if (sliceScr == null)
        {
            return null;
        }

        ScrLayout currLay = sliceScr.firstLayout;

        while (currLay != null)
        {
            // string.Compare returns 0 only on a case-sensitive match.
            if (string.Compare(id, ((StoreItem)currLay.onEvents[0]).itemId) == 0)
            {
                return currLay;
            }

            currLay = currLay.layDown.layout;
        }

        return null;
    }


    public void DoChangeLanguage()
    {
        if(sliceScr==null)
        {
            return;
        }
        
        // Unlike UpdateItems, this walk reads onEvents[0] without checking the array, so every
        // layout must have at least one handler.
        ScrLayout currLay = sliceScr.firstLayout;
        
        while (currLay != null)
        {
            ( (StoreItem)currLay.onEvents[0] ).LanguageUpdate();
            
            currLay = currLay.layDown.layout;
        }
    }

}
