using UnityEngine;

// In-game HUD; the screen that takes the input while no other screen is up.
public class GuiManager : BaseScreen
{
	private static GuiManager _singleton;
	public static GuiManager instance { get { return _singleton; } }

	public static bool IsActive { get { return _singleton != null && _singleton.isActive; } }

	public enum eState
	{
		attack,
		cast,
		boss
	}

	[System.Serializable]
	public class GuiEnemyStatus
	{
		public enum ESpriteId
		{
			healthBack = 0,
			healthFore = 1
		}

		// no health bars over the demons
		public bool hide = false;
		// half of the width and the height of a bar
		public Vector2 size = new Vector2(40.0f, 6.0f);
		// sheet of the bar sprites: a sprite a row, the first row at the bottom
		public Material spriteShitMaterial;
		public Vector2 uvSpriteSize = new Vector2(1.0f, 0.5f);

		public Vector2 GetUVs(ESpriteId id)
		{
			return new Vector2(0.0f, uvSpriteSize.y * (int)id);
		}
	}

	public GuiEnemyStatus enemyGuiPanel = new GuiEnemyStatus();
	public GuiProgress bossProgress;
	public FloatingScoreGui floatingScoreGui;
	public MagicLine magicLine;
	public MagicButtons magicButtons;

	// buttons hidden while a symbol is drawn
	public ScreenButton castButton;
	public ScreenButton powerUpButton;

	private bool isActive = false;
	private eState curState = eState.attack;
	private eState stateBeforeCast = eState.attack;

	private bool isSessionRun = false;
	private float sessionTime = 0.0f;
	private int sessionTimeInt = 0;

	public int SessionTimeInt { get { return sessionTimeInt; } }

	public override bool SetupInstance()
	{
		if (_singleton == null)
		{
			_singleton = this;
			return base.SetupInstance();
		}
		return false;
	}

	void LateUpdate()
	{
		if (!isActive)
		{
			return;
		}

		// the hud takes the input back when no other screen is up
		if (InterfaceManager.instance.curActiveScreen == null)
		{
			InterfaceManager.instance.curActiveScreen = this;
		}

		if (isSessionRun && !Timer.GamePause)
		{
			sessionTime += Timer.RealDelta;
			int seconds = (int)sessionTime;
			if (seconds > sessionTimeInt)
			{
				GameStats.instance.IncrementSessionTime(seconds - sessionTimeInt);
				sessionTimeInt = seconds;
			}
		}
	}

	public void ActivateManager(bool on)
	{
		isActive = on;
		if (on)
		{
			gameObject.SetActiveRecursively(true);
			if (magicLine != null)
			{
				magicLine.Activate(true);
			}
			ApplyState();

			if (InterfaceManager.instance.curActiveScreen == null)
			{
				InterfaceManager.instance.curActiveScreen = this;
			}
		}
		else
		{
			if (InterfaceManager.instance.curActiveScreen == this)
			{
				InterfaceManager.instance.curActiveScreen = null;
			}

			if (magicLine != null)
			{
				magicLine.Activate(false);
			}
			gameObject.SetActiveRecursively(false);
		}
	}

	// a screen that opens over the hud closes it
	protected override void EndScreen()
	{
		ActivateManager(false);
	}

	public void ChangeState(eState s)
	{
		if (s == eState.cast)
		{
			if (curState != eState.cast)
			{
				stateBeforeCast = curState;
			}
		}
		else if (s == eState.attack && curState == eState.cast)
		{
			// the end of a cast goes back to the fight it broke
			s = stateBeforeCast;
		}
		curState = s;

		if (isActive)
		{
			ApplyState();
		}
	}

	private void ApplyState()
	{
		bool isCast = curState == eState.cast;
		bool isBoss = curState == eState.boss || (isCast && stateBeforeCast == eState.boss);

		ShowPart(castButton, !isCast);
		ShowPart(powerUpButton, !isCast);
		ShowPart(bossProgress, isBoss);
	}

	private static void ShowPart(Component part, bool show)
	{
		if (part != null)
		{
			part.gameObject.SetActiveRecursively(show);
		}
	}

	public void StartSession()
	{
		sessionTime = 0.0f;
		sessionTimeInt = 0;
		isSessionRun = true;
		curState = eState.attack;
		stateBeforeCast = eState.attack;
		if (magicLine != null)
		{
			magicLine.SetupLine();
		}
	}

	// the session is over: its time stays for the results
	public void PostSession()
	{
		isSessionRun = false;
	}
}
