/*
 * Recognises sword combos from the directions of successive slices and applies their damage and
 * effects. RegistrateDirection records at most one direction per slice into an 8-entry pool, and
 * AddDirection checks the pool against the configured sequences and redraws the direction sprites.
 * When a sequence matches, the pool is emptied and the combo becomes current. If a combo was
 * already current, a matching ComboBunch pair can turn the new combo into a chained one. While the
 * pool stays empty after a combo, ModifyHit, IsComboSlice and LaunchComboFx treat hits as combo
 * hits. Update clears everything when the touch state leaves attack or when no new direction
 * arrives within sliceTimeout.
 */
using UnityEngine;

public class ComboSystem : MonoBehaviour {
    // SINGLETON
    private static ComboSystem _singleton;
    /// <summary>
    /// Holds whichever instance last ran Awake; stays null until then.
    /// </summary>
    public static ComboSystem instance {
        get { return _singleton; }
    }

  /// <summary>
  /// none is the "no combo" value that CheckCombo returns and the resting state of the current
  /// combo.
  /// </summary>
  public enum EComboId {
    none = 0,
    doubleX, // просак по порталу
    strikeDoubSlash, // 2 взмаха в один туда-сюда
    strikeDoubStick,  // 2 тычка в одну точку
    fence,      // 3 движения вперед + нажимка
  };

  /// <summary>
  /// Data shared by single and chained combos; a combo hit deals hit * mulDamage + addDamage, so
  /// the defaults (0 and 1) leave damage unchanged.
  /// </summary>
  public class ComboBase {
    public string comboName = string.Empty;
    public EComboId comboId;
    public string comboDescribe = string.Empty;
    public float addDamage;
    public float mulDamage = 1;
    public Material renderMaterial;
    public EffectManager.FxDescribe fx;
  }

  [System.Serializable]
  public class ComboDescribe: ComboBase {
    /// <summary>
    /// Direction sequence that triggers the combo when it appears anywhere as a contiguous run in
    /// the recorded pool.
    /// </summary>
    public TrailManager.ETrailDirection[] dirSequence;
    
      [System.Serializable] 
    public class AlternativeSequence {
      public TrailManager.ETrailDirection[] dir;
    }

    /// <summary>
    /// Extra sequences that trigger the same combo; any one matching is enough. Each entry needs a
    /// non-null dir array.
    /// </summary>
    public AlternativeSequence[] altSequence;
    /// <summary>
    /// Negative means every rank may use the combo; otherwise the player's rank must be at least
    /// this value.
    /// </summary>
    public int rankLimit = -1;

    /// <summary>
    /// Tries the main sequence first, then each alternative in order, and stops at the first match.
    /// </summary>
    public bool IsCheckDirList (TrailManager.ETrailDirection[] dirs, int dirSize) {
      if (IsEqualSequence(dirs, dirSize, dirSequence))
        return true;
      for (int i = 0; i < altSequence.Length; i++) {
        if (IsEqualSequence(dirs, dirSize, altSequence[i].dir))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Slides cmpDir along the first dirSize recorded directions. Example: dirs = [L, R, L] with
    /// dirSize 3 and cmpDir = [R, L]. At i = 0 the first pair fails (L != R). At i = 1 both match,
    /// so the result is true. An empty pattern never matches.
    /// </summary>
    private bool IsEqualSequence(TrailManager.ETrailDirection[] dirs, int dirSize, TrailManager.ETrailDirection[] cmpDir) {
      if (cmpDir.Length == 0)
        return false;
      // The window must still fit inside the filled part of the pool, so the inner loop never
      // reads past dirSize.
      for (int i = 0; cmpDir.Length <= dirSize - i; i++) {
        int dirIndex = i;
        int cmpIndex = 0;
        for (;cmpIndex < cmpDir.Length; cmpIndex++) {
          if (cmpDir[cmpIndex] != dirs[dirIndex++])
            break;
        }
        // The inner loop ran to the end only if every element matched.
        if (cmpIndex == cmpDir.Length) 
          return true;
      }
      return false;
    }
  }

  [System.Serializable]
  public class ComboBunch: ComboBase {
    /// <summary>
    /// The order matters: IsCheckPair matches only when the current combo equals comboFirst and the
    /// newly found combo equals comboSecond.
    /// </summary>
    public EComboId comboFirst;
    public EComboId comboSecond;

    public bool IsCheckPair(EComboId combo1, EComboId combo2) {
      return (comboFirst == combo1 && comboSecond == combo2);
    }
  }

  /// <summary>
  /// Scanned in array order, so when two entries match the same pool the earlier one wins.
  /// </summary>
  public ComboDescribe[] comboList;
  public ComboBunch[] bunchList;

  // SEARCH PATTERN FIELDS
  private int lastRegistratedSliceIdx = -1;
  /// <summary>
  /// Recorded directions in slice order; only the first poolIndex entries are meaningful.
  /// </summary>
  private TrailManager.ETrailDirection[] dirPool;
  private int poolIndex;
  /// <summary>
  /// Seconds of real time allowed between directions before the sequence is abandoned.
  /// </summary>
  public float sliceTimeout = 1;
  /// <summary>
  /// A negative value means no countdown is running. AddDirection restarts it and ResetCombo stops
  /// it.
  /// </summary>
  private float timeleft = -1;

  // CURRENT COMBO
  private EComboId currentCombo;
  public EComboId CurCombo {
    get { return currentCombo; }
  }

  void Awake() {
    _singleton = this;
    
    lastRegistratedSliceIdx = -1;
    dirPool = new TrailManager.ETrailDirection[8];
    poolIndex = 0;
    timeleft = -1;
    currentCombo = EComboId.none;

  }

  /// <summary>
  /// Leaving the attack state resets the combo on every frame. Otherwise the countdown uses
  /// Timer.RealDelta and resets once it reaches zero.
  /// </summary>
  void Update() {
    if (TouchController.instance.State != TouchController.eState.attack) {
      ResetCombo();        
    } else if (timeleft >= 0) {
      timeleft -= Timer.RealDelta;
      if (timeleft <= 0)
        ResetCombo();
    }
  }

  // EXTERN FUNCTIONS
  public void RegistrateDirection() {
    // sliceNumber must become increment
    if (lastRegistratedSliceIdx != TouchController.instance.SliceNumber)
      if (TrailManager.instance.SetupTrailDirection()) {
        // Updated only when a direction was actually set up, so a slice whose direction is not
        // ready yet can still register later.
        lastRegistratedSliceIdx = TouchController.instance.SliceNumber;

        // push to pool
        AddDirection(TrailManager.instance.TrailDirection);
      }
  }

  public Material GetComboMaterial(EComboId comboId) {
    ComboBase comboBase = ComboById(comboId);
    if (comboBase != null)
      return comboBase.renderMaterial;
    return null;
  }

  /// <summary>
  /// Also clears currentCombo, so a chain with a ComboBunch needs both combos before this reset.
  /// </summary>
  private void ResetCombo() {
    if (ComboRender.instance != null)
      ComboRender.instance.ClearSprites();
      
      
    timeleft = -1;
    poolIndex = 0;    
    currentCombo = EComboId.none;
  }

  /// <summary>
  /// Keeps up to 8 directions but shows only the last 4 on screen. directionDisplayOffset maps a
  /// pool index to a display slot, and curDirectionNum is the first pool index to redraw.
  /// </summary>
  private void AddDirection (TrailManager.ETrailDirection dir) {
    timeleft = sliceTimeout;

    // alright, update pool
    int curDirectionNum = poolIndex;
    int directionDisplayOffset = 0;
    // With fewer than 4 entries only the new direction is drawn, at display slot equal to its pool
    // index.
    if(poolIndex < 4) {
      dirPool[poolIndex++] = dir;
      directionDisplayOffset = 0;
    } else {
      if (poolIndex < dirPool.Length) {
        dirPool[poolIndex++] = dir;
      } else {
        // The pool is full, so the oldest direction is dropped by shifting left and the new one
        // goes in the last slot.
        for (int i = 1; i < poolIndex; i++) {
          dirPool[i - 1] = dirPool[i];
        }
        dirPool[poolIndex - 1] = dir;
      }
      // Once the pool holds 4 or more entries, all of the last four are redrawn into slots 0..3.
      // Example: with 5 entries the offset is 1, so pool 1..4 goes to slots 0..3.
      curDirectionNum = poolIndex - 4;
      directionDisplayOffset = poolIndex - 4;
    }

    // check on combo
    EComboId comboId = CheckCombo();

    // light new dir sprites and create combo sprite
    if (ComboRender.instance != null) {
      // The sprite effect goes on the newest direction's display slot.
      if (comboId == EComboId.none) {       // light dirs
        for (int i = curDirectionNum; i < poolIndex; i++) {
          ComboRender.instance.SetDirSprite(i - directionDisplayOffset, dirPool[i]);
        }
        ComboRender.instance.OnSpriteEffect(poolIndex - 1 - directionDisplayOffset, ComboRender.ESpriteType.direction);
      } else {                              // show combo
          ComboRender.instance.ClearSprites();
          ComboRender.instance.AddComboSprite(comboId);
          ComboRender.instance.OnSpriteEffect(0, ComboRender.ESpriteType.symbol);
      }
    }

    // if combo was found we must update system
    if (comboId != EComboId.none)
      LaunchCombo(comboId);
  }

  /// <summary>
  /// Emptying the pool marks the next hit as a combo hit, because ModifyHit and IsComboSlice
  /// require poolIndex == 0.
  /// </summary>
  private void LaunchCombo(EComboId comboId) {
    poolIndex = 0;
    currentCombo = comboId;

    if (comboId != EComboId.none) {
      MessageSystem.instance.LaunchMessage(null, MessageSystem.eMessage.combo);
      switch(comboId) {
        case EComboId.doubleX:
          ClosePortals();
          break;
      }
      GameStats.instance.LaunchCombo(comboId);
    }
  }

  /// <summary>
  /// Walks the enemy linked list from enemyRoot and sends every living portal into the disappear
  /// state.
  /// </summary>
  private void ClosePortals() {
    bool portalWasFound = false;
    for (BaseEnemy enemy = EnemesManager.instance.enemyRoot; enemy != null; enemy = enemy.next) {
      if (enemy.EnemyId == BaseEnemy.eEnemyID.portal) {
        if (enemy.IsAlive()) {
          enemy.ChangeState(BaseEnemy.EnemyState.disappear);
          portalWasFound = true;
        }
      }
    }
    if (portalWasFound) {
      // Records in the profile that at least one portal was closed this way.
      ProfileData.instance.SetData(ProfileData.eDataId.portalCloseTutor,1);
    }
  }

  private string GetComboName(EComboId comboId) {
    ComboBase comboBase = ComboById(comboId);
    if (comboBase != null)
      return comboBase.comboName;
    return null;
  }

  /// <summary>
  /// Picks the first allowed combo whose sequences match the pool, then swaps in a chained combo if
  /// one pairs with the current combo.
  /// </summary>
  private EComboId CheckCombo() {
    EComboId foundCombo = EComboId.none;
    foreach(ComboDescribe describe in comboList) {
      if (describe.rankLimit >= 0) {
        if (PlayerController.instance.Rank < describe.rankLimit)
          continue;
      }
      // While the quantity of the upgrade item "cb" is zero, every entry is skipped and no combo
      // is ever found.
      if ( UpgradeService.instance.GetItemQuantity("cb") ==0 )
      {
        continue;
      }

      if(describe.IsCheckDirList(dirPool, poolIndex)) {
        foundCombo = describe.comboId;
        break;
      }
    }

    // Chaining applies only when a combo is already current, that is after LaunchCombo and before
    // any reset.
    if (foundCombo != EComboId.none && currentCombo != EComboId.none) {
      foreach(ComboBunch pair in bunchList) {
        if (pair.IsCheckPair(currentCombo, foundCombo)) {
          foundCombo = pair.comboId;
          break;
        }
      }
    }

    return foundCombo;
  }

  /// <summary>
  /// Searches single combos before chained ones and returns the first entry whose id matches; null
  /// if none does.
  /// </summary>
  private ComboBase ComboById(EComboId id) {
    foreach(ComboDescribe describe in comboList) {
      if (describe.comboId == id) 
        return describe;
    }
    foreach(ComboBunch pair in bunchList) {
      if (pair.comboId == id) 
        return pair;
    }
    return null;
  }

  /* battle events */
  public bool IsComboSlice() {
    // do slice was with combo and still neet use this combo
    if (currentCombo == EComboId.none)
      return false;
    // After a combo fires, the next registered direction refills the pool and ends combo
    // treatment, although currentCombo stays set for chaining.
    if (poolIndex != 0)
      return false;
    return true;
  }

  public float ModifyHit(float fHitPower) {
    // checks for the available combo and returns the corresponding damage
    if (currentCombo == EComboId.none)
      return fHitPower;
    if (poolIndex != 0)
      return fHitPower;
    ComboBase comboBase = ComboById(currentCombo);
    if (comboBase == null)
      return fHitPower;
    // Example: a hit of 10 with mulDamage 1.5 and addDamage 2 deals 17.
    return fHitPower * comboBase.mulDamage + comboBase.addDamage;
  }

  public void LaunchComboFx(Vector3 pos, bool tryCritFx) {
    if (IsComboSlice()) {
      ComboBase comboBase = ComboById(currentCombo);
      if (comboBase != null) {
        EffectManager.instance.CreateEffect(comboBase.fx, pos, Vector3.forward);
        tryCritFx = false; // combo's effect is stronger than critical effect
      }
    }
    if (tryCritFx)
      EffectManager.instance.CreateEffect(EffectManager.instance.fxCriticalPostFx, pos, Vector3.forward);
  }
}
