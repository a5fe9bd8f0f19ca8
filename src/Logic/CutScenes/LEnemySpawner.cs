/*
 * Cutscene logic item that spawns enemies of one id through EnemesManager, at most one per frame,
 * until spawnQuantity is reached; a negative spawnQuantity never ends spawning by count. While the
 * item is processed, Update asks the optional delay condition and then NeedSpawn each frame.
 * NeedSpawn combines a timeout with the live-limit, group, sync and wave checks. Spawn then places
 * the enemy and records its code in livedEnemes. Progress pipes are fed spawnCount/spawnQuantity.
 * On finish the item fires its finish pipe and stays in finishing until no recorded enemy remains.
 * It then ends and fires enemesEliminated.
 */
using System;
using UnityEngine;

public class LEnemySpawner : LLogicItem 
{
    [Serializable]
    public class DescrCommandPipes
    {
        public enum ePipeId
        {
            none,
            finish,
            eliminate,
        }
        public LCommandPipe     finish; 
        public LCommandPipe     enemesEliminated; // all spawned enemes finished 
        /// <summary>
        /// Threshold pipes, each launched once when spawn progress reaches its bound.
        /// </summary>
        public LCommandPipe.ProgressPipe[] progress;
    }

    public BaseEnemy.eEnemyID            enemyId         = BaseEnemy.eEnemyID.undefined;
    public BaseEnemy.SpecialParam[]      specParams;
    public int                           spawnQuantity   = 1;
    public int                           maxLiveLimit    = -1; // spawn not spawn enemes by target are exists on scene

    //-- Task conditions
    public LSpawnerDelay                 delayCondition;
    public LEnemyGroup                   enemyGroups;
    public LEnemyPlacer                  placer;
    public LSpawnerSync                  spawnSync;
    public float                         startDelay      = -1f;
    public RangeValue                    timeDelay       = new RangeValue(-1f, -1f);
    /// <summary>
    /// When positive, any blocking check resets timeout to this value, so spawning resumes only
    /// this many seconds after all blocks clear.
    /// </summary>
    public float                         delayAfterLiveLimit    = -1f;
    //------------
    public bool                          waitEnemyTillFinish = true;
    //--------------
    private int[]                        livedEnemes;
    /// <summary>
    /// Seconds left before the next spawn. It starts at startDelay, so a startDelay of zero or less
    /// allows a spawn on the first eligible frame.
    /// </summary>
    private float                        timeout = -1f;
    //--
    public DescrCommandPipes             pipes;
    //------------
    private int                          spawnCount;

    //---------------------------
    public override float Progress
    {
        get
        {
            // Only 0 or 1 is reported. A negative spawnQuantity reports 1 at once, because
            // spawnCount is never below it.
            if(spawnCount < spawnQuantity) return 0f; 
            return 1f;
        }

    }

    //------------------- logic ---------------------
    //===================================================================
    public override void Launch()
    {
        // Slots hold enemy codes, with -1 meaning empty. For example, maxLiveLimit 5 gives 10
        // slots, no limit gives 16, and InsertEnemyCode doubles the array when it fills.
        int n = maxLiveLimit <= 0 ? 16 : maxLiveLimit * 2;
        livedEnemes = new int[n];
        for(int i = 0; i < n; i++) livedEnemes[i] = -1;
        //------------ // Reset values
        ToState(LLogicItem.eState.processed);
        spawnCount              = 0;
        if(enemyGroups != null) enemyGroups.GroupSetup(this);
        LCommandPipe.ProgressPipe.ProgressUpdate(0f, pipes.progress);
        timeout = startDelay;

        if(delayCondition != null) 
        {
            delayCondition.Launch();
        }

        if(placer != null)
        {
            placer.placement.bestChoose = -1;

        }
    }

    //===================================================================
    public override void ForceFinish() 
    {
        // Setting spawnCount to the quota makes Progress report 1; a negative quota leaves the
        // count as it is.
        if(spawnQuantity >= 0)
          spawnCount = spawnQuantity;

        FinishSpawn();
    }

    //===================================================================
    public override void EventIn(eLogicEventType evtype, ILogicItem fromItem)
    {
        switch(evtype)
        {
            case eLogicEventType.launch:
                Launch();
                break;
            
            case eLogicEventType.finish:
                if(curState == eState.processed || curState == eState.delay)
                {
                    FinishSpawn();
                }
            break;
        }
    }

    //===================================================================
    void Update() 
    {
        switch(curState)
        {
            case eState.processed:
                if(delayCondition == null || delayCondition.CanSpawn) 
                {
                    if(NeedSpawn())
                      Spawn();
                }
                    
            break;
            case eState.finishing:
                // Finishing holds until no recorded enemy remains. With waitEnemyTillFinish, an
                // enemy that EnemesManager still returns keeps it open even after the enemy is no
                // longer alive.
                if(! IsHaveLivedEnemes())
                {
                    ToState(LLogicItem.eState.end);

                    if(pipes.enemesEliminated != null) 
                      pipes.enemesEliminated.InEvent(eLogicEventType.finish, this);

                }
            break;
        }
    }
    
    //-------------- Spawn logic  ----------------------
    //===================================================================
    private void Spawn()
    {
        // With an undefined id nothing spawns, nothing is counted and timeout is not reset, so a
        // positive quota never finishes on its own.
        if(enemyId == BaseEnemy.eEnemyID.undefined) return;
        
        
        if(placer != null) placer.PrepareSpawn(enemyGroups != null ? enemyGroups.CurGroupIndex : -1);
        int enemyCode = EnemesManager.instance.SpawnMonster(enemyId, Vector3.zero, specParams);

        // A code of -1 is a failed spawn: nothing is counted, but the placer is still finalized
        // and timeout is still re-rolled. For example, with spawnQuantity 4 the third success
        // reports 0.75.
        if(enemyCode != -1)
        {
            ++ spawnCount;
            InsertEnemyCode(enemyCode, ref livedEnemes);
            if(enemyGroups != null) enemyGroups.RegistrateSpawn();
            //------------ out progress
            if(spawnQuantity > 0) LCommandPipe.ProgressPipe.ProgressUpdate((float)spawnCount/(float)spawnQuantity, pipes.progress); 
        }

        if(placer != null) placer.FinalizeSpawn();


        if(spawnQuantity >= 0 && spawnCount >= spawnQuantity)
        {
            FinishSpawn();
        }
        
        timeout = timeDelay.GetRandom();
    }

    //===================================================================
    private bool NeedSpawn()
    {
        if(spawnQuantity >= 0 && spawnCount >= spawnQuantity) return false;
        
        // timeout counts down only while positive, so a negative startDelay or timeDelay value
        // means no wait.
        if(timeout > 0f) timeout -= Time.deltaTime;
        
        // Without delayAfterLiveLimit, a running timeout stops here. With it, the checks below
        // still run so they can keep pushing timeout back.
        if(timeout > 0f && delayAfterLiveLimit <= 0f) return false;

        bool isWaitCondition = false;


        // Checks stop at the first one that blocks, in this order: this id's live count against
        // maxLiveLimit, the group, the spawn sync, then the wave generator.
        if(maxLiveLimit > 0)
        {  
                int liveCount = EnemesManager.instance.GetLiveEnemesQuantity(enemyId);
                if(liveCount >= maxLiveLimit) 
                { 
                    isWaitCondition = true;
                }
        }

        if(! isWaitCondition && enemyGroups != null)
        {
            if(! enemyGroups.NeedSpawn(this)) 
            {
                isWaitCondition = true;
            }
        }

        if(! isWaitCondition && spawnSync != null)
        {
            if(! spawnSync.CanSpawn(this)) 
            {
                isWaitCondition = true;
            }
        }

        if(! isWaitCondition && WaveGenerator.instance.IsSpawnDisable(enemyId))
        {
            isWaitCondition = true;
        }

        // For example, with delayAfterLiveLimit 2 and the live limit reached, timeout is reset to
        // 2 every frame. After an enemy dies, the spawn waits about 2 more seconds while timeout
        // runs down.
        if(delayAfterLiveLimit > 0f)
        {   
            if(isWaitCondition)
            {
                timeout = delayAfterLiveLimit;
            }
            else 
            {
                if(timeout > 0f)
                  isWaitCondition = true;
            } 
        }
        return ! isWaitCondition;
    }



    //===================================================================
    private void FinishSpawn()
    {  
        // The state changes first, so a pipe that sends finish back to this item finds it in
        // finishing and is ignored.
        ToState(LLogicItem.eState.finishing);
        LCommandPipe.ProgressPipe.ProgressUpdate(1f, pipes.progress); 
        
        if(pipes.finish != null) 
        {
            pipes.finish.InEvent(eLogicEventType.finish, this);
        }         
    }

    //===================================================================
    static private void InsertEnemyCode(int enemyCode, ref int[] list)
    {
        for(int i = 0; i < list.Length; i++)
        {
            // Dead enemies are cleared only up to the first free slot, because the scan stops at
            // the insert.
            if(list[i] != -1 && ! EnemesManager.instance.IsAliveEnemy(list[i])) list[i] = -1; // delete dead enemy
            if(list[i] == -1) 
            {
                list[i] = enemyCode;
                return; // insert
            }
        }

        // full: the list grows
        int n = list.Length;
        // For example, 16 live entries grow the array to 32, fill slots 16 to 31 with -1, and put
        // the new code in slot 16.
        Array.Resize(ref list, n * 2);
        for(int i = n; i < list.Length; i++) list[i] = -1;
        list[n] = enemyCode;
    }

    //-----------------------------------------------------------------------------
    public bool IsHaveLivedEnemes()
    {
        bool live = false;
        for(int i = 0; i < livedEnemes.Length; i++)
        {
            if(livedEnemes[i] >= 0)
            {

                // While processed, or without waitEnemyTillFinish, only alive enemies count;
                // otherwise any enemy EnemesManager still returns counts. Failing slots are
                // cleared, and the scan stops at the first live enemy.
                if(curState != eState.processed && waitEnemyTillFinish)
                {
                    if(EnemesManager.instance.GetEnemy(livedEnemes[i]) != null) live = true;
                }
                else
                {
                    if(EnemesManager.instance.IsAliveEnemy(livedEnemes[i])) live = true;
                }
                
                if(! live) livedEnemes[i] = -1;
            }
            if(live) break;
        }

        return live;
    }

    //===================================================================
    public BaseEnemy GetEnemy(int idx)
    {
        // idx counts occupied slots in array order. For example, slots [-1, 7, -1, 9] with idx 1
        // return the enemy for code 9, and a slot may still hold a dead enemy.
        if(livedEnemes == null)       return null;

        foreach(int j in livedEnemes)
        {
            if(j >= 0)
            {
                if(idx-- <= 0 ) return EnemesManager.instance.GetEnemy(j);
            }
        }
        return null;
    }

    //-------------- dynamic add pipes ------------------
    //===================================================================
    public LCommandPipe AddProgressPipe(float progressValue)
    {
        // An existing pipe with an approximately equal bound is reused. A pipe that has already
        // fired now has bound 2 and is not found, so a new one is added.
        LCommandPipe p = LCommandPipe.ProgressPipe.FindByProgress(progressValue, pipes.progress);
        if(p == null) p = LCommandPipe.ProgressPipe.AddProgressPipe(progressValue, gameObject, ref pipes.progress);
        return p;
    }

    //===================================================================
    public LCommandPipe AddPipe(DescrCommandPipes.ePipeId pipeId)
    {
        LCommandPipe pipe = null;
        switch(pipeId)
        {
            case DescrCommandPipes.ePipeId.finish:
                pipe = pipes.finish;
                // An existing finish pipe is returned as is; otherwise a new component set to send
                // finish is added and stored in pipes.finish.
                if(pipe == null)
                {
                    pipe = gameObject.AddComponent<LCommandPipe>();
                    if(pipe != null)
                    {
                        pipe.outCommand     = eLogicEventType.finish;
                        pipe.condition      = LCommandPipe.eCondition.none;
                        pipe.outItems       = null;
                        pipes.finish        = pipe;
                    }
                }
            break;
        }
        return pipe;

    } 

}
