using UnityEngine;

/// <summary>
/// Class for wave generation. Also generate bosses.
/// </summary>
public class WaveGenerator : BaseEvent
{
	/// <summary>
	/// Enum describes wave processing.
	/// </summary>
	public enum eWaveState
	{
        /// <summary>
        /// None wave
        /// </summary>
		empty,
        /// <summary>
        /// Wave in the preparing
        /// </summary>
        prepare,
        /// <summary>
        /// Wave in the creation process
        /// </summary>
        creation,
        /// <summary>
        /// Wave in the camera moving process.
        /// </summary>
        cameraSetup,
        /// <summary>
        /// Wave is prepared and able to launch
        /// </summary>
        ready,
        /// <summary>
        /// Wave have to be removed
        /// </summary>
        destroy,
	}
	
	/// <summary>
	/// Current wave state
	/// </summary>
	private eWaveState	eState = eWaveState.empty;
	
    /// <summary>
    /// Inits <see cref="WaveGenerator"/> instance.
    /// </summary>
	void Awake() 
	{
		_singleton = this;
		changeCamera = false;
		eState = eWaveState.empty;
		curWaveBuilder = null;
		curWavePrefab = null;
	}
	
	// Update is called once per frame
	void Update() 
	{
		switch(eState)
		{
			case eWaveState.empty:
				if (automaticWave)
				{
					SetState(eWaveState.cameraSetup);
				}
				break;
				
			case eWaveState.cameraSetup:
				SetState(eWaveState.prepare);
				break;
				
			case eWaveState.prepare:
				if (!MessageSystem.isBusy)
				{
					LaunchWave(curWaveNum);
				}
				break;
				
			case eWaveState.creation:
				if (!MessageSystem.isBusy)
				{
					if (waitingDelay > 0.0f)
					{
						waitingDelay -= Timer.RealDelta;
					}
					else
					{
                        GenerateSpawns();
                        SetState(eWaveState.ready);
					}
				}
				
				break;
				
			case eWaveState.ready:
				break;
				
			case eWaveState.destroy:
				
				// Remove bonuses
				if (bonusWaitTimeout >= 0.0f)
				{
					// Bonuses exist - decrement timeout
					if (BaseBonus.IsHaveBonuses)
					{
						bonusWaitTimeout -= Timer.AbsoluteDelta;
					}
					// Bonuses doesn't exist - reset timeout
					else
					{
						bonusWaitTimeout = -1.0f;
					}
					
					// Timeout is out - force removment
					if (bonusWaitTimeout <= 0.0f)
					{
						bonusWaitTimeout = -1.0f;
						BaseBonus.RemoveAllBonuses();
					}
				}
				
				if (bonusWaitTimeout < 0.0f && !MessageSystem.isBusy
					&& EnemesManager.instance.enemyRoot == null)
				{
					curWaveNum++;
					SetState(eWaveState.empty);
				}
				break;
		}
	}
	
	/// <summary>
	/// Generate spawns list
	/// </summary>
	private void GenerateSpawns()
    {
        if (spawnPrefab != null)
        {
            if (curWavePrefab == null)
            {
                curWaveBuilder = new GameObject("WaveBuilder");
                curWaveBuilder.transform.rotation = Quaternion.identity;
                curWaveBuilder.transform.position = Vector3.zero;

				LWaveBuilder builder = curWaveBuilder.AddComponent<LWaveBuilder>();
				builder.waveNumber = curWaveNum;
                builder.Generate();
                builder.Launch();
				livePowerLimit = builder.livePowerLimit;
            }
			else
			{
				curWaveBuilder = (GameObject)Instantiate(curWavePrefab.wavePrefab, Vector3.zero, Quaternion.identity);
				LWaveBuilder builder = curWaveBuilder.GetComponent<LWaveBuilder>();
				if (builder == null)
				{
					Debug.LogWarning(Time.time+" Warning: Wave prefab is not have WaveBuilder script");
				}
				else
				{
					builder.waveNumber = curWaveNum;
					builder.Launch();
					livePowerLimit = builder.livePowerLimit;
				}
			}
        }
	}

    [System.Serializable]
    public class ValueByWave
    {
        public int      wave = 0;
        public int      val = 0;

        public static int GetValueForWave(int wave, ValueByWave[] pWaveDat, int defVal)
        {
            ValueByWave    vbw = ValForWave(wave, pWaveDat);
            if (vbw == null)
            {
                return defVal;
            }

            return vbw.val;
        }

        public static ValueByWave ValForWave(int wave, ValueByWave[] pWaveDat)
        {
            if (pWaveDat == null)
            {
                return null;
            }

            int                 hightestWave = -1;
            ValueByWave         ret = null;
            foreach(ValueByWave vbw in pWaveDat)
            {
                if (vbw.wave <= wave && vbw.wave >= hightestWave)
                {
                    hightestWave = vbw.wave;
                    ret = vbw;
                }
            }

            return ret;
        }
    }

    [System.Serializable]
    public class LimitDemon
    {
        public BaseEnemy.eEnemyID       enemyId = BaseEnemy.eEnemyID.grendel;
        public int[]                    quantityByStep = null;
        [System.NonSerialized]
        public int                      step = 0;
        public int                      rankMin = 1;
        public int                      rankMax = 5;
        public int                      minWave = 10;
		public int                      minEnemyLvl = -1;
    }

    [System.Serializable]
    public class WaveData
	{
        public ValueByWave[]    maxLiveByWave = null;
        public ValueByWave[]    quantityByWave = null;
        public int              minRank = 0;
		public float			enemyPower = 1.0f;
        public int              supportWaveNum = -1;
        public float            spawnChance = 100.0f;
		
		/// <summary>
		/// Check wave can be used
		/// </summary>
		/// <returns>True if wave data is valid</returns>
		public bool Validate()
		{
			int playerRank = PlayerController.instance.Rank;
			if (playerRank < minRank)
			{
				return false;
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Generates enemy spawns 
	/// </summary>
	[System.Serializable]
	public class SpawnData
	{
        public RangeValueLinear             startDelay = new RangeValueLinear();
        public RangeValueLinear             spawnDelay = new RangeValueLinear();
	}

    [System.Serializable]
    public class BossInWave
	{
        public float            bossChance = 100.0f;
	}
	
	[System.Serializable]
	public class SpawnDisabling
	{
		/// <summary>
		/// First enemy type
		/// </summary>
		public BaseEnemy.eEnemyID   enemy1 = BaseEnemy.eEnemyID.undefined;
		
		/// <summary>
		/// Second enemy type
		/// </summary>
		public BaseEnemy.eEnemyID   enemy2 = BaseEnemy.eEnemyID.undefined;
		
		/// <summary>
		/// Max live enemies. If value = -1 - will be have ne affect.
		/// </summary>
		public int					maxLiveEnemy = -1;
		
		/// <summary>
		/// Check enemy can spawn or be have to disable
		/// </summary>
		/// <param name="enemyId">Enemy type which try to spawn</param>
		/// <returns>True - spawn have to be disable. False - spawn process type from view point.</returns>
		public bool IsSpawnDisable(BaseEnemy.eEnemyID enemyId)
		{
			if (EnemesManager.instance == null)
			{
				return true;
			}
			
			if (enemy1 == enemyId)
			{
				if (enemy2 != BaseEnemy.eEnemyID.undefined)
				{
					if (EnemesManager.instance.GetLiveEnemesQuantity(enemy2) > 0)
					{
						return true;
					}
				}
			}
			else if (enemy2 == enemyId)
			{
				if (enemy1 != BaseEnemy.eEnemyID.undefined)
				{
					if (EnemesManager.instance.GetLiveEnemesQuantity(enemy1) > 0)
					{
						return true;
					}
				}
			}
			else
			{
				return false;
			}
			
			if (maxLiveEnemy < 0)
			{	// Parameter not be used
				return false;
			}

            if (EnemesManager.instance.GetEnemesQuantity() >= maxLiveEnemy)
            {
                return true;
            }
			
			return false;
		}
	}
	
	/// <summary>
	/// Singleton instance
	/// </summary>
	private static WaveGenerator		_singleton;
	
	/// <summary>
	/// Singleton instance
	/// </summary>
	public static WaveGenerator instance
	{
		get { return _singleton; }
	}

    /// <summary>
    /// Current wave number.
    /// </summary>
    [System.NonSerialized]
    public int              curWaveNum = 1;
    /// <summary>
    /// Current enemy level for wave.
    /// </summary>
    private float           floatEnemyLevel = 1.0f;
	
	/// <summary>
	/// Modificator for enemy level
	/// </summary>
	public float[]			enemyLevelModificators = null;
	
	/// <summary>
	/// Enemy level modificator
	/// </summary>
	private float			enemyLevelModify = 1.0f;

    /// <summary>
    /// Enemy level by rank (from beginning)
    /// </summary>
    public float[]          enemyLevelByRank = null;

    /// <summary>
    /// Linear value which describe enemy level by wave.
    /// </summary>
    public LinearIntValue   wavePower = new LinearIntValue(10, 4);

    /// <summary>
    /// Linear value which describe enemy level by rank.
    /// </summary>
    public LinearIntValue   wavePowerByRank = new LinearIntValue(8, 3);
	
	/// <summary>
	/// Limit of enemy power for each wave
	/// </summary>
	public int 				wavePowerLimit = 30;

    /// <summary>
    /// Up enemy level by rank.
    /// </summary>
    public float[]          enemyUpByRank = null;
    private WavePrefabSet   curWavePrefab = null;
	private string			prevWavePrefabId = null;

    /// <summary>
    /// Time delay after camera moving.
    /// </summary>
    public float            waitingWaveDelay = 1.0f;
    private float           waitingDelay = 1.0f;


    /// <summary>
    /// Timeout for wave finishing
    /// </summary>
    public float            finishWaveTimeout = 1.0f;
    /// <summary>
    /// Automatic wave launching (if true)
    /// </summary>
    [System.NonSerialized]
    public bool             automaticWave = true; // Wave launching from this class

    /// <summary>
    /// Information about enemy respawning.
    /// </summary>
    public SpawnData        spawnData = new SpawnData();

    /// <summary>
    /// Generator which create initial camera viewpoint.
    /// </summary>
    public CamViewpoint     startFromCamera = null;
    /// <summary>
    /// Generator which create target camera viewpoint.
    /// </summary>
    public CamViewpoint     startToCamera = null;

    /// <summary>
    /// Time delay after wave destroying (for bonuses collecting).
    /// </summary>
    public float            waitBonusesDelay = 1.0f;
    /// <summary>
    /// Wait timeout for bonuses collecting.
    /// </summary>
    private float           bonusWaitTimeout = -1.0f;
	private float			livePowerLimit = -1.0f;

    /// <summary>
    /// Wave power left in the current wave.
    /// </summary>
    private float           leftWavePower;
    /// <summary>
    /// Wave power at the wave beginning.
    /// </summary>
    private float           startWavePower;

    /// <summary>
    /// Spawn generator prefab.
    /// </summary>
    public LEnemySpawner             spawnPrefab = null;
    /// <summary>
    /// Information about waves.
    /// </summary>
    public WaveGenerator.BossInWave  bossData;

    /// <summary>
    /// State getter.
    /// </summary>
    public eWaveState State { get { return eState; } }

	public WavePrefabSet[]		 wavePrefabs = null;
    public WaveGenerator.LimitDemon[]      limitDemon = null;
    public WaveGenerator.SpawnDisabling[]  disableSpawnList = null;
    private GameObject          curWaveBuilder = null;
    private bool                changeCamera = false;

    /// <summary>
    /// Level for all enemys
    /// </summary>
    public int enemyLevel
    {
        get { return Mathf.Max(Mathf.FloorToInt(floatEnemyLevel * enemyLevelModify), 1); } 
    }
	
	/// <summary>
	/// Current wave prefab Id
	/// </summary>
	public string PrevWaveId 
	{ get { return prevWavePrefabId; } }
	
	
	public void SetWavePrefab(WavePrefabSet wps)
	{
		curWavePrefab = wps;
	}
	
	/// <summary>
	/// Check enemy can spawn
	/// </summary>
	/// <param name="enemyId">Enemy type</param>
	/// <returns>True - spawn have to be disable</returns>
	public bool IsSpawnDisable(BaseEnemy.eEnemyID enemyId)
	{
		if (livePowerLimit > 0.0f)
		{
			if (EnemesManager.instance.LiveEnemyPower
				+ EnemesManager.EnemyPower(enemyId) > livePowerLimit)
			{
				return true;
			}
		}
				
		foreach(SpawnDisabling sd in disableSpawnList)
		{
			if (sd.IsSpawnDisable(enemyId))
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// All spawns in wave was killed
	/// </summary>
	public float WaveProgress
    {
		get
		{
			if (startWavePower > 0.0f)
			{
				return Mathf.Clamp01(leftWavePower / startWavePower);
			}
			return 1.0f;
		}
	}
	
	public bool IsTutorWave 
	{
		get { return curWavePrefab != null && curWavePrefab != wavePrefabs[0]; }
	}

    /// <summary>
    /// Calculate wave power from wave number and play rank
    /// </summary>
    /// <param name="nWave">Wave number</param>
    /// <returns>Wave power</returns>
    public int WavePower(int nWave)
    {
        int waveP = wavePower.Evaluate(nWave) + wavePowerByRank.Evaluate(PlayerController.instance.Rank);
		if (CameraMoveControl.instance.CurViewpointIndex >= 0)
		{
			waveP = Mathf.FloorToInt(waveP
				* CameraMoveControl.instance.viewPoints[CameraMoveControl.instance.CurViewpointIndex].wavePowerMul 
				* enemyLevelModify);
		}
		
		if (waveP > wavePowerLimit)
		{
			waveP = wavePowerLimit;
		}
		
		return waveP;    
    }

    /// <summary>
    /// Update before start a game.
    /// </summary>
    public void StartSession()
    {
        // Set enemy level by rank
        floatEnemyLevel = 1.0f;
        int rank = PlayerController.instance.Rank;
        if (enemyLevelByRank != null && enemyLevelByRank.Length > 0)
        {
            if (rank < enemyLevelByRank.Length)
            {
                floatEnemyLevel = enemyLevelByRank[rank];
            }
            else
            {
                floatEnemyLevel = enemyLevelByRank[enemyLevelByRank.Length - 1];
            }
        }

		// Start level modifactor
		enemyLevelModify = 1.0f;

        // Starting wave is 1
        curWaveNum = 1;

        foreach (LimitDemon ld in limitDemon)
        {
            ld.step = 0;
        }
    }
     
    /// <summary>
    /// Update after game is over
    /// </summary>
    public void PostSession()
    {
        curWaveNum = 1;
        floatEnemyLevel = 1.0f;
		enemyLevelModify = 1.0f;
		prevWavePrefabId = null;
		curWavePrefab = null;
    }

    /// <summary>
    /// Raises the level up event. Changes enemy level.
    /// </summary>
    private void EnemyLevelup()
    {
        int playerRank = PlayerController.instance.Rank;
        float lvlUp = 1.0f;
        if (enemyUpByRank != null && playerRank >= 0 && playerRank < enemyUpByRank.Length)
        {
            lvlUp = enemyUpByRank[playerRank];
        }

        floatEnemyLevel += lvlUp;
		
		if (enemyLevelModificators != null && enemyLevelModificators.Length > 0)
		{
			int modiInTable = curWaveNum % enemyLevelModificators.Length;
			enemyLevelModify = enemyLevelModificators[modiInTable];
		}
    }

    /// <summary>
    /// Return wave perfabs name in table.
    /// </summary>
    /// <param name="wavePrefObj">Prefab object.</param>
    /// <returns></returns>
    private string GetIdForWavePrefab(GameObject wavePrefObj)
    {
        if (wavePrefabs == null)
        {
            return null;
        }

        foreach(WavePrefabSet wps in wavePrefabs)
        {
            if (wps.wavePrefab == wavePrefObj)
            {
                return wps.prefabId;
            }
        }

        return null;
    }

	/// <summary>
	/// Execute some event.
	/// </summary>
	public override void Execute (eBaseEventType etype, string param)
	{
		switch(etype)
		{
		case eBaseEventType.waveDestroy:
			// Start next wave only if no running spawn mechanizm
			if (eState == eWaveState.ready)
			{
				SetState(eWaveState.destroy);
			}
			else
			{	// If native event will be not handle - repeat 
				MainEventProcessor.instance.ResendEvent(etype, param, this, 0.2f);
			}
			break;
		}
		base.Execute (etype, param);
	}

    /// <summary>
    /// Cancel all current waves
    /// </summary>
    public void ReleaseAllWaves()
    {
        SetState(eWaveState.empty);
        if (curWaveBuilder != null)
        {
            LWaveBuilder builder = curWaveBuilder.GetComponent<LWaveBuilder>();
            if (builder != null)
            {
                builder.ForceFinish();
            }

            Destroy(curWaveBuilder);
            curWaveBuilder = null;
        }
    }

    /// <summary>
    /// Try to find wave prefab with uncompleted state
    /// </summary>
    /// <param name="nWaveIdx">N wave index.</param>
    private WavePrefabSet FindWavePrefab(int nWaveIdx)
    {
        if (wavePrefabs == null)
        {
            return null;
        }
		
		foreach(WavePrefabSet wps in wavePrefabs)
		{
			if (wps.CanLaunch())
			{
				return wps;
			}
		}

        return null;
    }

    /// <summary>
    /// Dont use. For debugging or tutorial only.
    /// </summary>
    public void WaveReset()
    {
        if (curWaveBuilder == null)
        {
            return;
        }

		LWaveBuilder builder = curWaveBuilder.GetComponent<LWaveBuilder>();
		if (builder == null)
		{
			return;
		}
		
		LLogicItem [] items = builder.GetComponentsInChildren<LLogicItem>();
        if (items != null)
        {
            foreach (LLogicItem li in items)
            {
                li.ToState(LLogicItem.eState.none);
            }
        }
    }

    /// <summary>
    /// Launches the given wave.
    /// </summary>
    /// <param name="nWave">Wave number.</param>
    public bool LaunchWave(int nWave)
    {
        if (eState != eWaveState.empty && eState != eWaveState.prepare)
        {
            // Can't launch wave
            return false;
        }

        curWaveNum = nWave;
        SetState(eWaveState.creation);

        if (curWavePrefab == null)
        {
            curWavePrefab = FindWavePrefab(curWaveNum);
        }
        waitingDelay = waitingWaveDelay;

        return true;
    }

    /// <summary>
    /// Finish current wave
    /// </summary>
    /// <param name="st">New wave state.</param>
    public void SetState(eWaveState st)
    {
        if (st == eState)
        {
            return;
        }
		
		switch(st)
		{
            case eWaveState.empty:
			    break;
				
            case eWaveState.cameraSetup:
                if (curWavePrefab == null)
                {
                    curWavePrefab = FindWavePrefab(curWaveNum);
                }
				
				if (curWavePrefab == null)
				{
					if (changeCamera)
					{
						CameraMoveControl.instance.StartTrackMoving();
						changeCamera = false;
					}
                    else if (startToCamera != null)
					{
						CameraMoveControl.instance.ChangeToViewpoint(startToCamera);
					}
				}
				break;
				
			case eWaveState.prepare:
				break;
				
			case eWaveState.ready:
				GameStats.instance.WaveLaunch();
				break;
				
			case eWaveState.destroy:
                if (BaseBonus.IsHaveBonuses)
                {
                    bonusWaitTimeout = waitBonusesDelay;
                }
                else
                {
                    bonusWaitTimeout = -1.0f;
                }
				
				changeCamera = true;
				if (curWavePrefab == null)
				{
					prevWavePrefabId = null;
					EnemyLevelup();
				}
				else
				{
					prevWavePrefabId = curWavePrefab.prefabId;
					curWavePrefab.SetComplete(true);
					curWavePrefab = null;	// Set NO wave prefab
				}
                if (curWaveBuilder != null)
                {
                    Destroy(curWaveBuilder);
                    curWaveBuilder = null;
                }
                break;
		}
		
        eState = st;
    }

    /// <summary>
    /// Called when boss spawned.
    /// </summary>
    public bool NeedBossSpawn()
    {
        return GameUtils.ChanceIsSucessfull(bossData.bossChance);
    }

    /// <summary>
    /// Returns random boss type by wave.
    /// </summary>
    /// <returns>Boss id.</returns>
    public BaseEnemy.eEnemyID GetRandomBoss()
    {
		return BaseEnemy.eEnemyID.nesferatu;
    }
}
