/*
 * Drives the main menu as a small state machine over EMenuMode, showing one UI folder per mode and
 * saving the last mode in PlayerPrefs under modKey. Button presses arrive in Execute as
 * buttonActivate events and are dispatched by name in OnPressButton. Most buttons end in
 * SetMenuMod, which hides the old mode's folder and shows the new one. Update polls the device
 * back key to step up a level or ask to quit, and watches for the rate prompt to close. Options
 * mode cycles the language and sound volume and refreshes the labels that depend on them.
 */
using UnityEngine;

/// <summary>
///  Класс "главного меню". Отвечает за выбор режима игры.
/// </summary>
public class MenuManager : BaseEvent {
	/// <summary>
	/// PlayerPrefs key holding the last menu mode as an int. Launch reads it and SetMenuMod writes
	/// it on every change.
	/// </summary>
	public const string modKey = "menumod";

    public enum EMenuMode {
        none,
        main,
		options,
        info,
        about,
        achievs,
        boards
    }
    #region static stuff
    /// <summary>
    /// Set in Awake, so the last MenuManager to wake wins and instance is null before any Awake.
    /// </summary>
    static MenuManager _singleton = null;
    /// <summary>
    /// Ссылка на главное меню в игре.
    /// </summary>
    public static MenuManager instance { get { return MenuManager._singleton; }}

	/// <summary>
	/// Language id shown in options. It is taken from LocService when options opens and advanced by
	/// NextLanguage.
	/// </summary>
	static string curLangId = null;
	/// <summary>
	/// These titles are localization keys passed to LocService.GetLocString, not the displayed
	/// text.
	/// </summary>
	static string titleMain = "Game Menu";
	static string titleOptions = "Options";
	static string titleInfo = "Info";
	static string titleAbout = "About";
	static string titleBoards = "Leaderboards";

	/// <summary>
	/// Indexed by the profile sound volume 0..2, and each entry is itself a localization key.
	/// </summary>
	static string[] sndVolName = new string[]{ "Loud", "Normal", "Mute" };
    #endregion

    #region externals nodes
    public Transform nodBack;
    public TextMesh nodTitle;

    public GameObject foldMain;

    public GameObject foldOptions;

    /// <summary>
    /// Кнопка громкости звука.
    /// </summary>
    public ScreenButton btnSoundVol;
    /// <summary>
    /// Кнопка выбора языка.
    /// </summary>
    public ScreenButton btnLanguage;

    /// <summary>
    /// UpdateString is called on each of these after a language switch so they show the new
    /// language.
    /// </summary>
    public LocString[] locStringsToUpdate;

    //==
	public GameObject foldInfo;
    /// <summary>
    /// Optional. Enabled only while the PlayerPrefs int "rateDid" is 0.
    /// </summary>
    public ScreenButton rateMeButton;

    //==
    public GameObject foldAbout;

    //==
    public GameObject foldBoards;

    public GameObject foldCommon;
    #endregion

    /// <summary>
    /// Set when rateMe is pressed. While in info mode, Update clears it once the rate prompt has
    /// closed.
    /// </summary>
    bool waitRateMe = false;

    /// <summary>
    /// Starts as none, the enum's default value. Launch also forces none before its first
    /// SetMenuMod.
    /// </summary>
    EMenuMode curMod; // Текущий режим меню выбора

    #region Unity flow
    void Awake() {
        _singleton = this;
    }

    void Update() {

        switch (curMod) {
        case EMenuMode.main:
            // In main mode the task GUI is re-shown on any frame where it is not visible.
            if(!TaskGui.IsVisible) {
                TaskGui.instance.Activate(true);
            }
            break;
        case EMenuMode.info:
            // Polls until the plugin reports the rate prompt has closed, then re-checks whether
            // the button should stay enabled.
            if (waitRateMe && !PluginRateApp.IsRateProcess()) {
                waitRateMe = false;
                if (rateMeButton != null) {
                    rateMeButton.EnableButton = PlayerPrefs.GetInt("rateDid", 0) == 0;
                }
            }
            break;
        }
        
        // The back key is handled only when no prompt dialog is open and the purchase box is
        // inactive.
        if (PromptDialog.instance.rootDialog == null && !RealBuyBox.instance.gameObject.active) {
            if (PluginDeviceKey.GetDeviceKeyDown() == PluginDeviceKey.eDeviceKeyDown.kBack) {
                switch (curMod) {
                // In main mode, back asks for confirmation. The answer returns through Execute as
                // promptFinish.
                case EMenuMode.main:
                    // Подтверждение выхода  из программы
                    PromptDialog.Launch(LocService.GetLocString("ttlQuitFromGame"),
                                        LocService.GetLocString("promptQuitFromGame"),
                                        PromptDialog.EMode.YesNo, -1.0f, this);
                    break;
                case EMenuMode.none:
                    break;
                // In any submenu, back acts like its exit button and steps up one level via
                // ExitCurMenu.
                default:
                    OnPressButton("exit");
                    break;
                }
            }
        }
    }

    public override void Execute(eBaseEventType etype, string param = null) {
        switch(etype) {
        case eBaseEventType.buttonActivate:
            OnPressButton(param);
            break;
        case eBaseEventType.promptFinish:
            // Only an "ok" result quits, because leaderboard prompts also report their finish to
            // this object. string.Compare returns 0 when the strings are equal.
            if(param != null && string.Compare(param, "ok") == 0) {
                PluginDeviceKey.QuitFromApp();
            }
            break;
        }

        // Base handling runs after the menu handling for every event type.
        base.Execute(etype, param);
    }
    #endregion

    /// <summary>
    /// Вход в меню выбора
    /// </summary>
    public void Launch() {
        // Restores the saved mode, defaulting to main. A saved none, left by play or store,
        // becomes main so the menu never opens with no folder shown.
        EMenuMode mod = (EMenuMode)PlayerPrefs.GetInt(modKey, (int)EMenuMode.main);
        if (mod == EMenuMode.none) mod = EMenuMode.main;
        if (foldCommon != null) foldCommon.SetActiveRecursively(true);
        // With curMod at none, SetMenuMod hides no previous folder and cannot return early when
        // the saved mode matches the stale current one.
        curMod = EMenuMode.none;    // It is for set another
        SetMenuMod(mod);
    }

    /// <summary>
    /// Names come from Execute. Names without a case, and cases with an empty body, do nothing.
    /// </summary>
    void OnPressButton(string btnName) {
        switch (btnName) {
        #region button actions
        case "play":    // Начать играть
            // Mode none deactivates the whole menu before the "survive" game starts, and none is
            // saved so the next Launch falls back to main.
            SetMenuMod(EMenuMode.none);
            TaskGui.instance.Activate(false);
            MainEventProcessor.instance.Execute(eBaseEventType.startGame, "survive");
            break;
		case "store":	// Открыть меню покупки
			SetMenuMod(EMenuMode.none);
			StoreScreen.instance.ActivateScreen();
			break;
        case "options": // Перейти на экран опций
            SetMenuMod(EMenuMode.options);
            break;
        case "info":   // Перейти на экран информации
            SetMenuMod(EMenuMode.info);
            break;

        case "sound":    // Выбор режима озвучивания игры
            NextSoundVolume();
            break;
        case "language":   // Переключатель языка
            NextLanguage();
            break;

        case "rateMe":   // Rate application
            PluginRateApp.ShowRatePromt();
            // Update watches this flag while in info mode.
            waitRateMe = true;
            break;

		case "demons":  // Monsters
			break;
			
		case "achievs":	 // GameCenter achievs
            break;

        case "boards":   // GameCenter boards
            // Each leaderboard button opens the named board and shows a prompt in mode none, and
            // that prompt's finish also comes back to Execute.
            GCManager.LaunchBoard("TotalScore");
            PromptDialog.Launch(LocService.GetLocString("ttlGameCenter"),
                                LocService.GetLocString("GameCenterLaunch"),
                                PromptDialog.EMode.none, -1.0f, this, PromptDialog.EFinishing.gameCenter);
            break;
		case "about":	// На экран "about"
			SetMenuMod(EMenuMode.about);
			break;
				
		//== INFO
        case "logoGC":  // "Game Center"
            GCManager.LaunchBoard("TotalScore");
            PromptDialog.Launch(LocService.GetLocString("ttlGameCenter"),
                                LocService.GetLocString("GameCenterLaunch"),
                                PromptDialog.EMode.none, -1.0f, this, PromptDialog.EFinishing.gameCenter);
            break;
		case "logoFB":  // FaceBook
            HttpBrowser.OpenBrowser("https://www.facebook.com/pages/example-page");
			break;
		case "logoTwit":	// Twiter	
			HttpBrowser.OpenBrowser("https://twitter.com/example_game");
			break;
		case "credits":	// Credit		
			break;
		case "eula":	// EULA		
			break;
		case "ppolice":	// Privacy Police		
			break;
		case "tos":	// Terms of Service		
			break;
            
        //== BOARDS
        case "brdScore":
            GCManager.LaunchBoard("TotalScore");
            PromptDialog.Launch(LocService.GetLocString("ttlGameCenter"),
                                LocService.GetLocString("GameCenterLaunch"),
                                PromptDialog.EMode.none, -1.0f, this, PromptDialog.EFinishing.gameCenter);
            break;
        case "brdKills":
            GCManager.LaunchBoard("TotalKill");
            PromptDialog.Launch(LocService.GetLocString("ttlGameCenter"),
                                LocService.GetLocString("GameCenterLaunch"),
                                PromptDialog.EMode.none, -1.0f, this, PromptDialog.EFinishing.gameCenter);
            break;
        case "brdWave":
            GCManager.LaunchBoard("TotalWave");
            PromptDialog.Launch(LocService.GetLocString("ttlGameCenter"),
                                LocService.GetLocString("GameCenterLaunch"),
                                PromptDialog.EMode.none, -1.0f, this, PromptDialog.EFinishing.gameCenter);
            break;
 
            
		//== COMMON
		case "exit":
			ExitCurMenu();
			break;
        case "buyFullVer":	// Переход на Full Версию
            GameUtils.LaunchFullVersionPurchase();
            break;
        #endregion
        }
    }

	/// <summary>
	/// Maps the current mode to its parent. About and boards go back to info; main goes to none and
	/// switches the start screen to its profile mode; options and info go to main.
	/// </summary>
	void ExitCurMenu() {
        EMenuMode mod = EMenuMode.main;
		switch(curMod) {
		case EMenuMode.about: 	mod = EMenuMode.info; break;
		case EMenuMode.boards: 	mod = EMenuMode.info; break;
        case EMenuMode.main: mod = EMenuMode.none; StartScreen.instance.SetMenuMode(StartScreen.EMenuMode.profile); break;
		}
		SetMenuMod(mod);
	}

    /// <summary>
    /// Works in two phases: it hides the old mode's folder, then shows the new one and sets its
    /// title, and finally saves the mode. Asking for the current mode returns at once with no
    /// changes.
    /// </summary>
    void SetMenuMod(EMenuMode mod) {
        if (curMod == mod) return;
        switch (curMod) {
        case EMenuMode.main:
            foldMain.SetActiveRecursively(false);
			TaskGui.instance.Activate(false);
            break;
		case EMenuMode.options:
			foldOptions.SetActiveRecursively(false);
			break;
		case EMenuMode.info:
			foldInfo.SetActiveRecursively(false);
			break;
		case EMenuMode.about:
			foldAbout.SetActiveRecursively(false);
			break;
		case EMenuMode.boards:
			foldBoards.SetActiveRecursively(false);
			break;
		}

        switch (mod) {
        case EMenuMode.none:
            // None deactivates this whole object and its children, so Update stops until the
            // object is activated again.
            base.gameObject.SetActiveRecursively(false);
            break;
        case EMenuMode.main:
            nodTitle.text = LocService.GetLocString(titleMain);
            foldMain.SetActiveRecursively(true);
			TaskGui.instance.Activate(true);
            break;
		case EMenuMode.options:
			nodTitle.text = LocService.GetLocString(titleOptions);
			foldOptions.SetActiveRecursively(true);
            // Captures the current language before the language button label is drawn.
            curLangId = LocService.curLocalId;
            UpdateLanguageNod();
            UpdateSoundNod();
			break;
		case EMenuMode.info:
			nodTitle.text = LocService.GetLocString(titleInfo);
			foldInfo.SetActiveRecursively(true);
            if (rateMeButton != null) {
                // Same rule as in Update. Entering info also clears any pending rate wait.
                rateMeButton.EnableButton = PlayerPrefs.GetInt("rateDid", 0) == 0;
            }
            waitRateMe = false;
			break;
		case EMenuMode.about:
			nodTitle.text = LocService.GetLocString(titleAbout);
			foldAbout.SetActiveRecursively(true);
			break;
		case EMenuMode.boards:
			nodTitle.text = LocService.GetLocString(titleBoards);
			foldBoards.SetActiveRecursively(true);
			break;
		}
		curMod = mod;
		// Saved on every change, including none, which Launch maps back to main.
		PlayerPrefs.SetInt(modKey, (int)curMod);
    }

	/// <summary>
	/// For example, volume 1 looks up the key "Normal". A value outside 0..2 leaves the literal
	/// "undefined", which is still shown.
	/// </summary>
	void UpdateSoundNod() {
		string lbl = "undefined";
		switch(ProfileData.instance.GetIntData(ProfileData.eDataId.sndvolume)) {
		case 0: lbl = LocService.GetLocString(sndVolName[0]); break;
		case 1: lbl = LocService.GetLocString(sndVolName[1]); break;
		case 2: lbl = LocService.GetLocString(sndVolName[2]); break;
		}
        if (btnSoundVol != null) btnSoundVol.SetText(lbl);
	}

	void UpdateLanguageNod() {
		// With one or no locales the language button is hidden. Otherwise it shows the name of
		// curLangId and saves a non-empty id under "localsId".
		if(LocService.LocalsQuantity > 1) {
            if (btnLanguage != null) btnLanguage.SetText(LocService.GetLanguageName(curLangId));
            if (!string.IsNullOrEmpty(curLangId)) PlayerPrefs.SetString("localsId", curLangId);
        } else {
            if (btnLanguage != null) btnLanguage.gameObject.SetActiveRecursively(false);
        }
	}

	void NextLanguage() {
        // If the next id equals the current one (string.Compare returns 0), nothing is reloaded or
        // refreshed.
        string newLocal = LocService.GetNextLang(curLangId);

		if(string.Compare(newLocal, curLangId) != 0) {
            LocService.instance.LoadLocal(newLocal);

            curLangId = newLocal;
            // The title and both option labels are re-read after the new locale loads, since they
            // were set in the old language.
            nodTitle.text = LocService.GetLocString(titleOptions);
			UpdateLanguageNod();
			UpdateSoundNod();

            // update all in list
            if (locStringsToUpdate != null) {
                foreach (LocString s in locStringsToUpdate) {
                    s.UpdateString();
                }
            }
        }
	}

	void NextSoundVolume() {
		int vol = ProfileData.instance.GetIntData(ProfileData.eDataId.sndvolume);
        // Cycles 0 → 1 → 2 → 0. For example, 2 becomes 3, which is out of range and wraps to 0.
        if(++vol > 2) {
            vol = 0;
        }
        // With a sound system present, the volume goes through its GlobalVolume property.
        // Otherwise it is written straight to the profile.
        if (SoundSystem.instance != null) {
            SoundSystem.instance.GlobalVolume = vol;
        } else {
            ProfileData.instance.SetData(ProfileData.eDataId.sndvolume, vol);
        }
        UpdateSoundNod();
    }
}
