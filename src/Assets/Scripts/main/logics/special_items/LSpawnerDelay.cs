/*
 * Holds spawning back until watched spawners have run and their first enemies are weakened or
 * gone. Launch clears the tracked enemies and arms the check. Update then recomputes CanSpawn
 * every frame until it becomes true, after which the value latches and is no longer rechecked.
 */
using UnityEngine;
using System;

public class LSpawnerDelay : MonoBehaviour
{
	[Serializable]
	public class EnemyHpDelay
	{
		public LEnemySpawner checkSpawner;
		[NonSerialized]
		public BaseEnemy refEnemy;
		/// <summary>
		/// With the default -1, a tracked enemy blocks spawning while the manager still holds it
		/// with Hp above -1.
		/// </summary>
		public float hpAbsolute = -1f;
	};

	public EnemyHpDelay[] enemyHpDelays;

	bool isProcessed;
	bool isEnableSpawn;

	public bool CanSpawn
	{
		get
		{
			return isEnableSpawn;
		}
	}

	// Init
	public void Launch()
	{
		if ( enemyHpDelays != null )
		{
			foreach ( EnemyHpDelay item in enemyHpDelays )
			{
				if ( item == null )
				{
					continue;
				}

				item.refEnemy = null;
			}
		}
		
		isProcessed = true;
		isEnableSpawn = false;
	}

	void Update ()
	{
		if ( (!isProcessed) || (isEnableSpawn) )
		{
			return;
		}

		// Starts optimistic; any item that is still waiting clears it for this frame.
		isEnableSpawn = true;

		if ( enemyHpDelays != null )
		{
			foreach ( EnemyHpDelay item in enemyHpDelays )
			{
				if ( item.refEnemy == null )
				{
					if ( item.checkSpawner != null )
					{
						if ( ( item.checkSpawner.curState == LLogicItem.eState.none )
						  || ( item.checkSpawner.curState == LLogicItem.eState.delay )
						  || ( item.checkSpawner.curState == LLogicItem.eState.prepared ) )
						{
							isEnableSpawn = false;
						} else {
							item.refEnemy = item.checkSpawner.GetEnemy(0);
							// A freshly found enemy blocks this frame; later frames test its Hp
							// instead.
							isEnableSpawn = isEnableSpawn && ( item.refEnemy == null );

							// No enemy yet while the spawner is still processed means its enemy
							// has not appeared, so keep waiting.
							if ( ( isEnableSpawn ) && ( item.checkSpawner.curState == LLogicItem.eState.processed ) )
							{
								isEnableSpawn = false;
							}
						}
					}
				} else if ( EnemesManager.instance.IsHaveEnemy(item.refEnemy)
						 && ( item.refEnemy.hits.Hp > item.hpAbsolute ) ) {
					isEnableSpawn = false;
				}
			}
		}
	}
}
