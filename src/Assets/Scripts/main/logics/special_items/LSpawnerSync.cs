/*
 * Lets an enemy spawner hold back its spawns until a linked spawner has reached at least the same
 * group index.
 */
using UnityEngine;

public class LSpawnerSync : MonoBehaviour
{
	public enum eSynchronizeType
	{
		none,
		sameGroupIndex,
	};

	public eSynchronizeType synchronizeBy;
	public LEnemySpawner syncSpawner;

	// Init
	public void StartSync()
	{
		if ( syncSpawner == null )
		{
			synchronizeBy = eSynchronizeType.none;
		}
	}

	/// <summary>
	/// Spawning is allowed when there is no partner, or the partner is finishing or has ended. With
	/// sameGroupIndex, spawning is refused while the partner's group index is lower, so a partner
	/// at 1 blocks a spawner at 2.
	/// </summary>
	public bool CanSpawn( LEnemySpawner selfSpawner )
	{
		if ( ( syncSpawner == null )
		  || ( syncSpawner.curState == LLogicItem.eState.finishing )
		  || ( syncSpawner.curState == LLogicItem.eState.end ) )
		{
			return true;
		}

		bool result = true;

		switch( synchronizeBy )
		{
		case eSynchronizeType.sameGroupIndex:
			if ( ( selfSpawner != null )
			  && ( selfSpawner.enemyGroups != null ) 
			  && ( syncSpawner.enemyGroups.AbsoluteGroupIndex < selfSpawner.enemyGroups.AbsoluteGroupIndex ) )
			{
				result = false;
			}
			break;
		}

		return result;
	}
}
