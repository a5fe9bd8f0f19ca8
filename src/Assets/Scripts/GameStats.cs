/*
 * Keeps the session's gameplay statistics, such as kills, score, gems and waves, and turns game
 * events into counter notifications. Other systems register StatIncrement callbacks per
 * eCounterType through AddStatDelegate. Event methods such as KillEnemy, UseMagic, WaveLaunch and
 * LaunchCombo walk the matching callback list and pass an amount. The class also scales game speed
 * with the wave number, drives some tutorial and dark-screen progress on hits, and holds a
 * device-bound full-version flag in PlayerPrefs.
 */
using UnityEngine;

public partial class GameStats : MonoBehaviour {
    private static GameStats _singleton;
    public static GameStats instance { get { return _singleton; } }

    private int enemesKillCount;
    public int EnemesKillCount { get { return enemesKillCount; } }

    private int chargeSliceKill;
    public int ChargeSliceKill { get { return chargeSliceKill; } }

    private int inWaveDeathCount;
    public int InWaveDeathCount { get { return inWaveDeathCount; } }
    
    private int waveStartedCount;
    public int WaveStartedCount { get { return waveStartedCount; } }

    /// <summary>
    /// Only slice, sliceCrit and sliceCharge add to the per-slice kill count. The other kill types
    /// only fire their counters.
    /// </summary>
    public enum eKillType {
        none,
        slice, spell, explode, 
        sliceCharge, sliceCrit, sliceCombo, fatality
    }

    private int sliceKillCount;
    public int SliceKillCount { get { return sliceKillCount; } }

    private int sessionGems;
    public int SessionGems { get { return sessionGems; } }
    /// <summary>
    /// Listeners of collectGems receive the number of gems added, not 1.
    /// </summary>
    public void AddGems (int n) {
        sessionGems += n;
        ExecuteDelegates(rootCountDelegate[(int)eCounterType.collectGems], n);
    }
    
    private int sessionScore;
    public int SessionScore { get { return sessionScore; } }
    /// <summary>
    /// Changes the score without notifying any counter.
    /// </summary>
    public void AddScore (int n) {
        sessionScore += n;
    }
    public int scoreForGem = 1;
    public int scoreForHp = 1;

    [System.NonSerialized]
    public BaseEnemy lastKillEnemy;

    public enum eCounterType {
        none = 0,
        kill, chargeKill, fatalityKill, spellKill, explodeKill, criticalKill, comboKill,
        boss, bat, ciclop, necrophage, necrofather, pig, pigking, butterly, skull, nesferatu, pinhead, witch, grendel, rider, runner,
        waveReach, timeReach, /*25*/ magAny, magFreeze, magThunder, magLight, 
        comboExecute, collectGems,
        freezeEnemy, freezePortal,
        quantity
    }

    /// <summary>
    /// One linked list head per counter type, indexed by the enum value. Slots without listeners
    /// stay null.
    /// </summary>
    private StatDelegate[] rootCountDelegate = new StatDelegate[(int) eCounterType.quantity];

    /// <summary>
    /// A node of a singly linked list of callbacks for one counter type.
    /// </summary>
    public class StatDelegate {
        public StatIncrement func;
        public StatDelegate  next;
    }

    /// <summary>
    /// Counts spawned enemies by broad spawn category for the session.
    /// </summary>
    public class SpawnCounters {
        public int all;
        public int boss;
        public int fly;
        public int earth;

        public SpawnCounters() {
            all = 0;
            boss = 0;
            fly = 0;
            earth = 0;
        }
    }
    private SpawnCounters spawnCounters;

    /// <summary>
    /// Id of the wave time-scale entry in Timer; -1 until the first WaveLaunch registers it.
    /// </summary>
    private int waveTimeScale = -1;
    public float maxTimeScale = 4;
    public float mulTimeScale = 0.07f;

    public int maxFreeRank = 3;

    void Awake() {
        _singleton = this;
        spawnCounters = new SpawnCounters();
        enemesKillCount = 0;
        chargeSliceKill = 0;
        inWaveDeathCount = 0;
        waveStartedCount = 0;
        sliceKillCount = 0;
    }

    public void KillEnemy(BaseEnemy e, eKillType killType) {
        // Score is the template hp rounded down, with a floor of 1, times scoreForHp, plus
        // extraScores. Example: hp 2.7, scoreForHp 1 and extraScores 5 give 7; hp 0.3 gives 1.
        AddScore(Mathf.FloorToInt(Mathf.Max(1,e.GetTemplate().hp))*scoreForHp + e.GetTemplate().extraScores);
        lastKillEnemy = e;
        ++enemesKillCount;
        ExecuteDelegates(rootCountDelegate[(int)eCounterType.kill], 1);

        // Enemy types without a case here, such as portals, fire only the generic kill counter.
        switch (e.EnemyId) {
            case BaseEnemy.eEnemyID.bat:            ExecuteDelegates(rootCountDelegate[(int)eCounterType.bat], 1); break;
            case BaseEnemy.eEnemyID.cyclop:         ExecuteDelegates(rootCountDelegate[(int)eCounterType.ciclop], 1); break;
            case BaseEnemy.eEnemyID.necrophage:     ExecuteDelegates(rootCountDelegate[(int)eCounterType.necrophage], 1); break;
            case BaseEnemy.eEnemyID.necrofather:    ExecuteDelegates(rootCountDelegate[(int)eCounterType.necrofather], 1); break;
            case BaseEnemy.eEnemyID.pig:            ExecuteDelegates(rootCountDelegate[(int)eCounterType.pig], 1); break;
            case BaseEnemy.eEnemyID.pigking:        ExecuteDelegates(rootCountDelegate[(int)eCounterType.pigking], 1); break;
            case BaseEnemy.eEnemyID.butterfly:      ExecuteDelegates(rootCountDelegate[(int)eCounterType.butterly], 1); break;
            case BaseEnemy.eEnemyID.skull:          ExecuteDelegates(rootCountDelegate[(int)eCounterType.skull], 1); break;
            case BaseEnemy.eEnemyID.nesferatu:      ExecuteDelegates(rootCountDelegate[(int)eCounterType.nesferatu], 1); break;
            case BaseEnemy.eEnemyID.pinhead:        ExecuteDelegates(rootCountDelegate[(int)eCounterType.pinhead], 1); break;
            case BaseEnemy.eEnemyID.witch:          ExecuteDelegates(rootCountDelegate[(int)eCounterType.witch], 1); break;
            case BaseEnemy.eEnemyID.grendel:        ExecuteDelegates(rootCountDelegate[(int)eCounterType.grendel], 1); break;
            case BaseEnemy.eEnemyID.rider:          ExecuteDelegates(rootCountDelegate[(int)eCounterType.rider], 1); break;
            case BaseEnemy.eEnemyID.runner:         ExecuteDelegates(rootCountDelegate[(int)eCounterType.runner], 1); break;
        }

        ++inWaveDeathCount;

        switch (killType) {
            case eKillType.slice:       sliceKillCount ++; break;
            case eKillType.sliceCrit:   sliceKillCount ++; ExecuteDelegates(rootCountDelegate[(int)eCounterType.criticalKill], 1); break;
            case eKillType.sliceCharge: 
                    sliceKillCount ++; 
                    ++chargeSliceKill;
                    ExecuteDelegates(rootCountDelegate[(int)eCounterType.chargeKill], 1);
                    break;
            case eKillType.explode :    ExecuteDelegates(rootCountDelegate[(int)eCounterType.explodeKill], 1); break;
            case eKillType.spell:       ExecuteDelegates(rootCountDelegate[(int)eCounterType.spellKill], 1); break;
            case eKillType.fatality:    ExecuteDelegates(rootCountDelegate[(int)eCounterType.fatalityKill], 1); break;
            case eKillType.sliceCombo: ExecuteDelegates(rootCountDelegate[(int)eCounterType.comboKill], 1); break;
        }
    }

    /// <summary>
    /// Calls each callback in list order with amount q. A null head calls nothing.
    /// </summary>
    private void ExecuteDelegates(StatDelegate delegateList, int q) {
        for (StatDelegate del = delegateList; del != null; del = del.next) {
            del.func(q);
        }
    }

    public void StartSlice() {
        sliceKillCount = 0;
    }

    /// <summary>
    /// A message appears only when a single slice killed at least two enemies; the count is cleared
    /// either way.
    /// </summary>
    public void EndSlice() {
        if (sliceKillCount > 1) {
            MessageSystem.instance.SetComboMessageByKill(sliceKillCount);
        }

        sliceKillCount = 0;
    }

    public void EnemyCreate(BaseEnemy e) {
        TrackService.eSpawnType spawn = e.GetTemplate().spawnType;
        spawnCounters.all ++;
        // Four spawn types count as earth. Types without a case add only to all.
        switch (spawn) {
            case TrackService.eSpawnType.boss: 
                spawnCounters.boss ++;
            break;
            case TrackService.eSpawnType.earthC:
            case TrackService.eSpawnType.earthR:
            case TrackService.eSpawnType.earthB:
            case TrackService.eSpawnType.near:
                spawnCounters.earth++;
            break;
            case TrackService.eSpawnType.fly:
                spawnCounters.fly++;
            break;
        }

        // The music sample starts once the live enemy count reaches the sound system's threshold,
        // provided the sample may play.
        if (SoundSystem.instance.musicSample.canSamplePlay && EnemesManager.instance.GetEnemesQuantity() >= SoundSystem.instance.musicSample.onByEnemy) {
            SoundSystem.instance.StartMusicSample();
        }
    }

	
    /// <summary>
    /// Only freeze is counted. Freezing a portal fires both freezeEnemy and freezePortal.
    /// </summary>
    public void MagicOnEnemy(MagicManager.eSpell spell, BaseEnemy e) {
        switch (spell) {
            case MagicManager.eSpell.freeze: 
            ExecuteDelegates(rootCountDelegate[(int)eCounterType.freezeEnemy], 1);
                if (e.EnemyId == BaseEnemy.eEnemyID.portal)
                    ExecuteDelegates(rootCountDelegate[(int)eCounterType.freezePortal], 1);
                break;
        }
    }

    public float WaveTimeScale { get {return Timer.instance.GetScale(waveTimeScale);} }

    public void WaveLaunch() {
        ++waveStartedCount;
        inWaveDeathCount = 0;
        ExecuteDelegates(rootCountDelegate[(int)eCounterType.waveReach], 1);
        // The time-scale entry is created on the first wave only, and its id is reused afterwards.
        if (waveTimeScale == -1) {
            waveTimeScale = Timer.instance.AddTimeScale(0, -1, 1);
        }
        // The speed grows with the wave number and is clamped to [1, maxTimeScale]. Example: wave
        // 10 with 0.07 gives 1.7, and wave 50 gives 4.5, clamped to 4.
        Timer.instance.ChangeTimeScale(waveTimeScale, -1, Mathf.Clamp(1 + WaveGenerator.instance.curWaveNum*mulTimeScale, 1, maxTimeScale));
    }

    public bool BossWanted() {
        return false;
    }

    public float cameraDeflectionSpeed = 0.2f;
    public Vector2 cameraDeflection = Vector2.right * 10;

    public void LaunchCombo(ComboSystem.EComboId comboId) {
        ExecuteDelegates(rootCountDelegate[(int)eCounterType.comboExecute], 1);
    }
    private int  lastHitSliceNumber = -1;
	/// <summary>
	/// Clears the tutorial's wait-for-charged-hit flag when the slice is powered, and updates the
	/// charge tutorial with whether the enemy has more than 1 hp.
	/// </summary>
	public void EnemyHit(BaseEnemy e, bool isDeathHit) {
        if (TutorialManager.instance.waitChargeHit && PlayerController.instance.slicePower.SliceIsPower) {
            TutorialManager.instance.waitChargeHit = false;
        }
        TutorialManager.instance.ChargeTutorUpdate(e.GetTemplate().hp > 1);
        // Dark-screen progress advances at most once per slice number, and only with no active
        // tutorial and no active dialog.
        if (lastHitSliceNumber != TouchController.instance.SliceNumber) {
            lastHitSliceNumber = TouchController.instance.SliceNumber;
            if (TouchController.instance.IsSliced)  {
                if (TouchController.instance.darkScreen != null && TutorialManager.instance.currentTutor == null) {
                   if (DialogGui.instance == null || DialogGui.instance.State == DialogGui.EState.inactive ) {
                       TouchController.instance.darkScreen.IncrementProgress();
                   }
                }
            }
        }
    }

    public void AddStatDelegate(eCounterType countType, StatIncrement incrementFunc) {
        // Ignores none and quantity, and any value outside the array, so no invalid slot is
        // indexed.
        if (countType <= eCounterType.none || countType >= eCounterType.quantity)
        return;
        int countIdx = (int)countType;
        // The slot is passed by reference so the list head stored in the array can change.
        InsertDelegate(ref rootCountDelegate[countIdx], incrementFunc);
    }

    public void DelStatDelegate(eCounterType countType, StatIncrement incrementFunc) {
        if (countType <= eCounterType.none || countType >= eCounterType.quantity)
        return;
        int countIdx = (int)countType;
        DeleteDelegate(ref rootCountDelegate[countIdx], incrementFunc);
    }

    /// <summary>
    /// Resets the session totals and restarts the wave, tutorial and task managers. It returns game
    /// speed to 1 if the wave scale exists, sets the revive index to 0 and clears dark-screen
    /// progress.
    /// </summary>
    public void StartSession() {
        sessionGems = 0;
        sessionScore = 0;
        enemesKillCount = 0;
        waveStartedCount = 0;
        WaveGenerator.instance.StartSession();
        TutorialManager.instance.StartSession();
        TaskManager.instance.StartSession();
        if (waveTimeScale != -1) {
            Timer.instance.ChangeTimeScale(waveTimeScale, -1, 1);
        }
        UpgradeService.instance.reviveData.ReviveIndex = 0;
        if (TouchController.instance.darkScreen != null)
            TouchController.instance.darkScreen.ClearProgress();
    }

    /// <summary>
    /// Returns game speed to 1 after a session, if the wave scale was ever registered.
    /// </summary>
    public void PostSession() {
        if (waveTimeScale != -1) {
            Timer.instance.ChangeTimeScale(waveTimeScale, -1, 1);
        }
    }

    /// <summary>
    /// Fires magAny for every spell, plus one spell-specific counter for freeze, thunder or
    /// lighting.
    /// </summary>
    public void UseMagic(MagicManager.eSpell spell) {
        ExecuteDelegates(rootCountDelegate[(int)eCounterType.magAny], 1);
        switch (spell) {
            case MagicManager.eSpell.freeze: 
                ExecuteDelegates(rootCountDelegate[(int)eCounterType.magFreeze], 1);
                break;
            case MagicManager.eSpell.thunder: 
                ExecuteDelegates(rootCountDelegate[(int)eCounterType.magThunder], 1);
                break;
            case MagicManager.eSpell.lighting: 
                ExecuteDelegates(rootCountDelegate[(int)eCounterType.magLight], 1);
                break;
        }
    }

    /// <summary>
    /// Listeners of timeReach receive the elapsed seconds as the amount.
    /// </summary>
    public void IncrementSessionTime(int timeSec) {
        ExecuteDelegates(rootCountDelegate[(int)eCounterType.timeReach], timeSec);
    }

    /// <summary>
    /// Derived from the device id's hash. The remainder lies in -255..255, and setting the low bit
    /// makes it odd, so it is never 0.
    /// </summary>
    private static int VerifiedFullVersionCode { get { return (SystemInfo.deviceUniqueIdentifier.GetHashCode()%256) | 1; } }
    public static bool IsFullVersion { 
        // With no stored value the default 0 cannot equal the odd code, so the flag reads false. A
        // value stored on another device matches only if its code happens to be the same.
        get {return PlayerPrefs.GetInt("freever", 0) == VerifiedFullVersionCode;}
        set {PlayerPrefs.SetInt("freever", (value) ? VerifiedFullVersionCode: 0);}
    }
    /// <summary>
    /// True when the player's rank has reached maxFreeRank and the full version flag is not set.
    /// </summary>
    public static bool IsNoMoreTask {get {return PlayerController.instance.Rank >= instance.maxFreeRank && !IsFullVersion;}}
}
