/*
 * Controls which part of the start menu is visible: profile selection, the main menu, or a
 * wave-index object. Launch turns off the whole hierarchy and keeps only the root active. It then
 * chooses the main menu when a profile is already chosen or a "lastprofile" value is found, and
 * profile selection otherwise. SetMenuMode switches modes by deactivating the outgoing mode's
 * objects and then activating and, where it applies, launching the incoming one. While profile
 * selection is shown, ScreenUpdate moves to the menu as soon as ProfileManager reports a choice.
 * EndScreen drops to mode none, which hides everything including the task GUI.
 */
using UnityEngine;

public class StartScreen : BaseScreen
{
    private static StartScreen _singleton;
    public static StartScreen instance { get { return _singleton; } }
	
    /// <summary>
    /// storyGame has no case in SetMenuMode. Switching to it only hides the previous mode's
    /// objects.
    /// </summary>
    public enum EMenuMode
    {
        none,
        profile,
        menu,
        storyGame,
        surviveGame
    };
    public GameObject refGo_WaveIndex;
    public ProfileManager refProfileChoose;
    public MenuManager refMainMenu;
    public LevelChoose refLevelChoose;

    /// <summary>
    /// The mode currently shown. SetMenuMode ignores any request equal to it.
    /// </summary>
    private EMenuMode curMode;

    public float backRotateSpeed = -10.0f;

    public override bool SetupInstance()
    {
        // Only the first instance registers. Any later instance returns false without running the
        // base setup.
        if (_singleton == null)
        {
            _singleton = this;
            curMode = EMenuMode.none;
            return base.SetupInstance();
        }

        return false;
    }

    protected override void ScreenUpdate()
    {
        base.ScreenUpdate();

        switch (curMode)
        {
            case EMenuMode.profile:
                // This is polled every frame; -1 means no profile has been chosen yet.
                if (ProfileManager.instance.ChoosedProfile != -1)
                {
                    SetMenuMode(EMenuMode.menu);
                }
                break;

        }
    }
    protected override void Launch()
    {
        base.Launch();
		
		// Deactivating recursively and then reactivating only the root leaves every child off, so
		// SetMenuMode can turn on just the chosen mode's objects.
		gameObject.SetActiveRecursively(false);
		gameObject.active = true;

        // Refresh menu state
        curMode = EMenuMode.none;

        bool needChooseProfile = false;
		if (ProfileManager.instance == null || ProfileManager.instance.ChoosedProfile < 0)
		{
			needChooseProfile = true;
		}
        if (needChooseProfile)
        {
			// Try load last profile
			int lastPrifile = PlayerPrefs.GetInt("lastprofile",0);
			// GetInt defaults to 0, so when no key is stored profile 0 is used. Only a stored
			// negative value leads to profile selection.
			if (lastPrifile >= 0)
			{
				ProfileData.instance.CurProfile = lastPrifile;
				needChooseProfile = false;
			}
        }

        if (needChooseProfile)
        {
			// Clears the stored "menumod" entry whenever profile selection is shown.
			PlayerPrefs.DeleteKey("menumod");
            SetMenuMode(EMenuMode.profile);
        }
        else
        {
			SetMenuMode(EMenuMode.menu);
			
			// Check need create profile
			if (!ProfileData.instance.IsHaveProfile(ProfileData.instance.CurProfile))
			{
				// Makes sure the restored profile index has data before the menu uses it.
				ProfileData.instance.CreateProfile(ProfileData.instance.CurProfile);
			}
        }

        if (TouchController.instance != null)
        {
            // Switches touch input to its interface state whenever the start screen launches, if a
            // TouchController exists.
            TouchController.instance.SetState(TouchController.eState.inInterface);
        }
    }
    protected override void EndScreen()
    {
        SetMenuMode(EMenuMode.none);
        base.EndScreen();
    }

    public void SetMenuMode(EMenuMode eMode)
    {
        if (eMode == curMode)
            return;

        // Mode none hides the entire screen hierarchy, which already covers the outgoing mode's
        // objects, so the teardown switch below is skipped.
        if (eMode == EMenuMode.none)
        {
            gameObject.SetActiveRecursively(false);
            TaskGui.instance.Activate(false);
        }
        else
        {
            // Tears down the outgoing mode first. Only the menu case leaves out a null check.
            switch (curMode)
            {
                case EMenuMode.profile:
                    if (refProfileChoose != null)
                    {
                        refProfileChoose.gameObject.SetActiveRecursively(false);
                    }
                    break;
                case EMenuMode.menu:
                    refMainMenu.gameObject.SetActiveRecursively(false);
                    break;
                case EMenuMode.surviveGame:
                    if (refGo_WaveIndex != null)
                    {
                        refGo_WaveIndex.SetActiveRecursively(false);
                    }
                    break;
            }

            switch (eMode)
            {
                case EMenuMode.profile:
                    // Profile selection is activated recursively. The main menu below only has its
                    // root set active, so its children keep their own state.
                    refProfileChoose.gameObject.SetActiveRecursively(true);
                    refProfileChoose.Launch();
                    break;
                case EMenuMode.menu:
                    refMainMenu.gameObject.active = true;
                    refMainMenu.Launch();
                    break;
                case EMenuMode.surviveGame:
                    refGo_WaveIndex.SetActiveRecursively(true);
                    break;
            }
        }

        // The mode is recorded after the objects change, so the early-return check compares
        // against what is actually shown.
        curMode = eMode;
    }
}
