/*
 * Keeps the player's state for one game session and turns touches into hit strength. Awake
 * publishes the component as instance, and the other scripts reach the player through it. Each
 * touch begin re-rolls whether the hits of that stroke are critical, and HitPower combines that
 * roll, the power slice and the combo modifier. Health lives only in the session and is reset by
 * StartSession, while rank and gems are read from and written to ProfileData. The power-up timer
 * only runs down when some caller feeds frame time to ReducePowerUp.
 */
using UnityEngine;

// The player: health, rank and gems of the profile, strength of the hits.
public class PlayerController : MonoBehaviour
{
	private static PlayerController _singleton = null;
	/// <summary>
	/// Stays null until Awake runs, and a later Awake of another instance replaces it.
	/// </summary>
	public static PlayerController instance { get { return _singleton; } }

	[System.Serializable]
	public class Health
	{
		public int max = 3;
		public int cur = 3;
	}

	// power slice: on power-up, or when charge is on and one touch redirects redirectsForPower times
	[System.Serializable]
	public class SlicePower
	{
		public int redirectsForPower = 2;

		private bool chargeEnable = false;
		private int redirectCount = 0;
		private int redirectTouchNumber = -1;

		public bool ChargeEnable
		{
			get { return chargeEnable; }
			set { chargeEnable = value; }
		}

		public bool SliceIsPower
		{
			get
			{
				// Example with redirectsForPower 2 and touch number 5: two redirects of touch 5
				// give a count of 2, so the slice is power until that touch ends. A new touch has
				// another number, so the old count no longer matches.
				if (!TouchController.instance.IsSliced)
				{
					return false;
				}
				if (PlayerController.instance.IsOnPowerUp())
				{
					return true;
				}
				return chargeEnable && redirectCount >= redirectsForPower
					&& redirectTouchNumber == TouchController.instance.TouchNumber;
			}
		}

		public void TrailRedirected()
		{
			if (!chargeEnable)
			{
				return;
			}
			// Redirects are counted per touch, and the first redirect of a new touch starts the
			// count again from zero.
			if (redirectTouchNumber != TouchController.instance.TouchNumber)
			{
				redirectTouchNumber = TouchController.instance.TouchNumber;
				redirectCount = 0;
			}
			++redirectCount;
		}
	}

	public Health health = new Health();
	public int heavyDamage = 2;

	// red screen of a wound by the pinhead's hairs
	public WarningScreen woundScreen;
	public float woundTimeout = 1.0f;

	public SlicePower slicePower = new SlicePower();

	// hit strength: 1 is a plain hit
	public float criticalChance = 5.0f;		// percent
	public float criticalDamage = 2.0f;
	public float powerDamage = 3.0f;
	public float tapHitAdd = 0.0f;

	// super hit: hitCountForSuperHit hits of a touch mark an enemy, the next touch hits it
	public GameObject superHitMarkerPrefab;
	public Vector3 superHitMarkerSize = Vector3.one;
	public int hitCountForSuperHit = 3;
	public float superHitDamage = 10.0f;

	// seconds of slicing that a power-up lasts
	public float powerUpTime = 5.0f;

	public int clasterGems = 10;

	[System.NonSerialized]
	public bool isTapGiveGem = false;
	[System.NonSerialized]
	public bool lastHitIsCritical = false;
	[System.NonSerialized]
	public Vector3 lastHitPos = Vector3.zero;

	private float powerUpTimeleft = -1.0f;

	void Awake()
	{
		_singleton = this;
	}

	void Update()
	{
		// a tap is a stroke of the hand too
		if (TouchController.instance.IsTouchBeg)
		{
			HandSlice();
		}
	}

	#region profile
	public int Rank
	{
		// A stored rank of 0 or none reads as 1, so IncrementRank then writes 2.
		get { return Mathf.Max(1, ProfileData.instance.GetIntData(ProfileData.eDataId.playerrank)); }
	}

	public void IncrementRank()
	{
		ProfileData.instance.SetData(ProfileData.eDataId.playerrank, Rank + 1);
	}

	public void AddGems(int n)
	{
		ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt) + n);
	}
	#endregion

	#region session
	public void StartSession()
	{
		health.max = UpgradeService.instance.GetItemAbsQuantity("hs");
		health.cur = health.max;
		// Any value of zero or less means no power-up, and -1 is used as the idle value.
		powerUpTimeleft = -1.0f;
		lastHitIsCritical = false;
		if (woundScreen != null)
		{
			woundScreen.ForceHide();
		}
	}

	public bool IsDead
	{
		get { return health.cur <= 0; }
	}

	public void ReduceHealth(bool isHeavy)
	{
		// Once health is at zero further damage is ignored, so the revive screen or level end is
		// triggered only once per death.
		if (IsDead)
		{
			return;
		}

		health.cur -= isHeavy ? heavyDamage : 1;
		if (health.cur <= 0)
		{
			health.cur = 0;
			if (ReviveScreen.IsNeedRevive())
			{
				ReviveScreen.instance.ActivateScreen(true);
			}
			else
			{
				MainEventProcessor.instance.Execute(eBaseEventType.endSingleLevel);
			}
		}
	}

	public void Revive()
	{
		// Only health is restored; a power-up or critical state carries over.
		health.cur = health.max;
		GuiManager.instance.ActivateManager(true);
	}

	public void DoWound()
	{
		ReduceHealth(false);
		if (woundScreen != null)
		{
			woundScreen.ChangeTimeout(woundTimeout);
		}
	}

	// the wound screen stays woundTimeout after the touch ends
	public void ResetWoundTimeout()
	{
		if (woundScreen != null && woundScreen.IsWarning)
		{
			woundScreen.ChangeTimeout(woundTimeout);
		}
	}
	#endregion

	#region hits
	public float HitPower
	{
		get
		{
			// Example: a critical hit (2) during a power slice (3) gives 6 before the combo
			// modifier.
			float power = 1.0f;
			if (lastHitIsCritical)
			{
				power *= criticalDamage;
			}
			if (slicePower.SliceIsPower)
			{
				power *= powerDamage;
			}
			return ComboSystem.instance.ModifyHit(power);
		}
	}

	public bool CriticalHit
	{
		// A power slice counts as critical even when the roll failed.
		get { return lastHitIsCritical || slicePower.SliceIsPower; }
	}

	// a new stroke of the slice: is it critical
	public void HandSlice()
	{
		// The chance is in percent and is rolled once per touch begin, so every hit of one stroke
		// shares the result.
		lastHitIsCritical = GameUtils.ChanceIsSucessfull(criticalChance);
	}

	public void KillEnemy(BaseEnemy e, GameStats.eKillType killType)
	{
		GameStats.instance.KillEnemy(e, killType);
	}
	#endregion

	#region power-up
	public void OnPowerUp()
	{
		powerUpTimeleft = powerUpTime;
	}

	public bool IsOnPowerUp()
	{
		return powerUpTimeleft > 0.0f;
	}

	public void ReducePowerUp(float dt)
	{
		powerUpTimeleft -= dt;
		// Example: with powerUpTime 5 and dt 1/30, it lasts 150 frames and then snaps to -1.
		if (powerUpTimeleft <= 0.0f)
		{
			powerUpTimeleft = -1.0f;
		}
	}
	#endregion

	#region bonuses
	public void TakeBonus(BaseBonus.eBonus bonus, int param)
	{
		switch (bonus)
		{
		case BaseBonus.eBonus.life:
			// Clamped to max: with max 3, cur 2 and param 2, cur becomes 3.
			health.cur = Mathf.Min(health.max, health.cur + param);
			break;
		case BaseBonus.eBonus.money:
			TakeGems(param);
			break;
		case BaseBonus.eBonus.claster:
			// Example: param 2 with clasterGems 10 gives 20 gems.
			TakeGems(param * clasterGems);
			break;
		case BaseBonus.eBonus.powerup:
			OnPowerUp();
			break;
		}
	}

	private void TakeGems(int n)
	{
		AddGems(n);
		// Gems go both to the saved profile and to this session's stats.
		GameStats.instance.AddGems(n);
	}
	#endregion
}
