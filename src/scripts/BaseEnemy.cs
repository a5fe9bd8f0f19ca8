/*
 * Builds enemies from a describer index, runs their state machine each frame, and turns hits into
 * pain, death, drops and effects. CreateEnemyInst assembles an inactive object with model,
 * collider, movement, animation, hit and FX helpers, and EnemyInit then places it and enters init.
 * Each UpdMoving advances movement, hits and animation; when StateConditions.Check passes,
 * SwitchToNextState picks the successor for ChangeState. ChangeState runs ExitFromState,
 * ResetConditions, GotoState and the template's ExecuteForState in that order. Death passes
 * through a ModelWithParticle effect and deathContinue before destroy removes the object.
 */
using UnityEngine;

public class BaseEnemy 
	: BaseEvent 
{
	/// <summary>
	/// Sentinel meaning no distance condition: StateConditions.Check skips the distance test while
	/// minDist equals this value, and ResetConditions restores it.
	/// </summary>
	private const float unusedDistance = 20000.0f;
#region States definition	
	/// <summary>
	/// EnemyId casts the describer index straight to this enum, and CreateEnemyInst casts
	/// nDescriber the same way to fetch the template, so member order has to follow
	/// EnemesManager.enemes; undefined (-1) is the wildcard FindEnemyByIdAndState uses to match any
	/// describer.
	/// </summary>
	public enum eEnemyID {
		bat = 0,
		pig,
		necrophage,
		butterfly,
		skull,
		cyclop,
		nesferatu,
		pinhead,
			witch,
			grendel,
		rider,
		portal,
		runner,
		necrofather,
			pigking,
		undefined = -1
	}
	
	/// <summary>
	/// Keys for SetSpecialParam; the base implementation acts only on health and ignores the
	/// others.
	/// </summary>
	public enum ESpecParamId
	{
		none,
		counter,
		delay,
		behaviourType,
		health,
		shieldPower,
		attackPoint,
		prepareForWave,
		blockIdleTime
	}
			// state of enemy
	public enum EnemyState {
		none,
		forceReseting,
		inactive,
		init,
		born,
		ambush,
		hide,
		belchSit,
		belch,
		spellCast,
		standup,
		standing,
		startrun,
		coming,
		comingInBlock,
		gotoSpawn,
		pain,
		block,
		unblock,
		kick,
		stun,
		parry,
		alarm,
		attackPrepare,
		attack,
		attackAlt,
		attackPause,
		death,
		disappear,
		destroy,
		deathContinue,
		specialBorn,
		hidePrepare,
		deathPrepare
	}
    /// <summary>
    /// Set to inactive at creation; afterwards ChangeState writes it as its last step, so GotoState
    /// and the template's ExecuteForState still see the old state.
    /// </summary>
    protected EnemyState eState = EnemyState.inactive;
	
			// state changing condition
	public StateConditions stateConditions;

	// identification of enemy
    [System.NonSerialized]
    public int enemyCode = -1;
	protected float timeLeft = -1.0f;		// timeout
	[System.Serializable]
	public class SpecialParam
	{
		public ESpecParamId paramId;
		public string paramValue = "1";
	}
#endregion	
#region Inner classes
	/// <summary>
	/// Exit conditions for the current state, polled once per frame by UpdMoving. Each field is off
	/// at its default; GotoState enables the ones a state needs after ChangeState has reset them.
	/// Nodes linked through nextByOrLogic form an OR chain of alternative condition sets.
	/// </summary>
	public class StateConditions
	{
		private BaseEnemy refEnemy;
		private StateConditions nextByOrLogic;
		public float timeout = -1.0f;		// is time left before the transition to present state
		public float minDist = unusedDistance;		// is minimal distance for state change
		public bool waitAnim;				// is wait animation is stop
		public bool waitTrackStop;			// is wait of track movement stop
		public bool waitFxEnding;			// is wait of the end or animation FX
		public bool waitModelWithParticle;	// is wait of the end for model with particle 
		public int waitEnemyQuantity = -1;	// is wait appropriate enemy quantity
		public int waitEnemyDeath = -1;		// is wait the enemy death
		public int waitEffectId = -1;   		// is wait the end of the games events effect
		public bool andAllConditions = true;//  and /or logic switch 
		
		public StateConditions() {}
		
		/// <summary>
		/// Must run before Check, which reads refEnemy for the distance, animation, track and FX
		/// tests; EnemyInit calls it. It drops the OR chain but does not clear this node's fields.
		/// </summary>
		public void Init(BaseEnemy enemy) {
			refEnemy = enemy;
			nextByOrLogic = null;
		}

		/// <summary>
		/// Appends a fresh node at the end of the OR chain, bound to the same enemy, and returns it
		/// so the caller can set its fields. The new node is evaluated only on frames when every
		/// node before it fails.
		/// </summary>
		public StateConditions InsertCombinatoryOrLogic() {
			StateConditions p = this;
			while(p.nextByOrLogic != null) p = p.nextByOrLogic;
			// create next for OR comparision
			p.nextByOrLogic = new StateConditions();
			p.nextByOrLogic.Init(refEnemy);
			return p.nextByOrLogic;
		}
		
		/// <summary>
		/// Each enabled condition overwrites res and sets nocond when it fails. With
		/// andAllConditions false the first passing condition returns true at once, so later ones,
		/// including the timeout countdown, are not evaluated that frame. With it true the result
		/// is res &amp;&amp; !nocond, and with no condition enabled res stays false, so the state
		/// is held until code changes it. Example: timeout 0.5 and waitAnim in AND mode; when the
		/// timeout reaches 0 while the animation still plays, false is returned and timeout becomes
		/// -1, so later frames test only waitAnim.
		/// </summary>
		public bool Check() {
			bool res = false, nocond = false;
			
			if (minDist != unusedDistance) {
     			// Distance from the world origin, which GetPlayerDistance and TurnToPlayer treat
     			// as the player's place; compared squared to avoid a square root. Unlike
     			// GetPlayerDistance it includes height.
     			res = refEnemy.GetPos().sqrMagnitude <= minDist*minDist;
				if (!res) nocond = true;
			}
			if (res && !andAllConditions) return true;
			
				// timeout
			if (timeout >= 0.0f) {
				// Counted down with Timer.Delta only on frames this node is evaluated. Once it
				// reaches 0 it is disabled (-1), so in AND mode it stops constraining later
				// frames. GotoState(init) sets 0 so the very next Check passes.
				timeout -= Timer.Delta;
				res = (timeout <= 0.0f);
				if (res) timeout = -1.0f;
				if (!res) nocond = true;
			}
			if (res && !andAllConditions) return true;
			
				// animation waiting
			if (waitAnim && refEnemy.ModelAnim!=null) {
                // The guard looks at the model's Animation, while the test itself reads
                // EnemyAnimation.IsPlaying; with no model animation the test is skipped.
                res = !refEnemy.ani.IsPlaying;
				if (!res) nocond = true;
			}  
			if (res && !andAllConditions) return true;
			
				// track
			if (waitTrackStop) {
				res = refEnemy.movement.IsStoped;
				if (!res) nocond = true;
			}
			if (res && !andAllConditions) return true;
			
			if (waitFxEnding) {
				res = refEnemy.myFxSystem.IsStoped;
				if (!res) nocond = true;
			}
			if (res && !andAllConditions) return true;
			
				// enemies quantity
			if (waitEnemyQuantity >= 0) {
				// Passes once the count EnemesManager reports has fallen to the given value or
				// below.
				res = EnemesManager.instance.GetEnemesQuantity() <= waitEnemyQuantity;
				if (!res) nocond = true;
			}
			
			if (res && !andAllConditions) return true;

			if (waitEnemyDeath >= 0) {
				// Compares against the total kill count in GameStats, not against the death of a
				// particular enemy.
				res = GameStats.instance.EnemesKillCount >= waitEnemyDeath;
				if (!res) nocond = true;
			}

			if (res && !andAllConditions) return true;

			if (waitEffectId != -1) {
				res = !EffectManager.instance.IsPlaying(waitEffectId);
				if (!res) nocond = true;
			}

			if (res && !andAllConditions) return true;
			
				// model with particle
			if (waitModelWithParticle) {
				res = !refEnemy.mdlWithPartcl;
				if (!res) nocond = true;
			}

			if (res && !andAllConditions) return true;
			
				// check next "or" comparison
			if (nextByOrLogic != null) {
				// The next OR node is tried when this node failed; with no enabled condition here
				// res is false, so the chain alone decides.
				if (!res || nocond)
					return nextByOrLogic.Check();
			}
			return (res && !nocond);
		}
		
		/// <summary>
		/// Called by ChangeState before GotoState so each state starts with no conditions. The OR
		/// nodes are unlinked one by one and the chain dropped; the fields of those nodes are left
		/// as they were.
		/// </summary>
		public void ResetConditions() {
			timeout = -1.0f;
			minDist = unusedDistance;
			waitAnim = false;
			waitTrackStop = false;
			waitFxEnding = false;
			waitModelWithParticle = false;
			waitEnemyQuantity = -1;
		    waitEnemyDeath = -1;
			waitEffectId = -1;
			andAllConditions = true;
			StateConditions p = nextByOrLogic;
			while(p!=null) {
				StateConditions q = p;
				p = p.nextByOrLogic;
				q.nextByOrLogic = null;
			}
			nextByOrLogic = null;
		}
		
		public void DebugLog() {
			Debug.Log(Time.time + ": StateCondition for "+refEnemy+":");
			Debug.Log(Time.time + ": timeout=" + timeout + ", waitanim="+waitAnim+", andAllCondition=" + andAllConditions + ", waitTrackStop="+waitTrackStop);
		}
		

	}

	/// <summary>
	/// Health bookkeeping for hits: health is the maximum, set from the template in
	/// CreateEnemyInst, and hp the current value that Init restores to it. HpNormalized is
	/// hp/health, e.g. 5 of 10 gives 0.5.
	/// </summary>
	public class HitParams {	// params of hit distribution 
		public static float painTimeout = 0.5f;	// interval for pain state avoid
	    public float health = 10.0f;
		private float hp;
		public float Hp { get { return hp; } set { hp = value; }}
		public float HpNormalized { get { return hp/health; } }
		private float timeout = -1.0f;			// is interval for avoid of pain state explicit calculation
		public bool lastHitIsCritical;
		public bool lastHitIsTap;
		
		public void Init() {
			hp = health;
			timeout = -1.0f;
			lastHitIsCritical = false;
		}
		
		/// <summary>
		/// Counts the pain cooldown down with Timer.AbsoluteDelta and parks it at -1 when done;
		/// while it runs, CheckHit returns false and Hit ignores hits in the pain state.
		/// </summary>
		public void Update() {
			if (timeout >= 0.0f) {
				timeout -= Timer.AbsoluteDelta;
				if (timeout <= 0.0f) timeout = -1.0f;
			}
		}
	
		public bool CheckHit() {
			return (timeout < 0.0f);
		}
	
		/// <summary>
		/// Damage is the player's HitPower, plus tapHitAdd for a tap, scaled by hitMul, and hp is
		/// clamped at 0. Example: HitPower 3, tapHitAdd 2, hitMul 1 against hp 4 gives damage 5, hp
		/// 0 and true. If hp is already 0 no damage is applied and true is returned; a non-positive
		/// damage leaves hp unchanged.
		/// </summary>
		public bool MakeHit(float hitMul) {
			if (hp > 0.0f) {
				float damage = PlayerController.instance.HitPower;
				if (lastHitIsTap) damage += PlayerController.instance.tapHitAdd;
				lastHitIsCritical = PlayerController.instance.lastHitIsCritical;
				damage *= hitMul;
				if (damage > 0.0f) {
					hp -= damage;
					if (hp < 0.0f) hp = 0.0f;
				}
			}
			return (hp <= 0.0f);
		}

	}
	
	/// <summary>
	/// Field initialisers read EnemesManager.instance.common, so constructing it requires the
	/// manager to exist. modelMat holds the model materials that expose _Color, filled by
	/// CreateEnemyInst.
	/// </summary>
	public class ShaderParams {
		public Color minColor = EnemesManager.instance.common.nearCol;
		public Color maxColor = EnemesManager.instance.common.farCol;
		public float maxColorDist = EnemesManager.instance.common.maxColDist;
		public float minColorDist = EnemesManager.instance.common.minColDist;
		[System.NonSerialized]
		public Material[] modelMat;
	}
	/// <summary>
	/// Owns up to three effect objects parented to refParent, the movement transform: a generic
	/// object, a particle effect and an animated model. IsStoped, used by
	/// StateConditions.waitFxEnding, reports when neither the particles nor the model animation is
	/// playing.
	/// </summary>
	public class FxSystem {
		Transform refParent;
		ParticleSystem particlesFx;	
		Animation modelFx;
		GameObject fxObject;
		public FxSystem(Transform parentTransform) {
			refParent = parentTransform;
			particlesFx = null;
			modelFx = null;
			fxObject = null;
		}
		/// <summary>
		/// Replaces the generic object and also deletes any current particle effect; a null prefab
		/// just clears them. The new object is created at the parent's position and rotation and
		/// then parented.
		/// </summary>
		public void SetObject(GameObject fxPrefab) {
			if (fxObject!=null) {
				Destroy(fxObject);
			}
			if (particlesFx!=null) {
				DeleteOldParticles();
			}
			if (fxPrefab!=null) 
				fxObject = Instantiate(fxPrefab, refParent.position, refParent.rotation) as GameObject;
			if (fxObject!=null) 
				fxObject.transform.parent = refParent;
		}
		/// <summary>
		/// Climbs from the particle component to the direct child of refParent so the whole
		/// instantiated prefab is destroyed, not just the nested particle object; if the chain
		/// never reaches refParent, only the particle object goes.
		/// </summary>
		void DeleteOldParticles() {
			if (particlesFx!=null) {
				Transform p = particlesFx.transform;
				while(p!=null && p.parent != refParent) p = p.parent;
				if (p != null) Destroy(p.gameObject); else Destroy(particlesFx.gameObject);
				particlesFx = null;
			}
		}
		/// <summary>
		/// A null prefab keeps the current particles. Otherwise the old effect is removed first and
		/// the first ParticleSystem found in the new instance is tracked; only the root object gets
		/// layer 1.
		/// </summary>
		public void SetParticles(GameObject fxPrefab) {
			if (fxPrefab!=null) {
				DeleteOldParticles();
				GameObject fxObj  = Instantiate(fxPrefab, refParent.position, refParent.rotation) as GameObject;
				fxObj.layer = 1;
				fxObj.transform.parent = refParent;
				particlesFx = fxObj.GetComponentInChildren<ParticleSystem>(); 
			}
		}
		/// <summary>
		/// The previous model effect is destroyed even when fxAniPrefab is null. The new one is
		/// rotated by GameUtils.GetRotateOnlyY of the parent rotation and starts playing at once.
		/// </summary>
		public void SetModel(GameObject fxAniPrefab) {
			if (modelFx!=null) {
				Destroy(modelFx.gameObject);
				modelFx = null;
			}
			if (fxAniPrefab!=null) {
				GameObject fxObj = Instantiate(fxAniPrefab, refParent.position, GameUtils.GetRotateOnlyY(refParent.rotation)) as GameObject;
				fxObj.layer = 1;
				fxObj.transform.parent = refParent;
				modelFx = fxObj.GetComponentInChildren<Animation>(); 
    			GameUtils.SetupAnimation(modelFx);
				modelFx.Play();
			}
		}
		/// <summary>
		/// Adds an AlphaTimeBlend driven by the model animation; does nothing without a model
		/// effect, so it has to follow SetModel, as in CreateDeathFxModel.
		/// </summary>
		public void SetModelAlphaBlending() {
			if (modelFx!=null) {
				AlphaTimeBlend at = modelFx.gameObject.AddComponent<AlphaTimeBlend>();
				at.InitByAnimation(modelFx);
			}
		}
		
		/// <summary>
		/// Also true when nothing was ever set, so waitFxEnding passes at once for an enemy without
		/// effects.
		/// </summary>
		public bool IsStoped {
			get {
				if (particlesFx==null || !particlesFx.isPlaying) {
					if (modelFx==null || !modelFx.isPlaying) {
						return true;
					}
				}
				return false;
			}
		}
		
		public bool HaveParticles {
			get { return particlesFx != null; }
		}
		
	}
#endregion	
#region Class members
	// identificators of enemy state
	private int touchNumberForSuperHit = -1;
	/// <summary>
	/// Hits left in the current touch before the super-hit marker appears; touchNumberForSuperHit
	/// records which touch is being counted. See PlayHitEffect.
	/// </summary>
	private int hitCountForSuperHit = -1;
	
	/// <summary>
	/// Index into EnemesManager.enemes; also the value behind EnemyId.
	/// </summary>
	private int idxDescr;		// index of descriptor

	// basis parameters
	public MovementBehaviour movement;	// for transformation in the world space
	public HitParams hits;	// parameters of the damage of the enemy by player
	public EnemyAnimation ani;
	public ShaderParams shaderParams;

	public ListEntity rootBuff;		// list of effect buffers

	private UIEnemyState guiPanel;

	public int stateFxId = -1;
	
	public BaseItem rootItem;	// list of item linked to enemy
	
	// state handling
	private bool doAnimMoving = false;		// need move enemy due animation
	/// <summary>
	/// doAnimMoving and takeFirstAnimMoving drive movement taken from animation: TakeMoveFromAni
	/// arms them, UpdLate records the start position and running offset, and ExitFromState applies
	/// the offset to movement.
	/// </summary>
	private bool takeFirstAnimMoving = true;	// is first frame of moving animation
	private Vector3 animMovingPos = Vector3.zero;		// last position of enemy
	private Vector3 animMovingOffset = Vector3.zero;	// offset for move by animation

	// visual effects
	private EffectManager.eEffectId prevHitEffect;
	/// <summary>
	/// hitEffectTimeout, hitEffectMinDistSqr and prevHitPos throttle hit effects: PlayHitEffect
	/// skips an effect that is both within that squared distance of the previous one and inside the
	/// cooldown.
	/// </summary>
	float hitEffectTimeout = -1.0f;				// is interval before display of next hit effect
	float hitEffectMinDistSqr = 9000.0f;	// is minimal distance hit effect to display next hit effect
	Vector3 prevHitPos = Vector3.zero;			// is last position of hit effect
	
	//game logic and enemy group
	protected float spawnFromPlayerDistance;
	/// <summary>
	/// Reserved track spawn point, or "none" when none was reserved; FreeSpawnPoint releases it and
	/// nulls it, so it is released once.
	/// </summary>
	public string spawnId;	// is id of the track spawn point
	public int excludeEnumerationFlag;	// is mask for exclude_enum
    public GameStats.eKillType killType = GameStats.eKillType.none;
	public int killSubType = 0; // detail of kill. used for fix elephant fatality bug - kill Bat on projectile
	
	/// <summary>
	/// Fatality replacement model set by ExecuteFatality; GotoState(death) times the death effect
	/// on its break clip and UpdMoving destroys it once it stops playing.
	/// </summary>
	private Animation refAlterAni;		// is refer to animation of another target, that moved by animation of saved target

	/// <summary>
	/// Head of pending delayed spawns, newest first; see AddInnerSpawn.
	/// </summary>
	private InnerSpawn innerSpawn;
	
	/// <summary>
	/// A delayed spawn at a transform, linked to further pending spawns through next. Every node
	/// counts down each frame, because each Update recurses into its successor, and a node that
	/// fires is unlinked by its predecessor or, for the head, by UpdateInnerSpawn.
	/// </summary>
	public class InnerSpawn
	{
		float _timeout;
		BaseEnemy.eEnemyID _enemyId;
		int _spawnDetail;
		Transform _spawnTransform; 
		public InnerSpawn next;
		
		public InnerSpawn(Transform spawnTransform, BaseEnemy.eEnemyID enemyId, float delay, int spawnDetail) {
			_timeout = delay;
			_enemyId = enemyId;
			_spawnDetail = spawnDetail;
			_spawnTransform = spawnTransform;
		}
		
		// if need return false
		public bool Update() 
		{
			// Uses Time.deltaTime directly rather than the Timer values used by StateConditions
			// and HitParams.
			_timeout -= Time.deltaTime;
			if (_timeout <= 0.0f)
			{
				// A negative spawnDetail selects SpawnMonsterGroup with the negated value, e.g. -3
				// passes 3; zero or more goes to SpawnMonster as is.
				if (_spawnDetail < 0)
				{
					EnemesManager.instance.SpawnMonsterGroup(_enemyId, _spawnTransform.position, -_spawnDetail);
				}
				else
				{
					EnemesManager.instance.SpawnMonster(_enemyId, _spawnTransform.position, _spawnDetail);
				}
			}
			
			if (next != null)
			{
				if (next.Update())
				{
					next = next.next;
				}
			}
			
			// True means fired and tells the caller to unlink this node; it is returned after the
			// successor was updated, so the rest of the chain is kept through next.next.
			return _timeout <= 0;
		}
	}
	
	/// <summary>
	/// Pushes a new delayed spawn at the front. The transform from GetInnerSpawnBone is stored and
	/// its position read when the spawn fires. ExitFromState drops all pending spawns, so they fire
	/// only if the current state lasts long enough.
	/// </summary>
	protected void AddInnerSpawn(float timeout, eEnemyID enemyId, int spawnDetail = 0)
	{
		InnerSpawn inSpawn = new InnerSpawn(GetInnerSpawnBone(), enemyId, timeout, spawnDetail);
		inSpawn.next = innerSpawn;
		
		innerSpawn = inSpawn;
	}
	
	public bool IsHaveInnerSpawn {
		get { return innerSpawn != null; }
	}
	
	private void UpdateInnerSpawn()
	{
		if (innerSpawn != null)
		{
			if (innerSpawn.Update())
			{
				innerSpawn = innerSpawn.next;
			}
		}
	}
	
		// fake fx
	protected class ModelWithParticle {
		/// <summary>
		/// Death effect pairing a model animation with a particle prefab launched near the end of a
		/// timeout. eEnding selects what Process treats as finished: the timeout, the animation,
		/// the particles, or for byAniFx whichever of animation and particles ends first;
		/// GotoState(death) uses byAniFx.
		/// </summary>
		public enum eEnding
		{
			byTimeout,
			byAni,
			byFx,
			byAniFx			
		}
		
		BaseEnemy refEnemy;
		Animation ani;
		GameObject particle;
		float timeleft;
		float timelimit;
		bool fxLaunched;
		ParticleSystem particleSys;
		eEnding ending;
		
		public ModelWithParticle(BaseEnemy enemy, eEnding endCondition, Animation refAni, GameObject refParticle, float timeout, float timeoutLimit) {
			refEnemy = enemy;
			ani = refAni;
			particle = refParticle;
			timeleft = timeout;
			// timelimit is the timeleft value at which isTimeout turns true. A negative
			// timeoutLimit gives timeout - timeoutLimit, which exceeds timeout, so isTimeout is
			// true from the start: timeout 2 and limit -1 give timelimit 3. A zero or positive
			// limit gives 0, reached only once Process has run the timer out and set timeleft to
			// -1.
			timelimit = (timeoutLimit<0.0f) ? (timeout-timeoutLimit) : 0.0f;
			fxLaunched = false;
			ending = endCondition;
		}
		
		bool isFinishAni { get { return ani==null || !ani.isPlaying; } }
		/// <summary>
		/// Particles count as finished only after the launch step ran; a launch that found no
		/// ParticleSystem counts as finished.
		/// </summary>
		bool isFinishParticles { get { return fxLaunched && (particleSys == null || !particleSys.isPlaying); } }
					
		public void EndingOnlyTimeout() { ending = eEnding.byTimeout; }		
		
		public void ChangeTimeLimit(float timeout, float timeoutLimit) {
			timeleft = timeout;
    		timelimit = (timeoutLimit<0.0f) ? (timeout-timeoutLimit) : 0.0f;
		}

		public bool isTimeout { get { return timeleft <= timelimit; } }
		
		public void Release() {
			if (ani!=null) Destroy(ani.gameObject);
		}
		
		/// <summary>
		/// When timeleft is at or below 0.1 the particle prefab goes to myFxSystem.SetParticles and
		/// fxLaunched is set; at 0 the timer is parked at -1 and the animation object is
		/// deactivated. A timeout that starts negative skips both, so particles never launch and
		/// byFx cannot report finished.
		/// </summary>
		public bool Process() {
			if (timeleft >= 0.0f) {
				timeleft -= Time.deltaTime;
				if (timeleft <= 0.100f) {
					if (particle!=null) refEnemy.myFxSystem.SetParticles(particle);
					fxLaunched = true;
				}
				if (timeleft <= 0.0f) {
					timeleft = -1.0f; 
					if (ani != null) ani.gameObject.SetActiveRecursively(false);
				} 
			}
			
			bool finish = false;
			switch(ending)
			{
			case eEnding.byTimeout:
				finish = timeleft <= 0;
				break;
			case eEnding.byAni:
				finish = isFinishAni;
				break;
			case eEnding.byFx:
				finish = isFinishParticles;
				break;
			case eEnding.byAniFx:
				finish = isFinishAni || isFinishParticles;
				break;
			}
			
			return finish;
		}
	}
	public int DescriberIndex { get { return idxDescr; } }
    public EnemyState State { get { return eState; } }
	private ISoundEntity prevStateSound;
	public eEnemyID EnemyId { 
		get{ return (eEnemyID)idxDescr; } 
	}
    public Animation ModelAnim { get { return modelAnim; } }
	/// <summary>
	/// True while a death effect is still running; StateConditions.waitModelWithParticle waits for
	/// it to turn false.
	/// </summary>
	public bool mdlWithPartcl { get { return modelWithParticle != null; } }
	private bool pauseState = false;
	public bool isPaused { get { return pauseState; } set { SetPause(value); }}
	/// <summary>
	/// Pauses animation and track movement; while isPaused is set, Execute also skips Hit.
	/// </summary>
	protected virtual void SetPause(bool isPause)
	{
		pauseState = isPause;
		ani.Pause(isPause);
		movement.PauseTrack(isPause);
	}

	/// <summary>
	/// Set once enough hits in one touch arm a super hit; UpdAction fires it when a different touch
	/// number appears.
	/// </summary>
	private bool superHitEnable = false;
	GameObject superHitMarker = null;
	
    private Animation modelAnim;	// is animation of model
	protected Renderer[] modelRenders; // is mesh renderers of the model
	private Transform rootBone;		// is bone that root of model
	public Transform RootBone { get { return rootBone; }  } 
	protected 	TouchEntityCollider myCollider;		// is collider for touch
	protected 	Transform colliderTransform;			// for sliced collider
	
	protected 	DefferedEvent rootDefferedEvent;        // event that executed in some delay
	
	protected ModelWithParticle modelWithParticle;		// set of effects
	
	public FxSystem myFxSystem;		// special fx for enemy death etc
	
	[System.NonSerialized]
	public BaseEnemy next;

#endregion	
#region Public interface
	/// <summary>
	/// Builds an enemy from describer nDescriber and returns it inactive and deactivated, or null
	/// on failure. Failures before spawnId is stored free the reserved spawn point directly; after
	/// that, destroying the GameObject leaves the release to OnDestroy. With reserveSpawn false the
	/// spawn id is "none". The name uses 1-based indices, e.g. wave 0 enemy 2 gives enemy_1_3.
	/// </summary>
	public static BaseEnemy CreateEnemyInst(int nWave, int nEnemy, int nDescriber, bool reserveSpawn)
	{
		if (EnemesManager.instance == null) return null;
		if (EnemesManager.instance.enemes == null) return null;
		if (nDescriber<0 || nDescriber>=EnemesManager.instance.enemes.Length) {
			Debug.LogWarning(Time.time+": Warning! CreateEnemy("+(eEnemyID)nDescriber+") failed: describer index ("+nDescriber+") out of range");
			return null;
		}
		EnemyPrefab.GeometryDescribe geom = EnemesManager.instance.GetGeometryDescribe(nDescriber);
		EnemyTemplateParam.BaseTemplate templ = EnemyTemplateParam.GetTemplate((eEnemyID)nDescriber);
		if (geom == null || templ == null) {
			Debug.LogWarning(Time.time+": Warning! CreateEnemy("+(eEnemyID)nDescriber+") failed: describer="+geom+", template="+templ);
			return null;
		}
		
		string spawnid = null;
		if (reserveSpawn) {
			spawnid = TrackService.instance.RandomSpawn(templ.spawnType);
			if (spawnid==null) return null;
		}	else spawnid = "none";
		
		string enemeName = "enemy_"+(nWave+1)+"_"+(nEnemy+1);
		GameObject emptyGobj = new GameObject(enemeName);
		if (emptyGobj == null) {
			TrackService.instance.FreeSpawn(spawnid);
			return null;
		}
		emptyGobj.transform.parent = EnemesManager.instance.transform;
		emptyGobj.transform.localPosition = Vector3.zero;
		
		// The concrete BaseEnemy subclass comes from the describer's GetScriptClass; InitTemplate
		// runs before movement is created, and later steps read the subclass template's hp and
		// guiOffsetY.
		BaseEnemy refinst = (BaseEnemy)emptyGobj.AddComponent(EnemesManager.instance.enemes[nDescriber].GetScriptClass());
		if (refinst == null) {
			TrackService.instance.FreeSpawn(spawnid);
			Destroy(emptyGobj);
			return null;
		}
    	refinst.idxDescr = nDescriber;
        refinst.enemyCode = EnemesManager.instance.NextEnemyCode;
		refinst.spawnId = spawnid;
		refinst.excludeEnumerationFlag = EnemesManager.instance.CurExcludeMask;
		refinst.stateFxId = -1;

		refinst.InitTemplate();
		
		refinst.movement = MovementBehaviour.CreateForEnemy(refinst);
		
		GameObject model = (geom.enemyModel==null) ? null : Instantiate(geom.enemyModel, Vector3.zero, Quaternion.identity) as GameObject;
		if (model==null) {
			Destroy(refinst.gameObject);
			return null;
		}
		model.transform.parent = refinst.movement.transform;
		EnemyTemplateParam.BaseTemplate et = refinst.GetTemplate();
		// Models flagged transparentModel get the transparent layer on their whole hierarchy
		// through GameUtils.SetLayer; other models set only the root layer here, and their skinned
		// renderers copy it below.
		if (et!=null && (et.flags & (int)EnemyTemplateParam.eTemplateFlags.transparentModel) != 0) {
			GameUtils.SetLayer(model.gameObject, EnemesManager.instance.defTransparentLayer);
		} else {
			model.layer = EnemesManager.instance.defEnemyLayer;
		}

		// Named root bone if it is found, else the model root; GetPos, the collider and the
		// super-hit marker all hang off this transform.
		if (et != null && et.rootBoneName != null) {
			refinst.rootBone = model.transform.Find(et.rootBoneName);
		}
		if (refinst.rootBone == null) {
			refinst.rootBone = model.transform;
		}
			
		refinst.myCollider = refinst.CreateCollider(geom.collider);
		if (refinst.myCollider!=null) {
			refinst.colliderTransform = refinst.myCollider.transform;
		}
		refinst.eState = EnemyState.inactive;
		refinst.stateConditions = null;
		refinst.modelRenders = null;
		refinst.modelAnim = model.GetComponent<Animation>();
		if (refinst.modelAnim != null) {
			VerCon.SetAnimationAlwaysPlaying(refinst.modelAnim);
			refinst.modelAnim.playAutomatically = false;
            refinst.modelAnim.Play();
			refinst.modelRenders = model.GetComponentsInChildren<Renderer>(true);
			SkinnedMeshRenderer[] smesh = model.GetComponentsInChildren<SkinnedMeshRenderer>();
			if (smesh != null) {
				foreach(SkinnedMeshRenderer r in smesh) {
					r.castShadows = false;
					r.receiveShadows = false;
					r.updateWhenOffscreen = true; // force animation run, even if model is invisible
				}
				if (smesh.Length > 0) {
					refinst.shaderParams = new ShaderParams();
					refinst.shaderParams.minColor = EnemesManager.instance.common.nearCol;
					refinst.shaderParams.maxColor = EnemesManager.instance.common.farCol;	
					refinst.shaderParams.maxColorDist = EnemesManager.instance.common.maxColDist;	
					refinst.shaderParams.minColorDist = EnemesManager.instance.common.minColDist;
					// Two passes: the first counts materials with a _Color property so modelMat
					// can be sized exactly, the second fills it in the same order. No such
					// material leaves modelMat null, and no skinned mesh leaves shaderParams null.
					int matcount = 0;
					foreach(SkinnedMeshRenderer r in smesh) {
						r.gameObject.layer = model.layer;
						if (r.materials!=null) {
							foreach(Material m in r.materials) {
								if (m.HasProperty("_Color")) matcount++;
							}
						}
					}
					if (matcount > 0) {
						refinst.shaderParams.modelMat = new Material[matcount];
						matcount = 0;
						foreach(SkinnedMeshRenderer r in smesh) {
							if (r.materials!=null) {
								foreach(Material m in r.materials) {
									if (m.HasProperty("_Color")) refinst.shaderParams.modelMat[matcount++] = m;
								}
							}
						}
					} else refinst.shaderParams.modelMat = null;
				} else refinst.shaderParams = null;
			}
		}
		else Debug.LogWarning(Time.time+": "+refinst+" Cant create model animation");
		
		refinst.ani = new EnemyAnimation(refinst);
		refinst.next = null;
		refinst.nextEvent = null;
		refinst.hits = new HitParams();
		// Maximum health comes from the template; HitParams.Init copies it into hp during
		// EnemyInit.
		refinst.hits.health = et.hp;
    	refinst.stateConditions = new StateConditions();
		refinst.myFxSystem = new FxSystem(refinst.movement.transform);
		// No health panel when the template's guiOffsetY is negative or the shared enemy panel is
		// hidden; guiPanel is null-checked at each use.
		if (et.guiOffsetY < 0 || GuiManager.instance.enemyGuiPanel.hide) {
			refinst.guiPanel = null;
		} else {
			refinst.guiPanel = new UIEnemyState(refinst);
		}
		refinst.rootBuff = null;
		refinst.eState = EnemyState.inactive;
        refinst.gameObject.SetActiveRecursively(false);
		
		return refinst;
	}

	/// <summary>
	/// fly and none spawn types keep the origin; inner uses the current transform position, taken
	/// back through the inverse of the camera's enemy rotation while the camera rotates; other
	/// types use the track spawn position scaled by spawnPosModifier. With a null spawnId the
	/// origin is used, and TurnToPlayer then gives the identity rotation.
	/// </summary>
	public void GetInitSpawnPosition(ref Vector3 refPos, ref Quaternion refRot) {
		EnemyTemplateParam.BaseTemplate et = GetTemplate();
		Vector3 pos = Vector3.zero;
		if (spawnId!=null) {
			switch (et.spawnType) {
			case TrackService.eSpawnType.none:
			case TrackService.eSpawnType.fly:
				break;
			case TrackService.eSpawnType.inner:
				pos = transform.position;
				if (CameraMoveControl.instance.CamIsRotation) pos = Quaternion.Inverse(CameraMoveControl.instance.GetEnemyRotation()) * pos;
				break;
			default:
				pos = TrackService.instance.GetSpawnPos(spawnId)*GetTemplate().spawnPosModifier;
				break;
			}
		}
		refPos = pos;
		refRot = TurnToPlayer(pos);
	}
	
        // called after some initialization and call from EnemesManager
    public virtual void EnemyInit(Vector3 initDir) {
		// Order matters: the spawn position is set before the spawn distance is measured,
		// conditions are bound to this enemy before ChangeState can poll them, and hp is filled
		// before the init state starts.
		movement.SetSpawnPosition();
		spawnFromPlayerDistance = GetPlayerDistance();
		stateConditions.Init(this);
		hits.Init();
		ChangeState(EnemyState.init);
		if (EnemesManager.instance)
			EnemesManager.instance.RegistryEnemy(this);
	}
	
        // release before delete
    protected virtual void OnDestroy() {
		// Also runs when CreateEnemyInst destroys a half-built enemy, releasing its reserved spawn
		// point.
		FreeSpawnPoint();
		if (EnemesManager.instance != null)
			EnemesManager.instance.UnregistryEnemy(this);
        BaseItem.ReleaseList(ref rootItem);
	}
	
	private void FreeSpawnPoint()
	{
		if (spawnId != null)
		{
			if (TrackService.instance != null)
				TrackService.instance.FreeSpawn(spawnId);
			spawnId = null;
		}
	}
		
   // initialize template for scripts that linked to Describer table
	protected virtual void InitTemplate() {}

	/// <summary>
	/// The base returns null while many methods dereference the result, so each concrete enemy
	/// class needs to override it.
	/// </summary>
	public virtual EnemyTemplateParam.BaseTemplate GetTemplate() {
		return null;
	}

	// update action starting after call UpdAdvanced 
    public virtual void UpdMoving()
	{
		// The fatality model is removed once its break animation has stopped.
		if (refAlterAni != null && !refAlterAni.isPlaying) {
			Destroy(refAlterAni.gameObject);
			refAlterAni = null;
		}
										// reset hit effect time
		if (hitEffectTimeout >= 0.0f) hitEffectTimeout -= Time.deltaTime;
		
		movement.Moving();
		hits.Update();
		ani.Update();
		// Conditions are checked before modelWithParticle is processed, so waitModelWithParticle
		// sees the effect as it stood at the start of this frame.
		if (stateConditions.Check()) ChangeState(SwitchToNextState());
		if (modelWithParticle != null && modelWithParticle.Process()) modelWithParticle = null;

		switch(eState)
		{
		case EnemyState.death:
			// The base GotoState sets no condition for death, so this block is what leaves it:
			// once the death effect is gone or its time limit reached, the model is hidden, drops
			// and bone effects are made and deathContinue starts. The wait flags are set after
			// ChangeState because ChangeState resets conditions; deathContinue then moves to
			// destroy when effects, animation and the death effect have ended.
			if (modelWithParticle == null || modelWithParticle.isTimeout)
			{
				HideModel(true);
				
				CreateBonusDrop();
				CreateDeathFxModel();
				ChangeState(EnemyState.deathContinue);
				stateConditions.waitFxEnding = true;
				stateConditions.waitAnim = true;
				stateConditions.waitModelWithParticle = true;
				
				DoAfterDeath();
			}
			break;
		}
				
		if (guiPanel != null) guiPanel.Update();

		if (rootBuff != null) ListEntity.UpdateAll(rootBuff);
	}
	
	public virtual void DoAfterDeath()
	{
	}
	
	protected virtual void CreateDeathFxModel()
	{
		// The bone effect is skipped only for fatality kills on templates flagged
		// hideBoneByFatality.
		if (killType != GameStats.eKillType.fatality || (GetTemplate().flags & (int)EnemyTemplateParam.eTemplateFlags.hideBoneByFatality) == 0)
		{
			myFxSystem.SetModel(EnemesManager.instance.enemes[idxDescr].geometry.boneFxAnim);
			myFxSystem.SetModelAlphaBlending();
		}
	}
	
        // event update entry point
    public virtual void UpdAction() {
		UpdateInnerSpawn();
		// rootDefferedEvent call need after UpdMoving, because possibility of changing state in it
		if (rootDefferedEvent != null) DefferedEvent.Update(ref rootDefferedEvent);  
		
		// An armed super hit is dropped without damage if the enemy is already dead; otherwise it
		// fires as soon as TouchController reports a different touch number, dealing
		// superHitDamage, scaled by 0.3 while the dark screen is fully darkened. The marker
		// follows the enemy while armed and is destroyed when disarmed.
		if(superHitEnable)
		{
			if(hits.Hp <= 0)
			{
				superHitEnable = false;
			}
			else if(TouchController.instance.TouchNumber != touchNumberForSuperHit)
			{
				superHitEnable = false;
				Vector3 fxPos = GetPos();
				fxPos.y = 0;
				EffectManager.instance.CreateEffect(EffectManager.instance.fxPowerHit, fxPos, Vector3.forward);
				MakeExternDamage(PlayerController.instance.superHitDamage * (TouchController.instance.darkScreen.IsMaxDarken ? 0.3f :1), GameStats.eKillType.sliceCharge, 0);
			}
			
			if(superHitEnable)
			{
				UpdateHitMarkerPos();
			}
			else if(superHitMarker != null)
			{
				Destroy(superHitMarker);
				superHitMarker = null;
			}
		}					
	}
	
	public virtual void UpdLate()
	{
		// The first frame records the starting position; afterwards animMovingOffset is the total
		// displacement since then, applied in ExitFromState.
		if (doAnimMoving) {
			if (takeFirstAnimMoving) {
				animMovingPos = GetPos();
				takeFirstAnimMoving = false;
			}
			animMovingOffset = GetPos() - animMovingPos;
		}			
		movement.MovingLate();
	}
	
	/// <summary>
	/// Called on entering a state whose animation moves the enemy; the collected offset is consumed
	/// when that state is left.
	/// </summary>
	protected void TakeMoveFromAni() {	// function take moving of enemy from animation
		doAnimMoving = true;
		takeFirstAnimMoving = true;
		animMovingOffset = Vector3.zero;
	}

        // Interface of BaseEvent
    public override void Execute(eBaseEventType etype, string param) {
		switch(etype) {
		case eBaseEventType.hit:
			// Any non-null param marks the hit as a tap; a paused enemy takes no damage, but the
			// base event handling still runs.
			hits.lastHitIsTap = (param != null);
			if (!isPaused) Hit();
			break;
		}
		base.Execute(etype, param);
	}


        // handle state changing
    public void ChangeState(EnemyState newState) {
		// Steps run in order: ExitFromState may veto; ResetConditions clears old conditions so
		// GotoState and ExecuteForState can set new ones; the animation from GetAnimNameForState
		// starts; eState is written last. forceReseting re-enters the current state: in pain,
		// newState becomes pain and eState forceReseting, so the inequality holds and
		// ExitFromState sees forceReseting as the old state.
		if (newState == EnemyState.none) return; // skip state change when new state equal none
		if (newState == EnemyState.forceReseting) {
			newState = eState;
			eState = EnemyState.forceReseting;
		}
		if (newState != eState && ExitFromState(eState, newState)) {
			stateConditions.ResetConditions();
			GotoState(newState);
    		ani.StartAnimation(GetAnimNameForState(newState));
			GetTemplate().ExecuteForState(newState, this);
			eState = newState;
		}
	}		
	
	private GameObject GetDeathFx()
	{
		return EnemesManager.instance.enemes[idxDescr].geometry.deathFx;
	}
	
	/// <summary>
	/// True only for templates with more than 1 hp entering belch, standing, coming, attackPrepare,
	/// specialBorn or attack; nesferatu never qualifies, and pinhead is excluded for attack.
	/// </summary>
	private bool CanTutorLaunch(EnemyState toState) {
		if (EnemyId == eEnemyID.nesferatu) return false;
		bool res = false;
		if (GetTemplate().hp > 1.0f)
			switch(toState) {
			case EnemyState.belch:
			case EnemyState.standing:
			case EnemyState.coming:
			case EnemyState.attackPrepare:
			case EnemyState.specialBorn:
				res = true;
				break;
			case EnemyState.attack:
				if (EnemyId != eEnemyID.pinhead) res = true; 
				break;
			}
		return res;
	}

        // default procedure for new state
    protected virtual void GotoState(EnemyState newState) {
		switch(newState) {
		case EnemyState.inactive:
			movement.StopMovement();
			gameObject.SetActiveRecursively(false);
			break;
		case EnemyState.init:
			movement.StopMovement();
			// A zero timeout makes the next Check pass, so init lasts one frame before
			// SwitchToNextState moves to born.
			stateConditions.timeout = 0.0f;
			GameStats.instance.EnemyCreate(this);
			break;
		case EnemyState.born:
		case EnemyState.belchSit:
		case EnemyState.belch:
		case EnemyState.standup:
		case EnemyState.pain:
		case EnemyState.alarm:
			stateConditions.waitAnim = true;
			break;
		case EnemyState.standing:
			movement.StopMovement();
			stateConditions.waitAnim = true;
			break;
		case EnemyState.death:
			// hp is forced to 0 so the enemy ignores further hits and external damage. A fatality
			// with a replacement model uses its break clip and limit 0.1, so the UpdMoving death
			// block waits for that clip or for the effect to finish; otherwise the negative limit
			// makes isTimeout true at once and the block runs on the next UpdMoving.
			hits.Hp = 0.0f;
			movement.StopMovement();
			
			if (killType == GameStats.eKillType.fatality && refAlterAni != null)
			{
				modelWithParticle = new ModelWithParticle(this, ModelWithParticle.eEnding.byAniFx, refAlterAni, GetTemplate().fatalityFxPrefab, refAlterAni["break"].length, 0.1f);
			}
			else
			{
				modelWithParticle = new ModelWithParticle(this, ModelWithParticle.eEnding.byAniFx, modelAnim, GetDeathFx(), GetTemplate().deathHideTimeout, -1);
			}
			
			PlayerController.instance.KillEnemy(this, killType);
			break;
		case EnemyState.coming:
			if (FatalityMarker.NeedFatalityHit(this)) {
				TouchController.instance.CreateFatalityMark(this);	
			}
			break;
		case EnemyState.comingInBlock:
		case EnemyState.gotoSpawn:
		case EnemyState.ambush:
		case EnemyState.hide:
		case EnemyState.spellCast:
		case EnemyState.startrun:
		case EnemyState.kick:
		case EnemyState.parry:
		case EnemyState.attackPrepare:
		case EnemyState.attack:	
		case EnemyState.attackAlt:
		case EnemyState.attackPause:
		case EnemyState.stun:
		case EnemyState.unblock:
		case EnemyState.block:
			break;
		case EnemyState.disappear:
			// Hides the model and then waits for FxSystem to report stopped before destroy.
			stateConditions.waitFxEnding = true;
			HideModel(true);
			break;
		case EnemyState.destroy:
			FreeSpawnPoint();
			// Destroy lasts one frame: the zero timeout passes on the next Check and
			// SwitchToNextState removes the object.
			stateConditions.timeout = 0.0f;	
			break;
		case EnemyState.deathContinue:
			FreeSpawnPoint();
			// The spawn point is released here, before the object is destroyed, so the track can
			// reuse it while death effects finish.
			if (modelAnim!=null) modelAnim.Stop();
			break;
		case EnemyState.specialBorn:
		case EnemyState.hidePrepare:
		case EnemyState.deathPrepare:
			break;
		default:
			Debug.LogWarning(Time.time+": Warning! Unknown enemy state "+newState);
			break;
		}
	}
	
        // default condition processing
    protected virtual bool ExitFromState(EnemyState oldState, EnemyState newState) {
		// Applies the animation-driven offset: for non-inner spawns only its part along the
		// horizontal direction towards the origin is kept, e.g. at (10,0,0) an offset (-2,0,1)
		// becomes (-2,0,0). Offsets with squared length 0.2 or less are dropped. The collider is
		// put back at its describer offset afterwards.
		if (doAnimMoving) {
			doAnimMoving = false;
			ani.ConfigNextAnimation(EnemyAnimation.eConfigFlag.skipBlending, 0.0f);
			if (animMovingOffset.sqrMagnitude > 0.2f) {
				if (GetTemplate().spawnType != TrackService.eSpawnType.inner)
				{
					Vector3 normdir = -GetPos();
					normdir.y = 0.0f;
					normdir.Normalize();
					animMovingOffset = Vector3.Dot(normdir, animMovingOffset) * normdir;
				}
				movement.MoveOffset(animMovingOffset);
				if (newState == EnemyState.death) {
					// Rewinds and samples the model animation so its pose returns to the clip
					// start once its displacement has been moved into movement.
					modelAnim.Rewind();
					modelAnim.Sample();
				}
			}
			EnemyPrefab.GeometryDescribe geom = EnemesManager.instance.enemes[idxDescr].geometry;
			colliderTransform.localPosition = geom.collider.offset;
		}	
		
		// Deferred events and pending inner spawns belong to the state being left and are
		// discarded on every transition, even a forced re-entry.
		if (rootDefferedEvent != null) DefferedEvent.DeleteEvents(ref rootDefferedEvent);
		if (innerSpawn != null)
		{
			innerSpawn = null;
		}
		
		switch(oldState) {
		case EnemyState.inactive:
			break;
		case EnemyState.init:
			// Leaving init is where the object becomes active; CreateEnemyInst left it
			// deactivated.
			gameObject.SetActiveRecursively(true);
			if (modelAnim != null) {
				// force update textures 
				modelAnim.enabled = false; modelAnim.enabled = true;
			}
			break;
		case EnemyState.coming:
			// Movement that is not on a track is stopped when walking ends; track movement goes
			// on.
			if (!movement.IsTrack()) movement.StopMovement();
			break;
		case EnemyState.death:
			break;
		}
		
		return true;
	}
	
	// create preset of bonus for death
	public void CreateBonusDrop() {
		// dropChance is a percentage: 25 gives a life bonus on about a quarter of deaths.
		if (Random.Range(0.0f,100.0f) < GetTemplate().dropChance ) BaseBonus.CreateBonus(BaseBonus.eBonus.life, GetPos(), 1);
		if (MagicManager.instance.HaveMagicDrop()) BaseBonus.CreateBonus(BaseBonus.eBonus.magic, GetPos(), -1);

		int moneyAmount = GetTemplate().dropMoney.GetRandom();
		if (moneyAmount > 0) {
			int idx = UpgradeService.instance.GetItemQuantity("bb");
			// Cluster chance is indexed by the owned quantity of upgrade item "bb": quantity 2
			// reads clasterDropChance[1], while 0 or a quantity beyond the table gives no chance.
			// It is rolled only when money drops.
			float chance = (idx>0 && idx<=UpgradeService.instance.clasterDropChance.Length) ? UpgradeService.instance.clasterDropChance[idx-1] : 0.0f;
			if (chance > 0.0f && GameUtils.ChanceIsSucessfull(chance))
				BaseBonus.CreateBonus(BaseBonus.eBonus.claster, GetPos(), 1);
		}
		// One money bonus is created per unit of the rolled amount.
		while (moneyAmount > 0) {
			BaseBonus.CreateBonus(BaseBonus.eBonus.money, GetPos(), 1);
			moneyAmount --;
		}
	}

        // check can switch between states, after every frame 
    protected virtual EnemyState SwitchToNextState() {
		// Default successor for each state once its conditions pass; none means stay. States not
		// listed, such as standing or block, have no default successor here.
		EnemyState newState = EnemyState.none;
		switch(eState) {
		case EnemyState.init: newState = EnemyState.born; break;
		case EnemyState.born: newState = EnemyState.coming; break;
		case EnemyState.coming: 	newState = EnemyState.attack; break;
		case EnemyState.pain: newState = EnemyState.coming; break;
		case EnemyState.death: newState = EnemyState.destroy; break;
		case EnemyState.kick: newState = EnemyState.coming; break;
		case EnemyState.alarm: newState = EnemyState.attack; break;
		case EnemyState.attack: newState = EnemyState.disappear; break;
		case EnemyState.disappear: newState = EnemyState.destroy; break;
		// Destroy is carried out by Unity at the end of the frame, so ChangeState still completes
		// the move to inactive.
		case EnemyState.destroy: newState = EnemyState.inactive; RemoveEnemy(); break; // can't send event to stopped object
		case EnemyState.deathContinue: newState = EnemyState.destroy; break;
		case EnemyState.specialBorn: newState = EnemyState.born; break;
		case EnemyState.deathPrepare: newState = EnemyState.death; break;
		}
		return newState;
	}

        // date of animation
    protected virtual string GetAnimNameForState(EnemyState st) {
		// States without an entry return null; death gets its clip only when the model has one.
		string animName = null;
		switch(st) {
		// common
		case EnemyState.born: animName = "born"; break; // big ljanor
		case EnemyState.belchSit: animName = "belchSit"; break;	// nefrat
		case EnemyState.standup: animName = "standup"; break; // nefrat
		case EnemyState.belch: animName = "belch"; break;	// nefrat
		case EnemyState.startrun: animName = "startrun"; break;	// nefrat
		case EnemyState.coming: animName = "walk"; break;
		case EnemyState.standing: animName = "stand"; break;
		case EnemyState.block: animName = "block"; break;
		case EnemyState.unblock: animName = "unblock"; break;
		case EnemyState.comingInBlock: animName = "walk_block"; break;
		case EnemyState.alarm: animName = "alarm"; break;
		case EnemyState.attack: animName = "attack"; break;
		case EnemyState.parry: animName = "parry"; break;
		case EnemyState.hide: animName = "hide"; break;
		case EnemyState.pain: animName = "pain"; break;
		case EnemyState.death: {
			if (ani.IsHaveAni("death")) animName = "death"; }
			break;
		}
		return animName;
	}
	
	private void RemoveEnemy() {
		Destroy(gameObject);
	}
	
	public virtual bool IsVulnerability() { 
		if (hits.Hp <= 0.0f) return false;
		if (rootBuff!=null && BaseBuff.IsHaveBuff(BaseBuff.EBuffId.shield, (BaseBuff)rootBuff)) return false;
		return true;
    }
	protected void Hit() {
		if (IsVulnerability())
		{
			// killType is recorded before damage so GotoState(death) and
			// PlayerController.KillEnemy see how the enemy died; a charged slice outranks a
			// critical.
			if(PlayerController.instance.slicePower.SliceIsPower)
			{
				killType = GameStats.eKillType.sliceCharge;
			}
			else if(PlayerController.instance.lastHitIsCritical)
			{
				killType = GameStats.eKillType.sliceCrit;
			}
			else
			{
				killType = GameStats.eKillType.slice;
			}
			
			// A zero multiplier (dead, inactive, ambush, block) ignores the hit entirely. In
			// standing or coming every hit leads to pain or death; in pain a new hit needs the
			// pain cooldown to be over; in other states damage is applied, but only a lethal hit
			// changes the state.
			float hitMul = GetHitMulByState(eState);
			if (hitMul != 0) {
				EnemyState res = EnemyState.none;
				switch(eState) {
				case EnemyState.standing:
				case EnemyState.coming:
					if (HitWithEffect(hitMul)) res = EnemyState.death;
					else res = EnemyState.pain;
					break;
				case EnemyState.pain:
					if (hits.CheckHit()) {
						if (HitWithEffect(hitMul)) res = EnemyState.death;
						else res = EnemyState.pain;
					}
					break;
				case EnemyState.startrun:
				case EnemyState.comingInBlock:
				case EnemyState.gotoSpawn:
				default:
					if (HitWithEffect(hitMul)) res = EnemyState.death;
					break;
				}
				MakePain(res);
				TouchController.instance.lastTapEnemy = this;
			}
		}
	}
	
	protected virtual float GetHitMulByState(EnemyState st)
	{
		float res = 1;
		switch(st)
		{
		case EnemyState.death:
		case EnemyState.disappear:
		case EnemyState.destroy:
		case EnemyState.deathContinue:
		case EnemyState.deathPrepare:
		case EnemyState.inactive:
		case EnemyState.ambush:
		case EnemyState.block:
			res = 0;
			break;
		}
		return res;
	}
	
	public virtual void MakePain(EnemyState painState) {
		if (painState != EnemyState.none) {
			// Marking eState as forceReseting lets a second pain restart the pain state, its
			// animation and its conditions.
			if (painState == eState) eState = EnemyState.forceReseting;
			ChangeState(painState);
		}
	}
	
			// hit with play effect on touch point, return true - if enemy dead
	bool HitWithEffect(float hitPower) {
		// Stores the enemy position as the player's last hit point before damage; the health panel
		// is marked for refresh after.
		PlayerController.instance.lastHitPos = GetPos();
		bool res = hits.MakeHit(hitPower);
		PlayHitEffect();
		if (guiPanel!=null) guiPanel.MarkToUpdate();
		return res;
	}
	
	// compute position for launch hit effect
	protected Vector3 GetHitPoint(ref Vector3 slideDir) {
		// Projects the enemy position onto the slide line through the last touch point, both taken
		// at the camera-to-enemy distance less the collider size. Example: touch (0,0,0), slide
		// (1,0,0), enemy (3,2,0) give proj 3 and hit point (3,0,0). The slide direction is handed
		// back through slideDir.
		EnemyPrefab.GeometryDescribe geom = EnemesManager.instance.enemes[idxDescr].geometry;
		
		Vector3 enemyPos = GetPos();
        float colliderDist = (enemyPos - ExorcCamera.instance.transform.position).magnitude - geom.collider.size;
		
		Vector3 dirSlide = TouchController.instance.GetSlideDirection(colliderDist);
		Vector3 touchPos = TouchController.instance.GetLastPoint(colliderDist);
		
		Vector3 diffPos = enemyPos - touchPos;
		float proj = Vector3.Dot(diffPos, dirSlide);
		slideDir = dirSlide;
		return touchPos + dirSlide*proj;
	}
	
	protected virtual void HitEffectOnPos(Vector3 effectPos, EffectManager.eEffectId effectId) {
		EffectManager.instance.CreateEffect(effectId, effectPos, Vector3.forward);
	}

	private void LaunchSuperHitMarker()
	{
		superHitEnable = true;
		if (superHitMarker == null)
		{
			superHitMarker = Instantiate(PlayerController.instance.superHitMarkerPrefab) as GameObject;
			if (superHitMarker != null)
			{
				GameUtils.SetLayer(superHitMarker, 1);
				
				hitMarkerOffset = Vector3.zero;
				float guiOffsetY = GetTemplate().guiOffsetY;
				// Marker height above the enemy: 250 when guiOffsetY is -1000 or less, otherwise
				// guiOffsetY + 100, e.g. 50 gives 150.
				if (guiOffsetY <= -1000)
				{
					hitMarkerOffset.y += 250;
				}
				else
				{
					hitMarkerOffset.y += guiOffsetY + 100;	
				}
				
				// Parented to the root bone, yet UpdateHitMarkerPos still sets world position and
				// rotation each frame.
				superHitMarker.transform.parent = RootBone;	
				superHitMarker.transform.localScale = PlayerController.instance.superHitMarkerSize;
				UpdateHitMarkerPos();
			}
		}
	}
	
	private Vector3 hitMarkerOffset = Vector3.zero;
	private void UpdateHitMarkerPos()
	{
		Vector3 markerPos = GetPos() + hitMarkerOffset;		
		// Turned towards the camera through GameUtils.GetRotateToCamera; called from UpdAction on
		// each frame while the super hit is armed.
		Quaternion markerRot = GameUtils.GetRotateToCamera(markerPos, false, false);
		
		superHitMarker.transform.rotation = markerRot;
		superHitMarker.transform.position = markerPos;
	}
	
        // procedure for Hit event - launch effect on screen
    protected void PlayHitEffect() {
		if (hits.Hp > 0.0f)
		{	// enemy not death - simple hit 
			Vector3 slideDir = Vector3.right;
			Vector3 hitPoint = GetHitPoint(ref slideDir);

			bool drawHitEffect = true;
			// Skipped only when the hit is both close to the previous effect and inside the
			// cooldown.
			if ((hitPoint-prevHitPos).sqrMagnitude < hitEffectMinDistSqr && hitEffectTimeout > 0.0f) {
				drawHitEffect = false;	// skip effect
			}
			if (drawHitEffect) {
				hitEffectTimeout = EffectManager.instance.enemyHitCooldown;
				prevHitPos = hitPoint;
				// Effect priority: tap or small, replaced by critical when HitPower exceeds 1,
				// replaced by powerHit during a charged slice. A change of effect type clears the
				// cooldown just set, so the next hit is not throttled.
				EffectManager.eEffectId eff = hits.lastHitIsTap ? EffectManager.eEffectId.hitTap : EffectManager.eEffectId.hitSmall;
				if (PlayerController.instance.HitPower > 1.0f) eff = EffectManager.eEffectId.hitCrit;
				
				if(PlayerController.instance.slicePower.SliceIsPower)
				{
					eff = EffectManager.eEffectId.powerHit;
				}
				
				if (prevHitEffect!=eff) hitEffectTimeout = -1.0f; // force 
				prevHitEffect = eff;
				if (eff == EffectManager.eEffectId.hitCrit) EffectManager.instance.CreateEffect(EffectManager.instance.fxCriticalPostFx, GetPos(), Vector3.forward);
				HitEffectOnPos(hitPoint, eff);
				Vector3 uPos = GetPos();
				LightManager.EnemyPainLight(uPos 
					- uPos.normalized * GetTemplate().painLightOffset);
			}
			GameStats.instance.EnemyHit(this, false);
			if (PlayerController.instance.isTapGiveGem && hits.lastHitIsTap && hits.Hp > 0.0f) {
				BaseBonus.CreateBonus(BaseBonus.eBonus.money, GetPos(), 1);
			}
			
			if(PlayerController.instance.slicePower.ChargeEnable)
			{
				if(!superHitEnable)
				{
					// The first hit of a touch loads the count from the player, later hits of the
					// same touch count down, and the marker appears at 0. With a count of 3 the
					// fourth hit within one touch arms it.
					if(TouchController.instance.TouchNumber == touchNumberForSuperHit)
					{
						hitCountForSuperHit--;
					}
					else
					{
						hitCountForSuperHit = PlayerController.instance.hitCountForSuperHit;
						touchNumberForSuperHit = TouchController.instance.TouchNumber;
					}
					
					if(hitCountForSuperHit <= 0)
					{
						LaunchSuperHitMarker();
					}
				}
			}
		} else {
			// enemy death
			bool isCritical = hits.lastHitIsCritical || PlayerController.instance.CriticalHit;  // because glow is changed by slice power
			// Killing blow: combo FX and stats, a destroy effect at the hit point when HitPower
			// exceeds 1, and a tap mark for taps.
			ComboSystem.instance.LaunchComboFx(GetPos(), isCritical);
			GameStats.instance.EnemyHit(this, true);
			if (PlayerController.instance.HitPower > 1.0f) {
				Vector3 slideDir = Vector3.right;
				Vector3 effPos = GetHitPoint(ref slideDir);
				if(PlayerController.instance.slicePower.SliceIsPower)
				{
					EffectManager.instance.CreateEffect(EffectManager.eEffectId.powerDestroy, effPos, Vector3.forward);	
				}
				else
				{
					EffectManager.instance.CreateEffect(EffectManager.eEffectId.criticalDestroy, effPos, Vector3.forward);					
				}
			}

			if (hits.lastHitIsTap) {
				Vector3 slideDir = Vector3.right;
				HitEffectOnPos(GetHitPoint(ref slideDir), EffectManager.eEffectId.hitTap);
			}
		}
		// The hit sound plays for every hit, lethal or not.
		SoundSystem.instance.PlaySound(SoundSystem.SoundScheme.hit);
	}
    // services methods
    public Vector3 GetPos() {
        // Position of the root bone, not of the GameObject; distances, effects and drops are
        // placed from it.
        return rootBone.position;
    }
	
	public Quaternion GetRotate() {
		return movement.CurRotate;
	}
    /// <summary>
    /// Horizontal distance from the origin: (3,5,4) gives 5.
    /// </summary>
    public float GetPlayerDistance() {
        Vector3 dir = GetPos();
        dir.y = 0.0f;
        return dir.magnitude;
    }
	
	// spawn point for inner enemies
	public virtual Transform GetInnerSpawnBone() {
		return null;
	}

	/// <summary>
	/// Target distance after a throw, capped at the distance recorded in EnemyInit: at 8 with throw
	/// 5 and spawn distance 10 it returns 10.
	/// </summary>
	protected float CalculateThrowDistance(float throwDist) {
		float distDest = GetPlayerDistance() + throwDist;
		if (distDest > spawnFromPlayerDistance) {
	 					// don`t warp behind the player
			distDest = spawnFromPlayerDistance;
		}
		return distDest;
	}
	
	/// <summary>
	/// Toggles renderers, linked items and the health panel; the collider is left as it is.
	/// </summary>
	protected virtual void HideModel(bool isHide) {
    	if (modelRenders!=null) {
    		foreach(Renderer r in modelRenders) r.enabled = !isHide;
    	}
        if (rootItem != null) {
            for (BaseItem itm = rootItem; itm != null; itm = itm.next)
                itm.Hide(isHide);
        }
		if (guiPanel != null) guiPanel.Visible = !isHide; 
	}

    public virtual void ThrowOut() {		// throw another attacker
		// Inner-spawned enemies and templates with hp below 5 die outright; others enter kick,
		// which by default leads back to coming.
		if (GetTemplate().spawnType==TrackService.eSpawnType.inner || GetTemplate().hp < 5) {
			ChangeState(EnemyState.death);
		} else {
			ChangeState(EnemyState.kick);
		}
    }
	
	public static BaseEnemy FindEnemyByIdAndState(BaseEnemy findFrom, eEnemyID findId, EnemyState findState) {


        // undefined (-1) matches any describer and none any state; the first match along the
        // next-linked list is returned, starting from findFrom or the manager's enemyRoot.
        int idx = (int)findId;
		if (findFrom == null) {
			findFrom = EnemesManager.instance.enemyRoot;
		}
		for(BaseEnemy p=findFrom; p!=null; p=p.next) {
			if (idx!=-1 && p.DescriberIndex != idx) continue;
			if (findState != EnemyState.none && p.eState != findState) continue;
			return p;
		}
		return null;
	}
				// create collider by params
	public TouchEntityCollider CreateCollider(EnemyPrefab.GeometryDescribe.ColliderDescr descr) {
		// hitEvent points back at this enemy, so touches on the collider reach Execute. The
		// collider is parented to rootBone, which has to be set first, as CreateEnemyInst does.
		TouchEntityCollider res = Instantiate(descr.prefab) as TouchEntityCollider;
		if (res!=null) {
			res.transform.parent = rootBone;
			res.hitEvent = this;
			res.transform.localRotation = Quaternion.identity;
			res.transform.localPosition = descr.offset;
			res.SetSize(descr.size);
		} else {
			Debug.LogWarning(Time.time+": Cant create collider for enemy "+this);
		}
		return res;
	}
	
	public virtual Quaternion TurnToPlayer(Vector3 pos) {
		// Horizontal look direction towards the origin; at the origin itself identity is returned,
		// since LookRotation needs a non-zero vector.
		Vector3 dir = -pos;
		dir.y = 0.0f;
		return (dir.sqrMagnitude > 0.0f) ? Quaternion.LookRotation(dir, Vector3.up) : Quaternion.identity;
	}
	
	public virtual void SetSpecialParam(ESpecParamId paramId, string paramValue) {
		switch(paramId)
		{
		case ESpecParamId.health:
			// Parsed with the invariant culture, so "12.5" reads the same on any locale; text that
			// is not a number makes float.Parse throw. Hp is refilled to the new maximum.
			hits.health = float.Parse(paramValue, System.Globalization.CultureInfo.InvariantCulture);
			hits.Hp = hits.health;
			break;
		}
	}
	
	public Animation CreateTieAnimModel(GameObject modelPrefab, string tieBoneName, Vector3 offset) {
		if (modelPrefab==null) return null;
		GameObject modelObj = Instantiate(modelPrefab) as GameObject;
		Animation modelAni = modelObj.animation;
		if (modelAni==null) {
			Debug.LogWarning(Time.time+": Warning! Model prefab "+modelPrefab+" have not animation.");
			Destroy(modelObj);
			return null;
		}
		// Ties to the named bone of the model, or to the model root when tieBoneName is null; a
		// missing bone is logged and leaves the parent null, which puts the model at the scene
		// root.
		Transform parentBone = (tieBoneName != null) ? GameUtils.FindBoneWithName(ModelAnim.transform, tieBoneName) : ModelAnim.transform;
		if (parentBone == null) Debug.LogWarning(Time.time+": Warning! Enemy "+this+" have not bone with name "+tieBoneName);
		modelAni.transform.parent = parentBone;
		modelAni.transform.localRotation = Quaternion.identity;
		modelAni.transform.localPosition = offset;
		SkinnedMeshRenderer[] smesh = modelAni.GetComponentsInChildren<SkinnedMeshRenderer>();
		if (smesh != null && smesh.Length > 0) {
			foreach(SkinnedMeshRenderer r in smesh) {
				r.updateWhenOffscreen = true; // force animation run, even if model is invisible
			}
		}
		modelAni.cullingType = AnimationCullingType.AlwaysAnimate;
		modelAni.enabled = false;
		modelAni.enabled = true;
		return modelAni;
	}
	
	public virtual void MakeExternDamage(float damage, GameStats.eKillType typeOfKill, int subtypeOfKill) {
		// Bypasses IsVulnerability and the state multiplier, so only a dead enemy is immune.
		// Example: hp 3 and damage 5 clamp to 0 and enter death; hp 8 leaves 3 and re-enters pain.
		if (hits.Hp <= 0.0f) return;
		killType = typeOfKill;
		killSubType = subtypeOfKill;
		if ((hits.Hp -= damage) <= 0.0f) {
			hits.Hp = 0.0f;
			ChangeState(EnemyState.death);
		} else {
			MakePain(EnemyState.pain);
		}		
	}
	
	public bool IsAlive() {
		// Only death, disappear, destroy and deathContinue count as dead; deathPrepare, inactive
		// and init still count as alive.
		bool res = true;
		switch(eState) {
		case EnemyState.death:
		case EnemyState.disappear:
		case EnemyState.destroy:
		case EnemyState.deathContinue:
			res = false;
			break;
		}
		return res;
	}
	
	public void SetBuff(BaseBuff.EBuffId buffId) {
		switch(buffId)
		{
		case BaseBuff.EBuffId.liveUp:
			// Scales maximum and current health together so their ratio is kept: multiplier 2
			// turns 4 of 10 into 8 of 20. ResetBuff divides by the same factor, so the factor has
			// to be unchanged between the two calls.
			hits.health *= BuffManager.instance.buffLiveUp.hpMultiply;
			hits.Hp *= BuffManager.instance.buffLiveUp.hpMultiply;
			break;
		}
	}
	
	public void ResetBuff(BaseBuff.EBuffId buffId) {
		switch(buffId)
		{
		case BaseBuff.EBuffId.liveUp:
			hits.health /= BuffManager.instance.buffLiveUp.hpMultiply;
			hits.Hp /= BuffManager.instance.buffLiveUp.hpMultiply;
			break;
		}
	}
	
	public virtual bool IsMagicResist {
		get {
			return false;
		}
	}
	
	public void SetStateSound(SoundSystem.SoundDescr sndDescr) {
		// One state sound per enemy: starting a new one removes the previous.
		if (prevStateSound != null) SoundSystem.instance.RemoveSound(prevStateSound);
		prevStateSound = SoundSystem.instance.PlaySound(sndDescr);
	}
	
	public virtual void ExecuteFatality() {
		// With a fatality model, it takes the hidden enemy model's place and plays break, and
		// GotoState(death) times the death effect on that clip. Without one this is a plain kill
		// tagged fatality. hp and killType are set before ChangeState so GotoState sees them.
		if (GetTemplate().fatalityModelPrefab != null)
		{
			Animation anim = (Animation)Instantiate(GetTemplate().fatalityModelPrefab);
			if (anim != null)
			{
				anim.transform.rotation = ModelAnim.transform.rotation;
				anim.transform.position = ModelAnim.transform.position;
				anim.transform.parent = ModelAnim.transform.parent;
				HideModel(true);
				anim.Play("break");
				refAlterAni = anim;
			}
			
			if (GetTemplate().fatalitySound.clip != null)
			{
				SoundSystem.instance.PlaySound(GetTemplate().fatalitySound);
			}
		}
		hits.Hp = 0; killType = GameStats.eKillType.fatality;
		ChangeState(EnemyState.death);
		
	}
#endregion

    public Vector2 AutoTapPos
    {
        get
        {
             // Screen point of the collider from the default camera; the depth component is
             // dropped by the conversion to Vector2.
             return ExorcCamera.instance.refDefaultCamera.WorldToScreenPoint(colliderTransform.position);
        }
    }

	public Vector3 colliderCenter
	{
		get { return colliderTransform.position; }
	}
}
