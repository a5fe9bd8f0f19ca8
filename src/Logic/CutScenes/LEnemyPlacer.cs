/*
 * Chooses a spawn mask for each group index and hands the placement conditions to TrackService
 * before a spawn, then clears them with FinalizeSpawn afterwards. bestChoose is reset whenever the
 * group index changes.
 */
using UnityEngine;

public class LEnemyPlacer : MonoBehaviour
{
    public int[]                         spawnMasks;
    public bool                          maskLooped;

    public TrackService.SpawnChooseCondition placement = new TrackService.SpawnChooseCondition();

    //-------------------------
    private int                     prevGroupIndex = -1000;

    //-----------------------------------------------------------------------------
    public void PrepareSpawn(int nGroup)
    {
        placement.spawnMask = GetSpawnMask(nGroup);

        //---- 
        if(nGroup != prevGroupIndex)
        {
            prevGroupIndex             = nGroup;
            placement.bestChoose = -1;
        }
        
        TrackService.instance.SetSpawnConditions(placement);
    }

    //-----------------------------------------------------------------------------
    public void FinalizeSpawn()
    {
        TrackService.instance.SetSpawnConditions(null);
    }

    //-----------------------------------------------------------------------------
    private int GetSpawnMask(int nGroup)
    {
        if(spawnMasks == null || nGroup < 0 || spawnMasks.Length == 0)   return 0;
        if(nGroup >= spawnMasks.Length)
        {

            if(!maskLooped) return 0;
            // Wraps like a modulo: with three masks and looping on, group 7 becomes 4 and then 1,
            // which returns spawnMasks[1]. Without looping, out-of-range groups get mask 0.
            while(nGroup >= spawnMasks.Length)
            {
                nGroup -= spawnMasks.Length;
            }
        }
        return spawnMasks[nGroup];
    }
}
