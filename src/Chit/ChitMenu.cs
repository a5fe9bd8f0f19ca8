/*
 * Implements a developer menu drawn with Unity's immediate-mode GUI. Update binds the static
 * singleton once PlayerController exists. While the menu is closed, Update watches for a rapid tap
 * sequence in one screen corner, which sends chitTurnon through MainEventProcessor, and maps the
 * B, N and M keys to spell casts. The static DoActive opens or closes the menu: opening registers
 * a Timer time scale whose id in chitTimescaleId marks the menu as open, parks the active
 * interface screen and blocks interface input. While open, OnGUI draws the page chosen by menuMod,
 * whose buttons edit player, profile, wave, upgrade and test settings.
 */
using UnityEngine;

public class ChitMenu : MonoBehaviour
{
    /// <summary>
    /// Set only in Update, once PlayerController.instance exists; every static entry point returns
    /// or reports false while it is null.
    /// </summary>
    private static ChitMenu _sigleton  = null;
    private static int curResolutionIdx = 0;

    /// <summary>
    /// False until Update has assigned the singleton.
    /// </summary>
    public static bool IsEnableTestButtons { get { return _sigleton != null && _sigleton.isEnableTestButtons; } }
    /// <summary>
    /// As written it returns false, so Awake deactivates the object.
    /// </summary>
    private bool IsChitEnable
    {
        get
        {

            return false;
        }
    }
    
    /// <summary>
    /// Counts consecutive corner taps that each came within one second of the previous one.
    /// </summary>
    private int chitTapCount            = 0;
    private float chitLastTime          = 0f;
    /// <summary>
    /// Id of the Timer time scale added by DoActive(true); -1 means the menu is closed. It switches
    /// Update between gesture detection and the button delay countdown, and it gates drawing in
    /// OnGUI.
    /// </summary>
    private int chitTimescaleId         = -1;
    /// <summary>
    /// Id of the slowdown time scale toggled from the main page; it stays registered after the menu
    /// closes, and -1 means none.
    /// </summary>
    private int chitFreezeTimescaleId   = -1;
    /// <summary>
    /// Interface screen that was active when the menu opened, restored by DoActive(false).
    /// </summary>
    private BaseScreen storedActiveScreen = null;
    
    
    private void Awake()
    {
        // Clears any singleton so that Update rebinds to this instance.
        _sigleton                       = null;
        chitTapCount                    = 0;
        chitLastTime                    = 0f;
        chitTimescaleId                 = -1;
        menuMod                         = 0;

        // SetActiveRecursively(false) also stops Update and OnGUI on this object.
        if (!IsChitEnable)
        {
            gameObject.SetActiveRecursively(false);
        }
    }
    private void Update()
    {
        // Binding waits for the player because the baseline critical chance and maximum health
        // read here are what the critical and health toggles restore.
        if (_sigleton == null)
        {
            if (PlayerController.instance == null)
                return;
            
            _sigleton                   = this;
            baseCriticalChance          = PlayerController.instance.criticalChance;
            basePlayerHealth            = PlayerController.instance.health.max;
        }

        if (chitTimescaleId == -1)
        {
            // The gesture is only watched while GuiManager is inactive or the game is paused.
            if (GuiManager.IsActive == false || Timer.GamePause == true)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Vector2 touchPos        = TouchController.instance.TouchPos;
                    // A tap counts only if x is below 20% of the camera's pixel width and y is
                    // above 80% of its pixel height.
                    if (touchPos.x < ExorcCamera.instance.camera.pixelWidth * 0.2f)
                        if (TouchController.instance.TouchPos.y > ExorcCamera.instance.camera.pixelHeight * 0.8f)
                        {
                            // Trace: the first tap, or one more than a second after the last, sets
                            // the count to 1. Each quick tap after that compares and then
                            // increments, so the sixth quick tap sees 5 > 4, resets the count to 0
                            // and sends chitTurnon.
                            if (Time.timeSinceLevelLoad - chitLastTime < 1f)
                            {
                                if (chitTapCount++ > 4)
                                {
                                    chitTapCount            = 0;
                                    MainEventProcessor.instance.Execute(eBaseEventType.chitTurnon, null);
                                }
                            }
                            else
                            {
                                chitTapCount                = 1;
                            }
                            // Updated on every tap in the region, so the one-second window is
                            // measured from the most recent tap.
                            chitLastTime                    = Time.timeSinceLevelLoad;
                        }
                }
            }

            // Spell hotkeys work whenever the menu is closed, regardless of the GUI and pause
            // checks above.
            if (Input.GetKeyDown(KeyCode.B))
            {
                MagicManager.instance.MakeCast(MagicManager.eSpell.freeze);
            }
            if (Input.GetKeyDown(KeyCode.N))
            {
                MagicManager.instance.MakeCast(MagicManager.eSpell.lighting);
            }
            if (Input.GetKeyDown(KeyCode.M))
            {
                MagicManager.instance.MakeCast(MagicManager.eSpell.thunder);
            }
        }
        else if (menuEnableDelay >= 0f)
        {
            // While the menu is open, the delay counts down by Timer.AbsoluteDelta and is parked
            // at -1 once it reaches zero, which re-enables ChitButton.
            menuEnableDelay             -= Timer.AbsoluteDelta;
            if (menuEnableDelay <= 0f)
            {
                menuEnableDelay         = -1f;
            }
        }


    }
    private void OnGUI()
    {
        if (_sigleton == null)
            return;

        // menuMod picks the page; values outside 0 to 4 draw nothing.
        if (chitTimescaleId != -1)
        {
            switch(menuMod)
            {
                case 0: MenuMod0(); break;
                case 1: MenuMod1(); break;
                case 2: MenuMod2(); break;
                case 3: MenuMod3(); break;
                case 4: MenuMod4(); break;
            }
        }
    }

    #region Menu realisation
    
    /// <summary>
    /// Page selector: 0 main, 1 wave launch, 2 player progress, 3 upgrades, 4 test data.
    /// </summary>
    private int menuMod                 = 0;
    /// <summary>
    /// Baselines captured when the singleton binds; basePlayerHealth is also overwritten each time
    /// the health toggle is turned on.
    /// </summary>
    private float baseCriticalChance    = 0f;
    private int basePlayerHealth        = 0;
    private int waveNum                 = 0;
    private int playerRank              = 0;
    private int gradeIdx                = 0;
    /// <summary>
    /// Tracks whether the 10000 offset is currently applied to the dark screen counts.
    /// </summary>
    private bool darkScreenDisable      = false;
    private bool isEnableTestButtons    = false;
    /// <summary>
    /// Main page: column 0 holds navigation, time and language actions; column 1 holds player
    /// toggles and the data reset.
    /// </summary>
    private void MenuMod0()
    {
        if (ChitButton("Return to game.", 0, 0))
        {
            MainEventProcessor.instance.Execute(eBaseEventType.chitTurnoff, null);
        }

        if (ChitButton("Release all enemes.", 0, 1))
        {
            EnemesManager.instance.ReleaseAllEnemes();
        }

        if (ChitButton("Choose profile", 0, 2))
        {
            // Closes the menu and clears the chosen profile in both ProfileManager and the stored
            // "lastprofile" preference, then returns to the main screen.
            MainEventProcessor.instance.Execute(eBaseEventType.chitTurnoff, null);
            if (ProfileManager.instance != null)
                ProfileManager.instance.ChoosedProfile          = -1;
            PlayerPrefs.SetInt("lastprofile", -1);
            MainEventProcessor.instance.Execute(eBaseEventType.startMainScreen, null);
        }

        if (ChitButton("Launch Wave", 0, 3))
        {
            menuMod                     = 1;
            waveNum                     = 0;
        }
        
        if (ChitButton("Restart Game", 0, 4))
        {
            MainEventProcessor.instance.Execute(eBaseEventType.chitTurnoff, null);
            MainEventProcessor.instance.Execute(eBaseEventType.startMainScreen, null);
        }
        
        // The slowdown has its own id, separate from the menu's time scale, so it persists after
        // the menu closes until it is toggled here again.
        if (ChitButton(chitFreezeTimescaleId != -1 ? "Normal Time Scale" : "Time Scale = 0.1", 0, 5))
        {
            if (chitFreezeTimescaleId == -1)
            {
                chitFreezeTimescaleId       = Timer.instance.AddTimeScale(0f, 100000f, 0.1f);
            }
            else
            {
                Timer.instance.DelTimeScale(chitFreezeTimescaleId);
                chitFreezeTimescaleId       = -1;
            }
        }
        if (ChitButton("Lang: " + LocService.GetLanguageName(null), 0, 6))
        {
            // Picks the key after the current language in the enumeration order of
            // localsList.Keys, wrapping to the first. With keys en, ru, de and current de, nextLoc
            // stays en; with current en it becomes ru.
            bool isNextRecord       = false;
            string nextLoc          = null;
            foreach(string str in LocService.localsList.Keys)
            {
                if (nextLoc == null)
                    nextLoc             = str;
                if (isNextRecord)
                {
                    nextLoc             = str;
                    break;
                }
                if (str == LocService.curLocalId)
                {
                    isNextRecord        = true;
                }
            }
            // Nothing is loaded when the current language is the only one listed.
            if (nextLoc != null && nextLoc != LocService.curLocalId)
                LocService.instance.LoadLocal(nextLoc);
        }

        if (ChitButton("Player progress", 1, 0))
        {
            menuMod = 2;
            playerRank              = PlayerController.instance.Rank;            
        }
        // The 10000 threshold decides both the label and the action. Turning on stores the real
        // maximum and sets max and current to 20000; turning off restores both to the stored
        // value, so 150 becomes 20000 and then 150 again.
        if (ChitButton(PlayerController.instance.health.max <= 10000 ? "On health chit" : "Off health chit", 1, 2))
        {
            if (PlayerController.instance.health.max > 10000)
            {
                PlayerController.instance.health.max   = basePlayerHealth;
                PlayerController.instance.health.cur   = basePlayerHealth;
            }
            else
            {
                basePlayerHealth                       = PlayerController.instance.health.max;
                PlayerController.instance.health.max   = 20000;
                PlayerController.instance.health.cur   = 20000;
            }
        }

        if (ChitButton(PlayerController.instance.criticalChance != 100f ? "100% of critical." : "Normal of critical.", 1, 3))
        {
            // Toggles between exactly 100 and the baseline captured at binding.
            PlayerController.instance.criticalChance    = PlayerController.instance.criticalChance != 100f ? 100f : baseCriticalChance;
        }

        if (ChitButton(!PlayerController.instance.slicePower.ChargeEnable ? "Slice charge enable" : "Slice charge disable", 1, 4))
        {
            PlayerController.instance.slicePower.ChargeEnable   = !PlayerController.instance.slicePower.ChargeEnable;
        }

        if (ChitButton("Config Test Data", 1, 5))
        {
            menuMod                                             = 4;
        }

        if (ChitButton("Reset All Data", 1, 6))
        {
            // With a chosen profile (CurProfile 0 or more) only that profile is cleared; otherwise
            // every PlayerPrefs key is deleted. Upgrade data is reloaded either way.
            if (ProfileData.instance != null && ProfileData.instance.CurProfile >= 0)
            {
                ProfileData.instance.ClearProfile(ProfileData.instance.CurProfile);
            }
            else
            {
                PlayerPrefs.DeleteAll();
            }
            UpgradeService.ReloadData();
        }
    }
    /// <summary>
    /// Indices below the prefab count name a prefab; higher ones name generated waves counted from
    /// 1. With 3 prefabs, index 3 gives "1" and index 5 gives "3".
    /// </summary>
    private string GetWaveName(int waveIdx)
    {
        int wavePrefNum                     = WaveGenerator.instance.wavePrefabs != null ? WaveGenerator.instance.wavePrefabs.Length : 0;
        if (waveIdx < wavePrefNum)
            return WaveGenerator.instance.wavePrefabs[waveIdx].prefabId;
        return "" + (waveIdx - wavePrefNum + 1);
    }
    /// <summary>
    /// Wave page: waveNum runs from 0 to 9 + prefab count and wraps at both ends, giving ten
    /// generated wave numbers after the prefabs.
    /// </summary>
    private void MenuMod1()
    {
        if (ChitButton("Exit", 0, 0))
        {
            menuMod                     = 0;
        }

        int wavePrefNum                 = WaveGenerator.instance.wavePrefabs != null ? WaveGenerator.instance.wavePrefabs.Length : 0;
        if (ChitButton("Wave: " + GetWaveName(waveNum), 0, 2))
        {
            // Closes the menu and starts the game before setting the wave.
            MainEventProcessor.instance.Execute(eBaseEventType.chitTurnoff, null);
            MainEventProcessor.instance.Execute(eBaseEventType.startGame, null);
            
            if (waveNum < wavePrefNum)
            {
                // A prefab wave runs as wave number 1 with that prefab; a generated wave clears
                // the prefab and uses its own number, so with 3 prefabs waveNum 5 starts wave 3.
                WaveGenerator.instance.curWaveNum   = 1;
                WaveGenerator.instance.SetWavePrefab(WaveGenerator.instance.wavePrefabs[waveNum]);
            }
            else
            {
                WaveGenerator.instance.curWaveNum   = waveNum - wavePrefNum + 1;
                WaveGenerator.instance.SetWavePrefab(null);
            }
        }
        if (ChitButton("Previouse", 0, 3))
        {
            if (waveNum < 1)
                waveNum                         = 9 + wavePrefNum;
            else
                --waveNum;
        }
        if (ChitButton("Next", 1, 3))
        {
            if (waveNum >= 9 + wavePrefNum)
                waveNum                         = 0;
            else
                ++waveNum;
        }
    }
    /// <summary>
    /// Progress page; gem changes go through ProfileData and then refresh the gem display.
    /// </summary>
    private void MenuMod2()
    {
        if (ChitButton("Exit", 0, 0))
        {
            menuMod                             = 0;
        }

        if (ChitButton("Add 10 000 gems", 0, 1))
        {
            int gemsMonety                      = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
            ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, gemsMonety + 10000);
            InterfaceManager.instance.UpdateGems();
        }
        if (ChitButton("Remove all gems", 1, 1))
        {
            ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 0);
            InterfaceManager.instance.UpdateGems();
        }

        // playerRank is a local edit buffer seeded from PlayerController.Rank when the page opens.
        // This button writes it to the profile, resets the task set and returns to the main page.
        if (ChitButton("Rank: " + playerRank, 0, 2))
        {
            ProfileData.instance.SetData(ProfileData.eDataId.playerrank, playerRank);
            TaskManager.instance.ResetTask();
            menuMod                             = 0;
        }
        // Down stops at 1 and Up at 20, so a seed outside that range can only move back toward it.
        if (ChitButton("Down", 0, 3))
        {
            if (playerRank > 1)
                --playerRank;
        }
        if (ChitButton("Up", 1, 3))
        {
            if (playerRank < 20)
                ++playerRank;
        }
        
        
        if (ChitButton("Reset task set", 0, 4))
        {
            TaskManager.instance.ResetTask();
        }
        
        
        if (ChitButton("Upgrades", 0, 6))
        {
            gradeIdx                            = 0;
            menuMod                             = 3;
        }
        
        if (ChitButton("VERSION: " + (GameStats.IsFullVersion == false ? "LITE" : "FULL"), 1, 6))
        {
            GameStats.IsFullVersion             = !GameStats.IsFullVersion;
        }
    }
    /// <summary>
    /// Upgrade page, opened from the progress page and returning to it. It indexes items[gradeIdx]
    /// directly, so the item list needs at least one entry.
    /// </summary>
    private void MenuMod3()
    {
        if (ChitButton("Exit", 0, 0))
        {
            menuMod                             = 2;
        }

        // The button shows the current item, then advances gradeIdx and wraps to 0 after the last
        // item.
        if (ChitButton("Upgrade " + UpgradeService.instance.items[gradeIdx].id + "\n" + LocService.GetLocString("store_" + UpgradeService.instance.items[gradeIdx].id), 0, 2))
        {
            ++gradeIdx;
            if (gradeIdx >= UpgradeService.instance.items.Length)
                gradeIdx                    = 0;
        }
        ChitLabel("grade = " + UpgradeService.instance.items[gradeIdx].quantity, 1, 2);
        // Down and Up pass the selected id to ChitUpgrade with false and true; the label above
        // shows that item's quantity.
        if (ChitButton("Down", 0, 3))
        {
            UpgradeService.instance.ChitUpgrade(UpgradeService.instance.items[gradeIdx].id, false);
        }
        if (ChitButton("Up", 1, 3))
        {
            UpgradeService.instance.ChitUpgrade(UpgradeService.instance.items[gradeIdx].id, true);
        }
    }
    private void MenuMod4()
    {
        if (ChitButton("Exit", 0, 0))
        {
            menuMod                             = 0;
        }
                                                                                                              
        if (ChitButton("Test string: " + TestString.TestDataType, 0, 1))
        {
            // From none it jumps to fps; otherwise it steps to the next enum value.
            if (TestString.TestDataType == TestString.eDataId.none)
            {
                TestString.TestDataType         = TestString.eDataId.fps;
            }
            else
            {
                ++TestString.TestDataType;
            }
        }
        
        if (ChitButton("Dark screen " + (darkScreenDisable == false ? "ON" : "OFF"), 0, 4))
        {
            // The flag only flips when a dark screen exists, so each addition of 10000 to countMin
            // and countMax is paired with a later subtraction.
            if (TouchController.instance != null && TouchController.instance.darkScreen != null)
            {
                darkScreenDisable                       = !darkScreenDisable;
                if (darkScreenDisable)
                {
                    TouchController.instance.darkScreen.countMin    += 10000;
                    TouchController.instance.darkScreen.countMax    += 10000;
                }
                else
                {
                    TouchController.instance.darkScreen.countMin    -= 10000;
                    TouchController.instance.darkScreen.countMax    -= 10000;
                }
            }
        }
    }
    
    /// <summary>
    /// Lays out a grid scaled to the screen: n_sc is the smallest integer from 1 with n_sc * 192 at
    /// least Screen.height. At a height of 720, n_sc is 4, so each cell is 280 by 64 pixels,
    /// columns start at x 20 and 340, and row 2 starts at y 176.
    /// </summary>
    private Rect TableRect(int col, int row)
    {
        int n_sc            = 1;
        for (; n_sc * 192 < Screen.height; ++n_sc)
            ;

        int button_w        = 5 * n_sc;
        int button_h        = 4 * n_sc;
        
        float left          = button_w * (1 + col * (13 + 3));
        float upper         = button_h * (1 + row * (3 + 2));
        return new Rect(left, upper, button_w * 14, button_h * 4);
    }
    
    /// <summary>
    /// -1 means buttons respond; DoActive(true) sets it to 1 and Update counts it down.
    /// </summary>
    private float menuEnableDelay       = -1f;
    private bool ChitButton(string txt, int col, int row)
    {
        // GUI.Button is called before the delay check so the button is still drawn while its
        // clicks are ignored.
        bool isPress        = GUI.Button(TableRect(col, row), txt);
        if (menuEnableDelay >= 0f)
            return false;
        return isPress;
    }
    private void ChitLabel(string txt, int col, int row)
    {
        GUI.Label(TableRect(col, row), txt);
    }
    #endregion


    /// <summary>
    /// Opens the menu with true and closes it with false, and does nothing before the singleton
    /// binds. The time scale, screen swap and delay apply only on a real state change, so repeated
    /// calls in the same direction only reassert disableInput.
    /// </summary>
    public static void DoActive(bool isActive)
    {
        if (_sigleton == null)
            return;
        if (isActive)
        {
            if (_sigleton.chitTimescaleId == -1)
            {
                _sigleton.chitTimescaleId   = Timer.instance.AddTimeScale(0f, 10000f, 0f);
                _sigleton.menuEnableDelay   = 1f;
                _sigleton.storedActiveScreen= InterfaceManager.instance.curActiveScreen;
                // Clearing the active screen here and restoring the stored one on close hands the
                // screen back exactly as it was.
                InterfaceManager.instance.curActiveScreen = null;
            }
            InterfaceManager.instance.disableInput = true;
        }
        else
        {
            if (_sigleton.chitTimescaleId != -1)
            {
                Timer.instance.DelTimeScale(_sigleton.chitTimescaleId);
                _sigleton.chitTimescaleId   = -1;
                InterfaceManager.instance.curActiveScreen = _sigleton.storedActiveScreen;
            }
            InterfaceManager.instance.disableInput = false;
        }
    }
}
