/*
 * Builds the start, profile, menu, prompt and buy screens under the interface root, adds each
 * top-level screen to the screens list, and wires their parts into the managers' fields. Order
 * matters: startScreen must exist before BuildProfileChooser and BuildMainMenu parent their roots
 * to it, and menuManager must be set before MakeFold parents pages to it. Each button gets a
 * handler, an event type and a string argument: the slot number for profiles, the button's own
 * name for menu pages, a PromptDialog result constant for the dialog.
 */
using UnityEngine;

// The start: the menu screens. StartScreen holds the profile chooser and the main menu as its children (so their
// buttons are its elements); PromptDialog and RealBuyBox are overlay screens that start hidden.
public static partial class GameScene
{
	internal static StartScreen startScreen;
	internal static ProfileManager profileManager;
	internal static MenuManager menuManager;
	internal static PromptDialog promptDialog;
	internal static RealBuyBox realBuyBox;

	static void BuildMenus()
	{
		startScreen = MakeObject("StartScreen", interfaceRoot.transform, Vector3.zero).AddComponent<StartScreen>();
		screens.Add(startScreen);
		mainEvents.mainMenuScreen = startScreen;
		BuildProfileChooser();
		BuildMainMenu();
		// These two references are set only after both builders have run, because profileManager
		// and menuManager are assigned inside them.
		startScreen.refProfileChoose = profileManager;
		startScreen.refMainMenu = menuManager;

		BuildPromptDialog();

		// It uses the same z of -5 as PromptDialog.
		realBuyBox = MakeObject("RealBuyBox", interfaceRoot.transform, new Vector3(0, 0, -5)).AddComponent<RealBuyBox>();
		realBuyBox.isOverlayScreen = true;
		screens.Add(realBuyBox);
	}

	// three profile slots (a picture to choose, a delete button), the border of the selected one, its rank and record
	static void BuildProfileChooser()
	{
		GameObject root = MakeObject("ProfileManager", startScreen.transform, Vector3.zero);
		profileManager = root.AddComponent<ProfileManager>();
		profileManager.matHasProfile = new Material();
		profileManager.matHasProfile.name = "hasProfile";
		profileManager.matNoProfile = new Material();
		profileManager.matNoProfile.name = "noProfile";

		Localize(MakeText("title", root.transform, new Vector3(512, 700, 0), 340, 60, "Profiles"));
		// The border starts over the first slot's picture: that slot's text is at y 330 and its
		// picture 120 above it, so 450, at x 262.
		profileManager.border = MakeRenderer(MakeObject("border", root.transform, new Vector3(262, 450, 1)), 190, 190).transform;
		for (int i = 0; i < 3; i++)
		{
			// n runs "1" to "3", so choose and delete events carry a 1-based slot number as a
			// string.
			string n = (i + 1).ToString();
			// The slots sit 250 apart, at x 262, 512 and 762; each starts with empty text.
			Transform slot = MakeText("profile" + n, root.transform, new Vector3(262 + 250 * i, 330, 0), 200, 40, "").transform;
			MakeButton(ProfileManager.profileImageNod, slot, new Vector3(0, 120, 0), 160, 160, null, profileManager, eBaseEventType.chooseProfile, n);
			Localize(MakeButton("delete", slot, new Vector3(0, -60, 0), 160, 50, "Delete", profileManager, eBaseEventType.deleteProfile, n).textMesh);
			// profiles is not allocated here, so it must already hold at least three entries.
			profileManager.profiles[i] = slot;
		}
		// The label is localized, and its empty "Value" child sits 160 units to its right; the
		// record line below works the same way.
		profileManager.datNodRank = Localize(MakeText("rank", root.transform, new Vector3(420, 170, 0), 160, 40, "ttlRank")).transform;
		MakeText("Value", profileManager.datNodRank, new Vector3(160, 0, 0), 140, 40, "");
		profileManager.datNodRecord = Localize(MakeText("record", root.transform, new Vector3(420, 120, 0), 160, 40, "Record")).transform;
		MakeText("Value", profileManager.datNodRecord, new Vector3(160, 0, 0), 140, 40, "");
	}

	// the menu pages (folds) under a common title; every button reports its name to MenuManager
	static void BuildMainMenu()
	{
		GameObject root = MakeObject("MenuManager", startScreen.transform, Vector3.zero);
		menuManager = root.AddComponent<MenuManager>();

		// foldCommon holds the title, which lives outside every page and starts empty.
		menuManager.foldCommon = MakeObject("common", root.transform, Vector3.zero);
		menuManager.nodTitle = MakeText("title", menuManager.foldCommon.transform, new Vector3(512, 700, 0), 340, 60, "");

		// fold is reused for each page; every page ends with its own exit button.
		GameObject fold = MakeFold("main");
		menuManager.foldMain = fold;
		MenuButton(fold, "play", 560, "Play");
		MenuButton(fold, "store", 480, "Store");
		MenuButton(fold, "options", 400, "Options");
		MenuButton(fold, "info", 320, "Info");
		MenuButton(fold, "boards", 240, "Leaderboards");
		MenuButton(fold, "buyFullVer", 160, "Full Version").gameObject.AddComponent<CheckerFullVersion>().isEnableByFullVersion = false;
		ExitButton(fold);

		fold = MakeFold("options");
		menuManager.foldOptions = fold;
		Localize(MakeText("lblSound", fold.transform, new Vector3(300, 480, 0), 160, 40, "Sound"));
		// The sound and language buttons start with empty, unlocalized labels.
		menuManager.btnSoundVol = MakeButton("sound", fold.transform, new Vector3(512, 480, 0), 260, 60, "", menuManager, eBaseEventType.buttonActivate, "sound");
		Localize(MakeText("lblLanguage", fold.transform, new Vector3(300, 400, 0), 160, 40, "Language"));
		menuManager.btnLanguage = MakeButton("language", fold.transform, new Vector3(512, 400, 0), 260, 60, "", menuManager, eBaseEventType.buttonActivate, "language");
		ExitButton(fold);

		fold = MakeFold("info");
		menuManager.foldInfo = fold;
		menuManager.rateMeButton = MenuButton(fold, "rateMe", 560, "Rate Me");
		// The two buttons sit 70 units on either side of the centre line at 512.
		Localize(MakeButton("logoFB", fold.transform, new Vector3(442, 470, 0), 120, 60, "Facebook", menuManager, eBaseEventType.buttonActivate, "logoFB").textMesh);
		Localize(MakeButton("logoTwit", fold.transform, new Vector3(582, 470, 0), 120, 60, "Twitter", menuManager, eBaseEventType.buttonActivate, "logoTwit").textMesh);
		MenuButton(fold, "logoGC", 380, "Game Center");
		MenuButton(fold, "about", 300, "About");
		ExitButton(fold);

		fold = MakeFold("about");
		menuManager.foldAbout = fold;
		Localize(MakeText("text", fold.transform, new Vector3(512, 420, 0), 600, 200, "AboutText"));
		ExitButton(fold);

		fold = MakeFold("boards");
		menuManager.foldBoards = fold;
		MenuButton(fold, "brdScore", 480, "Score");
		MenuButton(fold, "brdKills", 400, "Kills");
		MenuButton(fold, "brdWave", 320, "Waves");
		ExitButton(fold);
	}

	/// <summary>
	/// Reads menuManager, so it works only once BuildMainMenu has assigned it.
	/// </summary>
	static GameObject MakeFold(string name)
	{
		return MakeObject(name, menuManager.transform, Vector3.zero);
	}

	/// <summary>
	/// Menu buttons are 260 by 60 and centred at x 512; the name is both the object name and the
	/// event argument, and the label is localized. Callers space them 80 apart in y.
	/// </summary>
	static ScreenButton MenuButton(GameObject fold, string name, float y, string label)
	{
		ScreenButton b = MakeButton(name, fold.transform, new Vector3(512, y, 0), 260, 60, label, menuManager, eBaseEventType.buttonActivate, name);
		Localize(b.textMesh);
		return b;
	}

	/// <summary>
	/// Every page's back button sits in the bottom-left corner and reports "exit".
	/// </summary>
	static ScreenButton ExitButton(GameObject fold)
	{
		ScreenButton b = MakeButton("exit", fold.transform, new Vector3(110, 60, 0), 160, 60, "Back", menuManager, eBaseEventType.buttonActivate, "exit");
		Localize(b.textMesh);
		return b;
	}

	// a title, a message, ok / no / cancel texts that are buttons, and a close button; all report to PromptDialog
	static void BuildPromptDialog()
	{
		// Children are placed relative to this root at 512, 384.
		GameObject root = MakeObject("PromptDialog", interfaceRoot.transform, new Vector3(512, 384, -5));
		promptDialog = root.AddComponent<PromptDialog>();
		promptDialog.isOverlayScreen = true;
		screens.Add(promptDialog);

		// The 600 by 320 backing sits 0.5 deeper in z than the texts and buttons.
		MakeRenderer(MakeObject("back", root.transform, new Vector3(0, 0, 0.5f)), 600, 320);
		promptDialog.refTitleText = MakeText("title", root.transform, new Vector3(0, 110, 0), 540, 40, "");
		promptDialog.refMessageText = MakeText("message", root.transform, new Vector3(0, 30, 0), 540, 100, "");
		// Only the TextMesh of the ok, no and cancel buttons is kept, and their labels start
		// empty.
		promptDialog.refOkButton = MakeButton("ok", root.transform, new Vector3(-100, -100, 0), 160, 60, "", promptDialog, eBaseEventType.buttonActivate, PromptDialog.okResult).textMesh;
		promptDialog.refNoButton = MakeButton("no", root.transform, new Vector3(100, -100, 0), 160, 60, "", promptDialog, eBaseEventType.buttonActivate, PromptDialog.failResult).textMesh;
		promptDialog.refCancelButton = MakeButton("cancel", root.transform, new Vector3(0, -100, 0), 160, 60, "", promptDialog, eBaseEventType.buttonActivate, PromptDialog.cancelResult).textMesh;
		// Close reports the same cancelResult as the cancel button. It sits at 270, 130, near the
		// top-right corner of the 600 by 320 backing, whose half-sizes are 300 and 160, and only
		// its GameObject is kept.
		promptDialog.refCloseButton = MakeButton("close", root.transform, new Vector3(270, 130, 0), 50, 50, "X", promptDialog, eBaseEventType.buttonActivate, PromptDialog.cancelResult).gameObject;
	}
}
