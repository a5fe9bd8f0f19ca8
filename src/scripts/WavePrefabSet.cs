/*
 * Decides whether a prepared wave prefab may replace a generated wave, and records its completion
 * in ProfileData. WaveGenerator asks each set's CanLaunch in array order, uses the first that
 * passes, and on wave destroy calls SetComplete and stores prefabId as the previous wave id that
 * later sets compare against prevPrefabId.
 */
using UnityEngine;

/// <summary>
/// Prepared wave prefab with its launch conditions.
/// </summary>
[System.Serializable]
public class WavePrefabSet
{
	/// <summary>
	/// Condition of wave launching.
	/// </summary>
	public enum eWaveCondition
	{
		none,
		nospecial,
		slice,
		sliceContinue,
		chargeSlice,
		magicUse,
		enemyFighting,
	}

	public GameObject			wavePrefab = null;
	public eWaveCondition		launchCondition = eWaveCondition.none;
	public int					minEnemyLvl = 0;
	public int					minPlayerRank = 0;
	public string				prevPrefabId = null;
	public string[]				requireIds = null;
	public string				needUpgrade = null;
	public string				prefabId = "undefined";
	public BaseEnemy.eEnemyID	enemyId = BaseEnemy.eEnemyID.undefined;

	/// <summary>
	/// Check wave prefab can be launched.
	/// </summary>
	/// <returns>True if wave can be launched.</returns>
	public bool CanLaunch()
	{
		if (ProfileData.instance.WavePrefabIsCompleted(prefabId))
		{
			return false;
		}

		bool canLaunch = true;
		// A set left at none never launches; no other condition value is checked here.
		if (launchCondition == eWaveCondition.none)
		{
			canLaunch = false;
		}

		// Zero or negative minimums switch these two checks off.
		if (canLaunch && minEnemyLvl > 0 && WaveGenerator.instance.enemyLevel < minEnemyLvl)
		{
			canLaunch = false;
		}

		if (canLaunch && minPlayerRank > 0 && PlayerController.instance.Rank < minPlayerRank)
		{
			canLaunch = false;
		}

		if (canLaunch && enemyId != BaseEnemy.eEnemyID.undefined)
		{
			EnemyPrefab enemyPrefab = EnemyPrefab.PrefabForEnemy(enemyId);
			if (enemyPrefab == null)
			{
				canLaunch = false;
			}
			else if (WaveGenerator.ValueByWave.GetValueForWave(WaveGenerator.instance.curWaveNum,
				enemyPrefab.wavedata.maxLiveByWave, 0) <= 0)
			{
				canLaunch = false;
			}
		}

		// Chains sets: launches only right after the named prefab wave, since PrevWaveId is null
		// after a generated wave.
		if (canLaunch && !string.IsNullOrEmpty(prevPrefabId))
		{
			if (string.IsNullOrEmpty(WaveGenerator.instance.PrevWaveId)
				|| string.Compare(WaveGenerator.instance.PrevWaveId, prevPrefabId) != 0)
			{
				canLaunch = false;
			}
		}

		// Every listed id must be completed; an empty array passes.
		if (canLaunch && requireIds != null)
		{
			for (int i = 0; i < requireIds.Length; i++)
			{
				if (!ProfileData.instance.WavePrefabIsCompleted(requireIds[i]))
				{
					canLaunch = false;
					break;
				}
			}
		}

		if (canLaunch && !string.IsNullOrEmpty(needUpgrade)
			&& UpgradeService.instance.GetItemQuantity(needUpgrade) == 0)
		{
			canLaunch = false;
		}

		return canLaunch;
	}

	/// <summary>
	/// Mark wave prefab as completed.
	/// </summary>
	/// <param name="isComplete">Completion state.</param>
	public void SetComplete(bool isComplete)
	{
		ProfileData.instance.WavePrefabComplete(prefabId, isComplete);
	}
}
