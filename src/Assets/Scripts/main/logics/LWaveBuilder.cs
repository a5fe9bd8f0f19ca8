/*
 * Builds one enemy wave at runtime and then manages its end. Generate turns each eligible enemy
 * prefab into a SpawnData entry in a shuffled linked list, then spends the wave's power budget
 * creating LEnemySpawner children. The spawners are wired through command pipes: the first goes to
 * the start pipe, each later one is fired by its predecessor's progress pipe, and support, boss
 * and limit-demon spawners hang off these. Every spawner's elimination pipe feeds the shared
 * finish pipe, which sends finish back to this builder. Launch fires the start pipe, and Update
 * then drives camera deflection and finally waits out the finish timeout before destroying the
 * wave.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class LWaveBuilder : LLogicItem
{
    /// <summary>
    /// Command pipes owned by the builder: start fans the launch event out to the first spawners,
    /// finish gathers their elimination events and reports finish back here.
    /// </summary>
    [Serializable]
    public class DescrCommandPipes
    {
        public LCommandPipe start;
        public LCommandPipe finish;
        
        public DescrCommandPipes()
        {
            start = null;
        }
    }
    /// <summary>
    /// Wave index passed to the wave generator for power, spawn delay and start delay lookups.
    /// </summary>
    public int waveNumber = 1;
    /// <summary>
    /// Starts at -1 and is only ever raised, by CreateSpawner and at the end of Generate.
    /// </summary>
    public float livePowerLimit = -1f;
    public DescrCommandPipes pipes = new DescrCommandPipes();
    /// <summary>
    /// Candidate enemy for this wave; the constructor passes the list root by reference to
    /// ListEntity, and Generate tests rootSpawnData for null afterwards to see whether any entry
    /// was joined.
    /// </summary>
    class SpawnData : ListEntity
    {
        public BaseEnemy.eEnemyID idEnemy;
        public int liveQ;
        public int[] groupSize;
        public int spawnQ;
        public LEnemySpawner refSpawner;
        public bool isSupport;
        public bool isUsed;
        /// <summary>
        /// liveQ and groupSize come from the same capped quantity, and spawnQ is -1 for support
        /// entries until a spawner is created for them.
        /// </summary>
        public SpawnData(BaseEnemy.eEnemyID  enemyId, ref ListEntity rootSpawnData) : base(ref rootSpawnData)
        {
            idEnemy = enemyId;
        }
    }
    /// <summary>
    /// Head of the SpawnData list; it is rebuilt on every Generate call and shuffled before
    /// spending power.
    /// </summary>
    private ListEntity rootSpawnData;
	
    // Camera modifiers
    private AngleModifier cameraModDeflection;
    /// <summary>
    /// Deflection in the range -1 to 1 that is eased toward the touched side while the wave is
    /// processed.
    /// </summary>
    private float curCamDeflection;
    
	/// <summary>
	/// Set by Finish; a negative value means no wait remains once enemies are gone.
	/// </summary>
	private float finishTimeout = -1f;
    /// <summary>
    /// Random start-delay range for the next spawner; a max of zero or less means no delay.
    /// </summary>
    private RangeValue spawnStartDelay = new RangeValue(-1f, -1f);
	
	/// <summary>
	/// Does nothing unless Generate left at least one output on the start pipe; the camera modifier
	/// is made once and bounded by plus and minus the configured deflection.
	/// </summary>
	public override void Launch()
	{
		if ((pipes.start != null) && (pipes.start.outItems != null))
		{
			ToState(eState.processed);
            pipes.start.InEvent(eLogicEventType.launch, this);
            
            if (cameraModDeflection == null)
            {
                cameraModDeflection = new AngleModifier(-GameStats.instance.cameraDeflection, GameStats.instance.cameraDeflection);
                CameraMoveControl.instance.modifiers.Insert(cameraModDeflection);
                cameraModDeflection.Launch();
            }
		}
	}
	
	/// <summary>
	/// Must run before Launch, since it fills the start pipe that Launch checks. It ends either
	/// with wired spawners or, if nothing can spawn, by calling Finish.
	/// </summary>
	public void Generate()
	{
		// Clearing the max makes the first spawner created below start without delay;
		// CreateSpawner loads the real range afterwards for the ones that follow.
		spawnStartDelay.max = -1f;
        // Charge power is enabled only when the upgrade item with that id has a quantity above
        // zero.
        PlayerController.instance.slicePower.ChargeEnable = UpgradeService.instance.GetItemQuantity("ch") > 0;
		
		ToState(eState.prepared);
		
		// A reused start pipe loses its old outputs so spawners from an earlier Generate are not
		// launched again.
		if (pipes.start == null)
		{
			pipes.start = gameObject.AddComponent<LCommandPipe>();
		}
        else
        {
            pipes.start.outItems = null;
        }
		
		// The finish pipe targets this builder with an and condition and starts at zero inputs;
		// CreateSpawner adds one input for every spawner wired to it.
		if (pipes.finish == null)
		{
			pipes.finish = gameObject.AddComponent<LCommandPipe>();
            pipes.finish.RegistryOut(this);
			pipes.finish.outCommand = eLogicEventType.finish;
            pipes.finish.inputQuantity = 0;
            pipes.finish.condition = LCommandPipe.eCondition.and;
		}
        else
        {
            pipes.finish.outItems = null;
            pipes.finish.RegistryOut(this);
            pipes.finish.inputQuantity = 0;
        }
		
		// Generate spawn data
		
		// Root entity
        rootSpawnData = null;
		
		int enemyLvl = WaveGenerator.instance.enemyLevel;
		
		foreach (EnemyPrefab prefab in EnemesManager.instance.enemes)
		{
            // Each prefab must pass its wave data check, a positive live limit for the enemy
            // level, a positive track quantity, the camera viewpoint check and a chance roll.
            if (!prefab.wavedata.Validate()) continue;
			
			// Check spawn quantity
			int maxQuantity = WaveGenerator.ValueByWave.GetValueForWave(
				enemyLvl, prefab.wavedata.maxLiveByWave, 0
			);
            
            if (maxQuantity <= 0) continue;
            
			// Track capacity also caps the live count: maxQuantity 4 and track quantity 3 give
			// limQ 3, a group size of {3} and a default spawnQ of 6.
			int spawnTrackQuantity = TrackService.instance.
				SpawnQuantity(prefab.GetTemplate().spawnType);
			
			if (spawnTrackQuantity <= 0) continue;
			
			// Prepare generate
            if (prefab.GetTemplate().IsExcludeCamVP(CameraMoveControl.instance.CurViewpointIndex))
            {
                continue;
            }
			
			if (!ValidateSpawn(prefab.enemyId)) continue;

			if (!GameUtils.ChanceIsSucessfull(prefab.wavedata.spawnChance)) continue;
			
			// Create spawn data
			int limQ = maxQuantity < spawnTrackQuantity? maxQuantity: spawnTrackQuantity;
            SpawnData spdat = new SpawnData(prefab.enemyId, ref rootSpawnData);
            // An entry becomes support once the enemy level reaches its supportWaveNum; a negative
            // supportWaveNum never qualifies.
            spdat.isSupport = prefab.wavedata.supportWaveNum >= 0 && enemyLvl >= prefab.wavedata.supportWaveNum;
			spdat.spawnQ = spdat.isSupport? -1: WaveGenerator.ValueByWave.GetValueForWave(
				enemyLvl, prefab.wavedata.quantityByWave, limQ * 2
			);
			spdat.liveQ = limQ;
			spdat.groupSize = new int[]{limQ};
			spdat.refSpawner = null;
            spdat.isUsed = false;
		}
		
		// All spawn data now are branched from root
        if (rootSpawnData == null)
		{
			Debug.LogWarning(Time.time + ": Cant spawn any enemes into this scene. Camera=" + CameraMoveControl.instance.CurViewpointIndex 
				+ ", wave=" + waveNumber + ", enemy lvl=" + enemyLvl);
			Finish();
			return;
		}
		
        // Shuffling makes ChooseSpawner, which returns the first match, pick a random eligible
        // enemy.
        ListEntity.RandomizeList(ref rootSpawnData);
        
        // Generate spawn group, and stop generation when exceed power level
        float waveSpawnPower = WaveGenerator.instance.WavePower(waveNumber);
        // First choices are restricted to enemies no stronger than 80% of the starting budget, so
        // for a power of 100 an enemy of power 90 is picked only by the unlimited retry.
        float spawnPowerLimit = waveSpawnPower * 0.8f;
        SpawnData curSpawndat = null;
		
		// While spawn power > 0
		while (waveSpawnPower > 0f)
		{
            // Choose from spawn data
            SpawnData decSpawndat = ChooseSpawner(waveSpawnPower, false, spawnPowerLimit);
            // A limit of -1 disables the power filter in ChooseSpawner.
            if (decSpawndat == null)
            {
                decSpawndat = ChooseSpawner(waveSpawnPower, false, -1f);
            }
			
			// If nothing at all was placed the wave is cancelled; otherwise the remaining budget
			// is simply left unused.
			if (decSpawndat == null)
			{
				if (curSpawndat == null)
				{
					Debug.LogWarning(Time.time + ": Cant choose any spawner into this wave " + waveNumber + ". Wave is canceled");
					Finish();
					return;
				}
				
				Debug.LogWarning(Time.time + ": Wave power using is particaly for wave " + waveNumber + ". Power left is " + waveSpawnPower);
				break;
			}
			
			// Create spawner
			CreateSpawner(decSpawndat);
			
			// A failed entry is unlinked so the loop cannot pick it again.
			if (decSpawndat.refSpawner == null)
			{
				Debug.LogWarning(Time.time + ": Cant create spawner for enemy " + decSpawndat.idEnemy + " into wave " + waveNumber + " by left power " + waveSpawnPower);
                decSpawndat.RemoveFromRoot(ref rootSpawnData);
                continue;
			}
			
			// Evaluate power and remove from handled list
			float decSpawnPower = EvaluateSpawnPower(decSpawndat);
            decSpawndat.isUsed = true;
			waveSpawnPower -= decSpawnPower;
			
            // Support spawn
            float supPower = 0f;
            // Support enemies are limited to 20% of the remaining budget; once the budget is zero
            // or below, the limit no longer filters.
            SpawnData supSpawndat = ChooseSpawner(waveSpawnPower, true, 0.2f * waveSpawnPower);
            if (supSpawndat != null)
            {
                supSpawndat.refSpawner = null;
                CreateSpawner(supSpawndat);
                if (supSpawndat.refSpawner != null)
                {
                    supPower = EvaluateSpawnPower(supSpawndat);
                    
                    // Links: decSpawnData ---where enemes eliminated--- supSpawndat
                    //            |                 |
                    //            |----progress-----|
                    LCommandPipe fromDecToSup = decSpawndat.refSpawner.AddPipe(LEnemySpawner.DescrCommandPipes.ePipeId.finish);
                    // With a finish link the support spawner is fed when the main spawner's
                    // enemies are eliminated; without one it gets its live count as quantity, or 1
                    // if that is zero or less.
                    if (fromDecToSup != null)
                    {
                        fromDecToSup.RegistryOut(supSpawndat.refSpawner);
                    }
                    else
                    {
                        supSpawndat.refSpawner.spawnQuantity = supSpawndat.liveQ <= 0? 1: supSpawndat.liveQ;
                    }
                        
                    // The support spawner is fired from the main spawner's progress pipe, or by
                    // the wave start if no such pipe could be added.
                    LCommandPipe progPipe = decSpawndat.refSpawner.AddProgressPipe(0f);
                    if (progPipe != null)
                    {
                        progPipe.RegistryOut(supSpawndat.refSpawner);
                    }
                    else
                    {
                        pipes.start.RegistryOut(supSpawndat.refSpawner);
                    }
    
                    waveSpawnPower -= supPower;
                }
            }

            // Links: decSpawnData --- current object
            if (curSpawndat == null)
            {
                pipes.start.RegistryOut(decSpawndat.refSpawner);
            }
            else
            {
                // Higher remaining power lowers the base: at 60 the base is 0.3, so the progress
                // point is drawn between 0.09 and 0.8.
                float dt = 0.8f;
                if (waveSpawnPower >= 30f) dt = 0.5f;
                if (waveSpawnPower >= 50f) dt = 0.3f;
                if (waveSpawnPower >= 70f) dt = 0.1f;
                if (waveSpawnPower >= 150f) dt = 0.03f;
                dt = UnityEngine.Random.Range(dt * 0.3f, 0.8f);
                LCommandPipe progPipe = curSpawndat.refSpawner.AddProgressPipe(dt);
                progPipe.RegistryOut(decSpawndat.refSpawner);
            }
            
			curSpawndat = decSpawndat;
		}

        // Boss spawn
        if (WaveGenerator.instance.NeedBossSpawn())
        {
            // The boss is linked to the first entry in list order that already has a spawner.
            CreateBossSpawn(WaveGenerator.instance.GetRandomBoss());
        }
        
        // Limiter demon spawn
        if (WaveGenerator.instance.limitDemon != null)
        {
            // Each demon needs the player rank within its bounds; at step 0 it also needs the wave
            // number or enemy level to reach its threshold, and a negative threshold disables that
            // test.
            int rank = PlayerController.instance.Rank;
            foreach (WaveGenerator.LimitDemon demon in WaveGenerator.instance.limitDemon)
            {
                if (rank < demon.rankMin || rank > demon.rankMax) continue;
                if (demon.step == 0)
                {
                    bool waveReached = demon.minWave >= 0 && WaveGenerator.instance.curWaveNum >= demon.minWave;
                    bool lvlReached = demon.minEnemyLvl >= 0 && WaveGenerator.instance.enemyLevel >= demon.minEnemyLvl;
                    if (!waveReached && !lvlReached) continue;
                }
                
                // Quantity defaults to 3 and otherwise follows quantityByStep, holding its last
                // value once step passes the end.
                int q = 3;
                if (demon.quantityByStep != null && demon.quantityByStep.Length > 0)
                {
                    if (demon.step < demon.quantityByStep.Length)
                    {
                        q = demon.quantityByStep[demon.step];
                    } else
                    {
                        q = demon.quantityByStep[demon.quantityByStep.Length - 1];
                    }
                }
                
                if (q > 0)
                {
                    // An excluded viewpoint or empty track skips the demon without advancing its
                    // step.
                    if (EnemyTemplateParam.GetTemplate(demon.enemyId).
                        IsExcludeCamVP(CameraMoveControl.instance.CurViewpointIndex)
                        || TrackService.instance.SpawnQuantity(EnemyTemplateParam.GetTemplate(demon.enemyId).spawnType) <= 0)
                    {
                        continue;
                    }
                    
                    // Demon spawners keep q alive with q * 2 in total and are started directly by
                    // the wave start.
                    LEnemySpawner demSpawner = CreateSpawner(demon.enemyId, q, q * 2);
                    if (demSpawner != null)
                    {
                        // Register as independent
                        pipes.start.RegistryOut(demSpawner);
                    }
                }
                
                // Step advances even when q is zero or less.
                demon.step++;
            }
        }
        
		// Keeps the live limit at least 65% of the 80% budget: wave power 100 gives 52.
		if (livePowerLimit < spawnPowerLimit * 0.65f)
		{
			livePowerLimit = spawnPowerLimit * 0.65f;
		}
	}
    
    /// <summary>
    /// Skips the boss when the viewpoint excludes it, its wave data is invalid, or no regular
    /// spawner exists to link it to.
    /// </summary>
    private void CreateBossSpawn(BaseEnemy.eEnemyID bossType)
    {
        // Existance condition
        if (EnemyTemplateParam.GetTemplate(bossType).
            IsExcludeCamVP(CameraMoveControl.instance.CurViewpointIndex))
        {
            return;
        }
        
        if (!EnemesManager.instance.enemes[(int)bossType].wavedata.Validate())
        {
            return;
        }
        
        // Find spawner
        SpawnData sp = (SpawnData)rootSpawnData;
        for (; sp != null; sp = (SpawnData)sp.Next)
        {
            if (sp.refSpawner != null) break;
        }
        
        if (sp == null) return;
        
        // Create spawner
        LEnemySpawner spawner = CreateSpawner(bossType, 1, 1);
        // The boss spawner keeps one alive, spawns one in total, and carries the wave number as a
        // prepareForWave special parameter.
        if (spawner == null) return;
        spawner.specParams = new BaseEnemy.SpecialParam[1];
        spawner.specParams[0] = new BaseEnemy.SpecialParam();
        spawner.specParams[0].paramId = BaseEnemy.ESpecParamId.prepareForWave;
        spawner.specParams[0].paramValue = string.Empty + waveNumber;

        // A placer is added if the spawner prefab lacks one and is restricted to spawn index 1.
        LEnemyPlacer pl = spawner.gameObject.GetComponent<LEnemyPlacer>();
        if (pl == null)
        {
            pl = spawner.gameObject.AddComponent<LEnemyPlacer>();
        }
        if (pl != null)
        {
            pl.placement.spawnIndices = new int[]{1};
            spawner.placer = pl;
        }
        
        // Link spawner: sp.refSpawner ---> spawner
        LCommandPipe bossPipe = sp.refSpawner.AddProgressPipe(0f);
        if (bossPipe != null)
        {
            bossPipe.RegistryOut(spawner);
        }
    }
	
	
	/// <summary>
	/// Example: an enemy of power 5 with liveQ 3 costs 15.
	/// </summary>
	private float EvaluateSpawnPower(SpawnData spawndat)
	{
		return EnemesManager.EnemyPower(spawndat.idEnemy) * spawndat.liveQ;
	}
	/// <summary>
	/// Returns the first entry in list order whose support flag matches and, when maxPower is
	/// positive, whose enemy power does not exceed it.
	/// </summary>
	private SpawnData ChooseSpawner(float wavePower, bool isSupportSpawn, float maxPower)
	{
		for (SpawnData spdat = (SpawnData)rootSpawnData; spdat != null; spdat = (SpawnData)spdat.Next)
		{
            // Only regular choices skip used entries, so the same support entry can be picked
            // after every main spawner.
            if (!isSupportSpawn && spdat.isUsed) continue;
            
            if (spdat.isSupport == isSupportSpawn)
			{
				if (maxPower > 0)
				{
					if (EnemesManager.instance.enemes[(int)spdat.idEnemy].wavedata.enemyPower > maxPower) continue;
				}
				return spdat;
			}
		}
		
		return null;
	}
    
	/// <summary>
	/// Moving to end before the child scan matters: GetComponentsInChildren also returns this
	/// builder, which is then skipped instead of re-entered.
	/// </summary>
	public override void ForceFinish()
	{
        Finish();
        ToState(eState.end);
        
        LLogicItem[] items = gameObject.GetComponentsInChildren<LLogicItem>(false);
        if (items != null)
        {
            foreach (LLogicItem item in items)
            {
                // Only children still prepared or processed are forced to finish.
                if (item.curState == eState.prepared || item.curState == eState.processed)
                {
                    item.ForceFinish();
                }
            }
        }
	}
	
	/// <summary>
	/// Only finish is handled, normally sent by the finish pipe once its spawner inputs report.
	/// </summary>
	public override void EventIn(eLogicEventType evtype, ILogicItem fromItem)
	{
		switch (evtype)
		{
		case eLogicEventType.finish:
			Finish();
			break;
		}
	}
	
    /// <summary>
    /// refSpawner stays unchanged when creation fails; callers test it to detect that.
    /// </summary>
    private void CreateSpawner(SpawnData spawndat)
	{
		LEnemySpawner spawner = CreateSpawner(spawndat.idEnemy, spawndat.liveQ, spawndat.spawnQ);
		if (spawner == null)
		{
			return;
		}
		
		spawndat.refSpawner = spawner;
        if (spawndat.groupSize != null)
        {
            LEnemyGroup grp = spawner.gameObject.GetComponent<LEnemyGroup>();
            if (grp != null)
            {
                // The group sizes are cloned so the spawner's group never shares the SpawnData
                // array.
                grp.quantityByGroup = (int[])spawndat.groupSize.Clone();
            }
        }
	}
	
	/// <summary>
	/// Every spawner is parented to this builder, so destroying the builder removes them and
	/// ForceFinish can reach them as children.
	/// </summary>
	private LEnemySpawner CreateSpawner(BaseEnemy.eEnemyID enemyType, int liveLimit, int quantity)
	{	
		LEnemySpawner spawner = (LEnemySpawner)Object.Instantiate(WaveGenerator.instance.spawnPrefab);
		if (spawner == null)
		{
			Debug.LogError(Time.time + ": Cant instantiate enemy spawner for " + enemyType);
			return null;
		}
		
		spawner.transform.parent = transform;
		spawner.enemyId = enemyType;
		spawner.maxLiveLimit = liveLimit;
		spawner.spawnQuantity = quantity;
		
		// The delay used here is the range loaded by the previous call, so the first spawner after
		// Generate starts immediately.
		if (spawnStartDelay.max <= 0f)
		{
			spawner.startDelay = -1f;
		} else
		{
			spawner.startDelay = spawnStartDelay.GetRandom();
		}
		
        spawner.timeDelay = WaveGenerator.instance.spawnData.spawnDelay.GetRange(waveNumber);
        
        // Group sizes are cleared here; the SpawnData overload sets them again when it has them.
        LEnemyGroup grp = spawner.gameObject.GetComponent<LEnemyGroup>();
        if (grp != null)
        {
            grp.quantityByGroup = null;
        }
        
		// Every spawner reports eliminations into the shared finish pipe, and its input count
		// grows to match.
		spawner.pipes.enemesEliminated = pipes.finish;
        
        if (pipes.finish != null) pipes.finish.inputQuantity++;
        
        spawnStartDelay = WaveGenerator.instance.spawnData.startDelay.GetRange(waveNumber);

		if (spawner != null)
		{
			// The live power limit is raised to at least the enemy's power plus 9.
			float pr = EnemesManager.EnemyPower(enemyType) + 9f;
			if (pr > livePowerLimit)
			{
				livePowerLimit = pr;
			}
		}
		return spawner;
	}
	
	/// <summary>
	/// Can run more than once; each call restarts the timeout, and the null check keeps the camera
	/// modifier from being released twice.
	/// </summary>
	private void Finish()
	{   
		ToState(eState.finishing);
		finishTimeout = WaveGenerator.instance.finishWaveTimeout;
        
        if (cameraModDeflection != null)
        {
            cameraModDeflection.AutoDestroyByTime(0.5f);
            cameraModDeflection = null;
        }
	}
	
	private void Update()
	{		
		switch (curState)
		{
		case eState.finishing:
			
			// The timeout runs only while the enemy manager's enemyRoot is null; a timeout already
			// below zero ends the wave on that frame.
			if (EnemesManager.instance.enemyRoot == null)
			{
				if (finishTimeout >= 0f)
				{
					finishTimeout -= Timer.RealDelta;
					if (finishTimeout <= 0f) finishTimeout = -1f;
				}
				
				// Notifying the generator comes last, after this builder has been flagged for
				// destruction.
				if (finishTimeout < 0f)
				{
					ToState(eState.end);
					Destroy(gameObject);
					WaveGenerator.instance.Execute(eBaseEventType.waveDestroy, null);
				}
			}
			
			break;
        // While a touch is held, the left 30% of the screen eases deflection toward -1 and the
        // right 30% toward 1: on a 1000-pixel screen, x 250 pulls left and x 500 changes nothing.
        case eState.processed:
            
            // Camera defelection
            if ((cameraModDeflection != null) && TouchController.instance.IsTouch)
            {
                float x = TouchController.instance.TouchPos.x;
                float w = ExorcCamera.instance.camera.pixelWidth;
                bool isChg = false;
                
                if (x < w * 0.3f)
                {
                    if (curCamDeflection > -1f)
                    {
                        curCamDeflection = UnityEngine.Mathf.Lerp(curCamDeflection, -1f, Time.deltaTime * GameStats.instance.cameraDeflectionSpeed);
                        isChg = true;
                    }
                } else if (x > w * 0.7f)
                {
                    if (curCamDeflection < 1f)
                    {
                        curCamDeflection = UnityEngine.Mathf.Lerp(curCamDeflection, 1f, Time.deltaTime * GameStats.instance.cameraDeflectionSpeed);
                        isChg = true;
                    }
                }

                // The modifier is updated only on frames where the deflection actually moved.
                if (isChg)
                {
                    cameraModDeflection.ChangeDeflection(curCamDeflection, 0f);
                }
            }
		    break;
		}
	}
    
    private bool ValidateSpawn(BaseEnemy.eEnemyID enemyId)
    {
        return true;
    }
    
    /// <summary>
    /// Releases the camera modifier if the wave is destroyed without going through Finish.
    /// </summary>
    private void OnDestroy()
    {
        if (cameraModDeflection != null)
        {
            cameraModDeflection.AutoDestroyByTime(0.5f);
            cameraModDeflection = null;
        }
    }
}
