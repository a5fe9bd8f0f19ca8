/*
 * BuildMeta looks up the UpgradeService under gameRoot, gives it the upgrade list and the revive
 * prices, then builds each screen and fills the gem packs box in a fixed order. Screens come from
 * MakeScreen, which adds the component to a new object under interfaceRoot, turns on whole-screen
 * activation and registers it in screens; the built screens stay in the static fields below. The
 * store's rows are not built one by one: MakeStoreRow makes a single row prefab that the store
 * screen receives as its layout. Buttons send taps to a screen or to mainEvents with an event type
 * and a name.
 */
using UnityEngine;

// The start: the screens between sessions and their data. The task screen stamps the tasks done and gives the set's
// reward; the results screen; the revive screen; the store (a sliding list of upgrade rows made from a row prefab);
// the offer before a session; the buying box for gems (an overlay); the gem packs box (RealBuyBox, built by the menus
// part, filled here), which opens only in the full version. Upgrades (UpgradeService) and revive prices are data here.
public static partial class GameScene
{
	/// <summary>
	/// Each of these is null until BuildMeta has run.
	/// </summary>
	internal static TaskScreen taskScreen;
	internal static CompleteScreen completeScreen;
	internal static ReviveScreen reviveScreen;
	internal static StoreScreen storeScreen;
	internal static OfferScreen offerScreen;
	internal static BuyThingScreen buyThingScreen;

	static partial void BuildMeta()
	{
		// the results screen asks it to validate the build
		Add<TestController>("TestController");
		// the task strings are in strings.xml (LocService.localXml): the tasks' language package adds none
		taskPackage.langPackage = taskPackage.gameObject.AddComponent<PackageLang>();

		// Find returns null for a missing child, so an UpgradeService object must already sit
		// under gameRoot or GetComponent throws here.
		UpgradeService upgrades = gameRoot.transform.Find("UpgradeService").GetComponent<UpgradeService>();
		upgrades.items = UpgradeItems();
		// Three revive prices, 200, 500 and 1500, held in UpgradeService's reviveData.
		upgrades.reviveData.cost = new int[] { 200, 500, 1500 };

		// Each builder stores its screen in its static field; FillRealBuyBox only fills
		// realBuyBox, which must already exist.
		BuildTaskScreen();
		BuildCompleteScreen();
		BuildReviveScreen();
		BuildStoreScreen();
		BuildOfferScreen();
		BuildBuyThingScreen();
		FillRealBuyBox();

		// the store's root comes on after the game folders (its content stays off): its Start loads the bought upgrades
		launcher.onlyObjectsPostActivate = new GameObject[] { storeScreen.gameObject };
	}

	// the upgrades in store order (by rank): id, rank, price, price rise a level, levels, levels given
	static UpgradeService.ItemDescribe[] UpgradeItems()
	{
		// A new array on each call; the order of these lines is the order the rows appear in.
		// Every eLimit.one item has a rise of 0, and only hs gives levels up front (3).
		return new UpgradeService.ItemDescribe[]
		{
			Upgrade("rv", 1, 300, 200, UpgradeService.ItemDescribe.eLimit.three, 0),
			Upgrade("hs", 1, 500, 500, UpgradeService.ItemDescribe.eLimit.three, 3),
			Upgrade("ch", 1, 400, 0, UpgradeService.ItemDescribe.eLimit.one, 0),
			Upgrade("bb", 2, 600, 400, UpgradeService.ItemDescribe.eLimit.three, 0),
			Upgrade("cb", 2, 800, 0, UpgradeService.ItemDescribe.eLimit.one, 0),
			Upgrade("ma", 2, 500, 500, UpgradeService.ItemDescribe.eLimit.three, 0),
			Upgrade("fh", 3, 1000, 0, UpgradeService.ItemDescribe.eLimit.one, 0),
			Upgrade("mb", 3, 700, 500, UpgradeService.ItemDescribe.eLimit.three, 0),
			Upgrade("mc", 3, 900, 500, UpgradeService.ItemDescribe.eLimit.three, 0)
		};
	}

	/// <summary>
	/// Copies the arguments onto a new ItemDescribe one to one.
	/// </summary>
	static UpgradeService.ItemDescribe Upgrade(string id, int rank, int cost, int costByQuantity, UpgradeService.ItemDescribe.eLimit limit, int baseGrade)
	{
		UpgradeService.ItemDescribe item = new UpgradeService.ItemDescribe();
		item.id = id;
		item.rank = rank;
		item.costBase = cost;
		item.costByQuantity = costByQuantity;
		item.limitQuantity = limit;
		item.baseGrade = baseGrade;
		// A new material named "icon_" + id, e.g. icon_rv; only its name is set.
		item.icon = NamedMaterial("icon_" + id);
		return item;
	}

	static Material NamedMaterial(string name)
	{
		// Each call makes a separate material, so two NamedMaterial("x") calls give two different
		// objects that share only a name.
		Material mat = new Material();
		mat.name = name;
		return mat;
	}

	// a screen on the interface, shown whole when activated
	static T MakeScreen<T>(string name, Vector3 pos, bool isOverlay) where T : BaseScreen
	{
		// The object goes under interfaceRoot at pos; registering in screens here means no screen
		// built this way needs a separate Add.
		T screen = MakeObject(name, interfaceRoot.transform, pos).AddComponent<T>();
		screen.selfAllActivate = true;
		screen.isOverlayScreen = isOverlay;
		screens.Add(screen);
		return screen;
	}

	static PopupWithDelay Popup(Transform root, Vector3 hideOffset, float delay)
	{
		// Only delay, root and hideOffset are set; everything else keeps PopupWithDelay's
		// defaults.
		PopupWithDelay p = new PopupWithDelay();
		p.delay = delay;
		p.panel.root = root;
		p.panel.hideOffset = hideOffset;
		return p;
	}

	// the rank on top, three task lines sliding in, a stamp on each task done, the reward stamp of a full set
	static void BuildTaskScreen()
	{
		taskScreen = MakeScreen<TaskScreen>("TaskScreen", Vector3.zero, false);
		Transform root = taskScreen.transform;

		// Slot 0 is the rank header and slot i + 1 task line i, which the four hide and show
		// delays below line up with.
		taskScreen.panels = new PopupWithDelay[4];
		Transform rank = MakeObject("rank", root, new Vector3(400, 660, 0)).transform;
		taskScreen.rankText = MakeText("rankText", rank, Vector3.zero, 300, 50, "");
		taskScreen.panels[0] = Popup(rank, new Vector3(0, 200, 0), 0.0f);
		for (int i = 0; i < 3; i++)
		{
			// Lines at y 520, 400 and 280, 120 apart.
			float y = 520 - 120 * i;
			Transform line = MakeObject("task" + (i + 1), root, new Vector3(400, y, 0)).transform;
			MakeRenderer(MakeObject("back", line, new Vector3(0, 0, 0.5f)), 600, 100);
			// taskName and stamps are not allocated here, so TaskScreen must already hold both
			// arrays with at least three entries or this throws.
			taskScreen.taskName[i] = MakeText("text", line, new Vector3(-40, 0, 0), 480, 60, "");
			// Lines slide in from 800 to the left after 0.2, 0.4 and 0.6.
			taskScreen.panels[i + 1] = Popup(line, new Vector3(-800, 0, 0), 0.2f + 0.2f * i);

			StampWithDelay stamp = new StampWithDelay();
			// Stamps come at 1.0, 1.4 and 1.8, all before the reward stamp at 2.4.
			stamp.delay = 1.0f + 0.4f * i;
			// The stamp hangs on the screen root, not on the line, so it does not move with the
			// line's popup.
			stamp.stamp.refObj = Localize(MakeText("stamp" + (i + 1), root, new Vector3(640, y, -0.5f), 100, 60, "Done")).gameObject;
			taskScreen.stamps[i] = stamp;
		}
		// One delay per panel slot: hiding takes rank and the first line at once, then 0.1 and
		// 0.2; showing steps by 0.2.
		taskScreen.hidePopupDelays = new float[] { 0.0f, 0.0f, 0.1f, 0.2f };
		taskScreen.showPopupDelays = new float[] { 0.0f, 0.2f, 0.4f, 0.6f };

		taskScreen.rewardText = MakeText("reward", root, new Vector3(400, 180, -0.5f), 200, 60, "");
		taskScreen.stampReward = new StampObjWithDelay();
		taskScreen.stampReward.delay = 2.4f;
		// The reward stamp reuses the reward text's own object rather than a separate stamp
		// object.
		taskScreen.stampReward.stamp.refObj = taskScreen.rewardText.gameObject;

		Transform noTasks = MakeObject("noTasks", root, new Vector3(400, 400, 0)).transform;
		taskScreen.noMoreTaskText = MakeText("text", noTasks, Vector3.zero, 600, 120, "");
		// A single panel for the no-tasks message, sliding from the left like the task lines.
		taskScreen.noTasksPanels = new PopupWithDelay[] { Popup(noTasks, new Vector3(-800, 0, 0), 0.2f) };

		Localize(MakeButton("next", root, new Vector3(880, 90, 0), 200, 70, "Next", taskScreen, eBaseEventType.buttonActivate, "next").textMesh);
		ScreenButton full = MakeButton("buyFullVer", root, new Vector3(880, 180, 0), 240, 60, "Full Version", taskScreen, eBaseEventType.buttonActivate, "buyFullVer");
		// The full version checker goes on the button's object with isEnableByFullVersion off; its
		// text is localized after.
		full.gameObject.AddComponent<CheckerFullVersion>().isEnableByFullVersion = false;
		Localize(full.textMesh);
	}

	// the results of the session (the score counts up), the record, and the ways on: play again, the menu, the store
	static void BuildCompleteScreen()
	{
		completeScreen = MakeScreen<CompleteScreen>("CompleteScreen", Vector3.zero, false);
		// The same component also becomes mainEvents' dieMenuScreen.
		mainEvents.dieMenuScreen = completeScreen;
		Transform root = completeScreen.transform;

		Transform results = MakeObject("results", root, new Vector3(400, 460, 0)).transform;
		MakeRenderer(MakeObject("back", results, new Vector3(0, 0, 0.5f)), 560, 360);
		// Rows at y 130, 70, 10, -50 and -110, in 60-unit steps inside the 360-high back.
		completeScreen.textKill = ResultLine(results, "Kills", 130);
		completeScreen.textTime = ResultLine(results, "Time", 70);
		completeScreen.textGems = ResultLine(results, "Gems", 10);
		// Only the score counts up: its value text goes into the counter, which waits 0.5 and then
		// runs 1.
		completeScreen.countScore.counter.textRef = ResultLine(results, "Score", -50);
		completeScreen.countScore.delay = 0.5f;
		completeScreen.countScore.counter.countTimeout = 1.0f;
		completeScreen.textRecord = ResultLine(results, "Record", -110);
		completeScreen.panels = new PopupWithDelay[] { Popup(results, new Vector3(0, -800, 0), 0.0f) };

		// The new record text sits outside the results panel, so it does not slide with it.
		completeScreen.objNewRecordFx = Localize(MakeText("newRecord", root, new Vector3(400, 230, -0.5f), 300, 50, "New record!")).gameObject;

		// These three send their events to mainEvents, not to the results screen.
		Localize(MakeButton("restart", root, new Vector3(200, 90, 0), 220, 70, "Play again", mainEvents, eBaseEventType.restartLevel, "restart").textMesh);
		Localize(MakeButton("menu", root, new Vector3(460, 90, 0), 220, 70, "Menu", mainEvents, eBaseEventType.startMainScreen, "menu").textMesh);
		Localize(MakeButton("store", root, new Vector3(720, 90, 0), 220, 70, "Store", mainEvents, eBaseEventType.enterToStore, "store").textMesh);
	}

	static TextMesh ResultLine(Transform panel, string label, float y)
	{
		// The label sits at x -120 and is localized; the value at x 120 starts as "0" and is named
		// after the label in lower case, e.g. score.
		Localize(MakeText("lbl" + label, panel, new Vector3(-120, y, 0), 200, 50, label));
		return MakeText(label.ToLower(), panel, new Vector3(120, y, 0), 200, 50, "0");
	}

	// after death with a revive owned: its price, a bar of the time left, revive
	static void BuildReviveScreen()
	{
		reviveScreen = MakeScreen<ReviveScreen>("ReviveScreen", Vector3.zero, false);
		Transform root = reviveScreen.transform;

		Localize(MakeText("title", root, new Vector3(512, 600, 0), 400, 60, "Revive?"));
		// The price text starts empty and is filled by the screen.
		reviveScreen.reviveCost = MakeText("cost", root, new Vector3(512, 470, 0), 200, 50, "");
		reviveScreen.reviveEnableMat = NamedMaterial("reviveEnable");
		reviveScreen.reviveDisableMat = NamedMaterial("reviveDisable");
		reviveScreen.reviveProgress = MakeObject("progress", root, new Vector3(512, 380, 0)).AddComponent<GuiProgress>();
		// A single layer: the 400-wide bar.
		reviveScreen.reviveProgress.layers = new Transform[] { MakeRenderer(MakeObject("bar", reviveScreen.reviveProgress.transform, Vector3.zero), 400, 20).transform };
		// The revive button is kept in buyButton; the second button is only created and localized.
		reviveScreen.buyButton = MakeButton("revive", root, new Vector3(512, 270, 0), 260, 70, "Revive", reviveScreen, eBaseEventType.buttonActivate, "revive");
		Localize(MakeButton("buyreal", root, new Vector3(512, 170, 0), 260, 60, "More gems", reviveScreen, eBaseEventType.buttonActivate, "buyreal").textMesh);
	}

	// gems and rank on a title panel, the upgrade rows sliding under it, back to the menu or play
	static void BuildStoreScreen()
	{
		storeScreen = MakeScreen<StoreScreen>("StoreScreen", Vector3.zero, false);
		Transform root = storeScreen.transform;
		storeScreen.matPriceEnable = NamedMaterial("priceEnable");
		storeScreen.matPriceDisable = NamedMaterial("priceDisable");
		// Three grade icons, one new material each.
		storeScreen.gradeIcons = new Material[] { NamedMaterial("grade1"), NamedMaterial("grade2"), NamedMaterial("grade3") };

		// The title panel's object sits at z -1, in front of the slice layer at -0.5.
		Transform title = MakeObject("title", root, new Vector3(400, 720, -1)).transform;
		MakeRenderer(MakeObject("back", title, new Vector3(0, 0, 0.5f)), 600, 70);
		Localize(MakeText("caption", title, new Vector3(-200, 0, 0), 160, 50, "Store"));
		Localize(MakeText("lblGems", title, new Vector3(-20, 0, 0), 100, 50, "Gems"));
		storeScreen.totalGems = MakeText("gems", title, new Vector3(70, 0, 0), 100, 50, "0");
		Localize(MakeText("lblRank", title, new Vector3(170, 0, 0), 100, 50, "ttlRank"));
		storeScreen.playerRank = MakeText("rank", title, new Vector3(250, 0, 0), 60, 50, "1");
		storeScreen.titlePanel.root = title;
		// The title slides 150 up when hidden.
		storeScreen.titlePanel.hideOffset = new Vector3(0, 150, 0);

		SliceScreen slice = MakeObject("slice", root, new Vector3(0, 0, -0.5f)).AddComponent<SliceScreen>();
		slice.frameCamera = guiCamera;
		// The rows move under a separate object, so the slice can move them without moving the
		// slice itself.
		slice.movingRoot = MakeObject("rows", slice.transform, Vector3.zero).transform;
		storeScreen.sliceScr = slice;
		// Measured from screenOrigin rather than from the screen root.
		storeScreen.rootLayoutY = screenOrigin.y + 620;
		storeScreen.layoutPrefab = MakeStoreRow();

		Localize(MakeButton("exit", root, new Vector3(110, 60, 0), 160, 60, "Back", storeScreen, eBaseEventType.buttonActivate, "exit").textMesh);
		Localize(MakeButton("play", root, new Vector3(910, 60, 0), 160, 60, "Play", storeScreen, eBaseEventType.buttonActivate, "play").textMesh);
		Localize(MakeButton("buyreal", root, new Vector3(910, 150, 0), 160, 60, "More gems", storeScreen, eBaseEventType.buttonActivate, "buyreal").textMesh);
	}

	// the row prefab of an upgrade, placed at the middle of the screen's width: a tap opens it (description, buy);
	// price or lock (a tap: the rank unlock), the level slots or the rank needed
	static ScrLayout MakeStoreRow()
	{
		// A row is made with no parent, on the gui layer.
		GameObject row = MakeObject("StoreRow", null, Vector3.zero, guiLayer);
		ScrLayout layout = row.AddComponent<ScrLayout>();
		StoreItem item = row.AddComponent<StoreItem>();
		layout.onEvents = new BaseEvent[] { item };
		// The layout sends its events to the item, and the item knows its layout.
		item.ownLayout = layout;
		item.closeLayoutHeight = -64;
		item.openLayoutHeight = -150;
		// Closed rows take 64 and open ones 150; the layout starts at the closed height.
		layout.layDown.offset = item.closeLayoutHeight;

		// The row-wide tap target sits at z 0.5, behind the row's texts, and sends folderState.
		ScreenButton open = RowButton("row", row.transform, new Vector3(-92, 0, 0.5f), 680, 58, null, item, eBaseEventType.folderState);
		item.gradeIcon = MakeRenderer(MakeObject("icon", row.transform, new Vector3(-392, 0, 0)), 48, 48);
		item.nameText = MakeText("name", row.transform, new Vector3(-252, 10, 0), 200, 30, "");
		item.quantityText = MakeText("level", row.transform, new Vector3(-112, 10, 0), 40, 30, "0");
		item.rankReqLabel = MakeText("rankReq", row.transform, new Vector3(-12, -15, 0), 240, 26, "");

		Transform slots = MakeObject("slots", row.transform, new Vector3(-72, -15, 0)).transform;
		// Five slots 30 apart: local x 0 to 120 under slots at -72, so -72 to 48 in the row.
		item.upgradeSlots = new Renderer[5];
		for (int i = 0; i < item.upgradeSlots.Length; i++)
		{
			item.upgradeSlots[i] = MakeRenderer(MakeObject("slot" + (i + 1), slots, new Vector3(30 * i, 0, 0)), 24, 24);
		}
		item.upgradeSlotEmpty = NamedMaterial("slotEmpty");
		item.upgradeSlotBuy = NamedMaterial("slotBuy");

		item.priceText = MakeText("price", row.transform, new Vector3(128, 10, 0), 100, 30, "");
		// The lock shares the price's spot at 128,10; only its renderer is kept.
		item.lockIcon = RowButton("buyunlock", row.transform, new Vector3(128, 10, 0), 40, 40, null, item, eBaseEventType.buttonActivate).render;
		// A child of the price text, 80 to its right, so it moves with the price.
		item.buyRealIcon = RowButton("buyreal", item.priceText.transform, new Vector3(80, 0, 0), 50, 40, "+", item, eBaseEventType.buttonActivate).gameObject;

		item.descrText = MakeText("descr", row.transform, new Vector3(-182, -70, 0), 440, 50, "");
		// The buy button starts without a caption; only its text is kept.
		item.buyButton = RowButton("buy", row.transform, new Vector3(148, -70, 0), 120, 50, "", item, eBaseEventType.buyItem).textMesh;

		item.commonList = new GameObject[] { open.gameObject, item.gradeIcon.gameObject, item.nameText.gameObject, item.quantityText.gameObject };
		item.openList = new GameObject[] { item.descrText.gameObject, item.buyButton.gameObject };
		// An empty list rather than null for the closed state.
		item.closeList = new GameObject[0];

		// The row is marked as a prefab and then switched on, in that order, as PlayPrefab does.
		Engine.MarkPrefab(row);
		row.SetActiveRecursively(true);
		return layout;
	}

	// a button of a store row: it moves with the row
	static ScreenButton RowButton(string name, Transform parent, Vector3 localPos, float w, float h, string text, BaseEvent eventer, eBaseEventType eventType)
	{
		// The button's name doubles as the name its event carries.
		ScreenButton b = MakeButton(name, parent, localPos, w, h, text, eventer, eventType, name);
		b.isMovedElement = true;
		return b;
	}

	// before a session: 100 gems for a gem on every tap
	static void BuildOfferScreen()
	{
		offerScreen = MakeScreen<OfferScreen>("OfferScreen", Vector3.zero, false);
		Transform root = offerScreen.transform;

		Localize(MakeText("title", root, new Vector3(512, 620, 0), 400, 60, "Offer"));
		offerScreen.offerDescribe = MakeText("describe", root, new Vector3(512, 520, 0), 700, 100, "");
		Localize(MakeText("lblGems", root, new Vector3(440, 420, 0), 120, 50, "Gems"));
		offerScreen.totalGems = MakeText("gems", root, new Vector3(580, 420, 0), 120, 50, "0");
		// The price text starts as "100".
		offerScreen.offerPrice = MakeText("price", root, new Vector3(512, 350, 0), 120, 50, "100");
		offerScreen.offerEnable = NamedMaterial("offerEnable");
		offerScreen.offerDisable = NamedMaterial("offerDisable");

		Localize(MakeButton("buyOffer", root, new Vector3(380, 240, 0), 220, 70, "Buy", offerScreen, eBaseEventType.buttonActivate, "buyOffer").textMesh);
		Localize(MakeButton("next", root, new Vector3(644, 240, 0), 220, 70, "No, thanks", offerScreen, eBaseEventType.buttonActivate, "next").textMesh);
		Localize(MakeButton("buyreal", root, new Vector3(512, 140, 0), 220, 60, "More gems", offerScreen, eBaseEventType.buttonActivate, "buyreal").textMesh);
	}

	// over another screen: a thing bought for gems (a skipped task): its name, price, the gems owned
	static void BuildBuyThingScreen()
	{
		// Placed at the screen's center, 512,384, and at z -4, so its children are laid out from
		// the center.
		buyThingScreen = MakeScreen<BuyThingScreen>("BuyThingScreen", new Vector3(512, 384, -4), true);
		Transform root = buyThingScreen.transform;

		MakeRenderer(MakeObject("back", root, new Vector3(0, 0, 0.5f)), 600, 380);
		buyThingScreen.purchaseTitle = MakeText("title", root, new Vector3(0, 140, 0), 540, 50, "");
		buyThingScreen.purchaseMsg = MakeText("message", root, new Vector3(0, 80, 0), 540, 60, "");
		buyThingScreen.purchaseIcon = MakeRenderer(MakeObject("icon", root, new Vector3(-200, 10, 0)), 64, 64);
		Localize(MakeText("lblPrice", root, new Vector3(-60, 10, 0), 120, 50, "Price"));
		buyThingScreen.purchasePrice = MakeText("price", root, new Vector3(60, 10, 0), 120, 50, "");
		Localize(MakeText("lblGems", root, new Vector3(-60, -50, 0), 120, 50, "Gems"));
		buyThingScreen.totalGems = MakeText("gems", root, new Vector3(60, -50, 0), 120, 50, "");

		// The buy button sends "buyOffer", the same name as the offer screen's buy.
		Localize(MakeButton("buy", root, new Vector3(-170, -140, 0), 180, 60, "Buy", buyThingScreen, eBaseEventType.buttonActivate, "buyOffer").textMesh);
		Localize(MakeButton("buyreal", root, new Vector3(0, -140, 0), 140, 60, "More gems", buyThingScreen, eBaseEventType.buttonActivate, "buyreal").textMesh);
		Localize(MakeButton("cancel", root, new Vector3(170, -140, 0), 180, 60, "Cancel", buyThingScreen, eBaseEventType.buttonActivate, "cancel").textMesh);
	}

	// the gem packs and the rank unlock, bought in the app (full version only): a pack to choose, buy, restore
	static void FillRealBuyBox()
	{
		// realBuyBox is not made through MakeScreen, so whole activation is set by hand and it is
		// not added to screens here.
		realBuyBox.selfAllActivate = true;
		Transform root = realBuyBox.transform;

		MakeRenderer(MakeObject("back", root, new Vector3(512, 384, 0.5f)), 760, 460);
		realBuyBox.describeText = MakeText("describe", root, new Vector3(512, 540, 0), 600, 50, "");
		// Four buttons, one per label; the last buys a rank, not gems.
		string[] labels = new string[] { "1000", "2000", "3000", "Rank 12" };
		realBuyBox.items = new Transform[labels.Length];
		for (int i = 0; i < labels.Length; i++)
		{
			// x = 272 + 160 * i gives 272, 432, 592 and 752; the selector starts over the first.
			realBuyBox.items[i] = MakeButton("purchase" + (i + 1), root, new Vector3(272 + 160 * i, 440, 0), 140, 80, labels[i],
				realBuyBox, eBaseEventType.buttonActivate, "purchase" + (i + 1)).transform;
		}
		realBuyBox.selector = MakeRenderer(MakeObject("selector", root, new Vector3(272, 440, 0.2f)), 150, 90).transform;
		// The status line is kept as its object, starting as "Connecting...".
		realBuyBox.statusLine = MakeText("status", root, new Vector3(512, 360, 0), 300, 40, "Connecting...").gameObject;
		// Buy sends buyItem, while restore and close send buttonActivate.
		realBuyBox.btnBuy = MakeButton("buy", root, new Vector3(400, 280, 0), 180, 60, "Buy", realBuyBox, eBaseEventType.buyItem, "buy");
		realBuyBox.btnRestore = MakeButton("restore", root, new Vector3(624, 280, 0), 180, 60, "Restore", realBuyBox, eBaseEventType.buttonActivate, "restore");
		Localize(MakeButton("cancel", root, new Vector3(512, 190, 0), 180, 60, "Close", realBuyBox, eBaseEventType.buttonActivate, "cancel").textMesh);
	}
}
