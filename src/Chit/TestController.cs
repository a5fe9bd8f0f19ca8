/*
 * Holds test-tool settings in the Inspector and exposes the last awakened component through a
 * static instance. Start switches off automatic waves on WaveGenerator when turnoffAutoWave is
 * set. The static CurTestButtonType property records the current test-button mode and shows or
 * hides refTestButton to match. SetTimeScale keeps at most one time-scale entry in Timer,
 * remembered by its id.
 */
using UnityEngine;

public class TestController : MonoBehaviour
{
    public bool turnoffAutoWave                     = false;
    
    public OneEnemyParams   generateOneEnemy;
    public GameObject       spherePrefab;
    public Transform        sliceDirObjTransform;

    public float            timeScaleMul            = 3f;
    public float            shiftScale              = 5f;
    public float            slowMoTimeScale         = 0.1f;

    public static TestController instance           = null;
    
    public int              delayCount              = 0;
    public GameObject       refTestButton           = null;
    
    public enum eTestButtonType
    {
        timeSlow        = 0,
        timeFast,
        spawnEnemy,
        changeCameraRandom,
        changeCameraNext,
        none,
    }
    /// <summary>
    /// The mode is static, so it can be set before Awake assigns instance or with no instance at
    /// all; the button is then left unchanged.
    /// </summary>
    private static eTestButtonType curTestButtonType= eTestButtonType.none;
    public static eTestButtonType CurTestButtonType
    {
        set
        {
            curTestButtonType                       = value;
            if (instance != null && instance.refTestButton != null)
            {
                // The button and all its children are active for every mode except none.
                instance.refTestButton.SetActiveRecursively(curTestButtonType != eTestButtonType.none);
            }
        }
        get
        {
            return curTestButtonType;
        }
    }

    /// <summary>
    /// A value of -1 means no entry is registered with Timer, and SetTimeScale branches on that.
    /// </summary>
    private int nTimeScalerId                       = -1;
    
    
    private void Awake()
    {
        instance = this;
    }
    private void Start()
    {
        if (turnoffAutoWave == true)
            WaveGenerator.instance.automaticWave    = false;
    }
    private void Update()
    {
        if (TouchController.instance == null)
            return;
    }

    /// <summary>
    /// Only one entry is ever held; for example, 0.1f adds one and keeps its id, 3f then changes
    /// that entry, and 1f deletes it and resets the id to -1.
    /// </summary>
    private void SetTimeScale(float timeScale)
    {
        if (timeScale == 1f)
        {
            Timer.instance.DelTimeScale(nTimeScalerId);
            nTimeScalerId               = -1;
        }
        else
        {
            if (nTimeScalerId < 0)
            {
                nTimeScalerId           = Timer.instance.AddTimeScale(0f, -1f, timeScale);
            }
            else
            {
                Timer.instance.ChangeTimeScale(nTimeScalerId, -1f, timeScale);
            }
        }
    }

    /// <summary>
    /// Serializable, so generateOneEnemy appears as a nested field in the Inspector.
    /// </summary>
    [System.Serializable]
    public class OneEnemyParams
    {
        public BaseEnemy.eEnemyID enemyId;
    }
    
    
    public void ValidateBuild()
    {
    }


}
