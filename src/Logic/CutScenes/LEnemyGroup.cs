/*
 * Paces enemy spawning in groups whose sizes come from quantityByGroup. A spawner asks NeedSpawn
 * before each spawn and calls RegistrateSpawn after it, while Update counts down the pause between
 * groups. GroupSetup must run first to reset the counters. After a group is finished, spawning can
 * first wait for its enemies to die and then waits spawnGroupDelay; loopStyle decides what follows
 * the last group.
 */
using UnityEngine;

 public class LEnemyGroup : MonoBehaviour
 {
    public enum eLoopStyle
    {
        none,
        circle,
        lastRepeat,
    }


    public int[]                         quantityByGroup;
    public eLoopStyle                    loopStyle = eLoopStyle.none;
    public float                         spawnGroupDelay;
    public bool                          waitGroupKill = false;
    /// <summary>
    /// -1 means no groups are configured, and in that case NeedSpawn always allows spawning.
    /// </summary>
    private int                          nCurGroup = -1;
    private int                          nAbsoluteGroupIndex = 0;
    private int                          nSpawnQ = 0;
    private float                        timeDelay = 0f;
    private bool                         waitKill = false;
    private bool                         timeOutEnable = false;

    //-----------------------------------------------------------------------------
    public int CurGroupIndex { get { return nCurGroup; }  }
    
    //-----------------------------------------------------------------------------
    public int AbsoluteGroupIndex 
    { 
        get 
        { 
            // RegistrateSpawn advances the index as soon as a group's last enemy spawns, so during
            // the wait that follows, the group just finished is still reported.
            if(waitKill || timeDelay > 0f)
                return (nAbsoluteGroupIndex - 1); // becouse we spawn last example in this group...
            return nAbsoluteGroupIndex; 
        }
    }

    //-----------------------------------------------------------------------------
    void Update()
    {
        if(timeDelay > 0f && timeOutEnable)
        {
            timeDelay -= Time.deltaTime;
            // Clamped at zero so that later checks of timeDelay > 0f read the pause as over.
            if(timeDelay <= 0f) timeDelay = 0f;
        }

    }

    //-----------------------------------------------------------------------------
    public void GroupSetup(LEnemySpawner spawner)
    {
        if(quantityByGroup == null || quantityByGroup.Length == 0)
          nCurGroup = -1;
        else
          nCurGroup = 0;

        nAbsoluteGroupIndex = 0;
        nSpawnQ             = 0;
        timeDelay           = 0f;
        waitKill            = false;
    }

    //-----------------------------------------------------------------------------
    public bool NeedSpawn(LEnemySpawner spawner)
    {
        if(nCurGroup < 0) return true;

        if(nCurGroup >= quantityByGroup.Length)
        {
            return false;
        }
        
        if(timeOutEnable && timeDelay > 0f)  
        {
            return false;
        }

        if(waitKill)
        {
            // Blocks spawning until the spawner reports no living enemies, then clears the wait.
            if(spawner.IsHaveLivedEnemes()) return false;
            else 
            {
              waitKill      = false;
            }
        } 

        if(! timeOutEnable && ! waitKill)
        {
            timeOutEnable = true;
        }

        if(timeDelay > 0f)
        {
            return false;
        }

        return nSpawnQ < quantityByGroup[nCurGroup];
    }

    //-----------------------------------------------------------------------------
    public void RegistrateSpawn()
    {
        nSpawnQ ++;
        if(nCurGroup < 0 || quantityByGroup == null || nCurGroup >= quantityByGroup.Length) return;

        if(nSpawnQ < quantityByGroup[nCurGroup]) return; // группа не израсходована
        
        waitKill            = waitGroupKill;
        
        if(nCurGroup < quantityByGroup.Length) nCurGroup ++;
        ++ nAbsoluteGroupIndex;

        //------------- looping
        if(loopStyle != eLoopStyle.none && nCurGroup >= quantityByGroup.Length)
        {
            // Example with {3, 2}: after five spawns nCurGroup reaches 2. Circle restarts at group
            // 0, and lastRepeat keeps repeating group 1. None leaves it at 2, so NeedSpawn returns
            // false from then on.
            switch(loopStyle)
            {
                case eLoopStyle.circle:
                    nCurGroup           = 0;
                    break;
                case eLoopStyle.lastRepeat:
                    nCurGroup           = quantityByGroup.Length - 1;
                    break;
            }
            
        }
        //--------------

        if(nCurGroup < quantityByGroup.Length)
        {
            nSpawnQ             = 0;
            timeDelay           = spawnGroupDelay;
            // Without a kill wait the delay timer starts at once; otherwise NeedSpawn turns it on
            // after the enemies are gone.
            timeOutEnable       = ! waitKill;
        }
    }
 }
