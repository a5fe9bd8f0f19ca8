/*
 * Spawns particle-effect prefabs and keeps them in a singly linked list headed by rootFx. Update
 * destroys each one when its timeout runs out or its particle system stops. Callers get an integer
 * id from CreateEffect and pass it to the lookup methods. The same component drives explosions in
 * the rootExplosion list, which damage enemies inside a growing radius. Awake sets the static
 * instance, so it must have run before other scripts call in.
 */
using UnityEngine;

public class EffectManager : MonoBehaviour
{
	public enum eEffectId
	{
		none,
		hitSmall,
		hitCrit,
		takeBonus,
		spellThunder,
		enemyExplode,
		powerDestroy,
		powerHit,
		criticalDestroy,
		hitTap,
	}

	/// <summary>
	/// Inspector-set description: a timeout of -1, the default, means the effect lives until its
	/// particle system finishes, and a delay above zero keeps the object inactive for that long.
	/// </summary>
	[System.Serializable]
	public class FxDescribe
	{
		public GameObject prefab;
		public float delay;
		public float timeout = -1;
	}
		
	/// <summary>
	/// Bookkeeping node for one live effect; delay counts down, and timeout either counts down or
	/// stays negative to mean "wait for the particles".
	/// </summary>
	private class EffectEntity
	{
		public GameObject go;
		public ParticleSystem sys;
		public float timeout;
		public int id;
		public float delay;
		public bool realtime;
		public float simulateTime;
		public EffectEntity next;
	}
	
	/// <summary>
	/// Damage ring that widens from zero to the given distance over its timeout and hits each
	/// vulnerable enemy at most once.
	/// </summary>
	public class ExplosionEntity : ListEntity
	{
		private Vector3 _pos;
		private float _power = 1.0f;
		private float _maxDist;
		private float _timeout = 1.0f;
		private float timeleft;
		public GameStats.eKillType killType = GameStats.eKillType.explode;
		private int enumerationMask;

		public ExplosionEntity(Vector3 pos, float power, float dist, float timeout)
		{
			_pos = pos;
			_power = power;
			_maxDist = dist;
			_timeout = timeout;
			timeleft = timeout;
			// The reserved bit is tested against each enemy's flag and removed on hit, so an enemy
			// is damaged only once per explosion; the bit is released when the explosion ends.
			enumerationMask = EnemesManager.instance.ReserveExcludeEnumerationMask();
			killType = GameStats.eKillType.explode;
		}
		
		protected override void SelfUpdate()
		{
			timeleft -= Time.deltaTime;
			if (timeleft <= 0) timeleft = 0;
			// The radius grows as time passes: with distance 10 and timeout 1, after 0.25 s
			// timeleft is 0.75, so the radius is Lerp(10, 0, 0.75) = 2.5.
			float radius = Mathf.Lerp(_maxDist, 0, timeleft / _timeout);
			float sqRadius = radius * radius;
			for (BaseEnemy enemy = EnemesManager.instance.enemyRoot; enemy != null; enemy = enemy.next) {
				if (enemy.hits.Hp <= 0) continue;
				if (!enemy.IsVulnerability()) continue;
				if ((enemy.excludeEnumerationFlag & enumerationMask) == 0) continue;
				Vector3 off = enemy.GetPos() - _pos;
				// Only the horizontal x/z distance is compared against the squared radius, so
				// height is ignored.
				if (off.x * off.x + off.z * off.z > sqRadius) continue;
				enemy.excludeEnumerationFlag -= enumerationMask;
				bool wasDamage = true;
				// A paused enemy with an IceRock child gets a hit event on the ice instead of
				// damage.
				if (enemy.isPaused) {
					IceRock ice = enemy.RootBone.GetComponentInChildren<IceRock>();
					if (ice != null) {
						ice.Execute(eBaseEventType.hit, null);
						wasDamage = false;
					}
				}
				if (wasDamage) enemy.MakeExternDamage(_power, killType, -1);
			}
			// The entity is removed and its mask released only after this final pass at full
			// radius.
			if (timeleft <= 0) {
				RemoveFromRoot(ref EffectManager.instance.rootExplosion);
				EnemesManager.instance.ClearExcludeEnumerationMask(enumerationMask);
			}
		}
	}
	
	public float enemyHitCooldown = -1.0f;
	public FxDescribe fxHit;
	public FxDescribe fxHitTap;
	public FxDescribe fxHitCritical;
	public FxDescribe fxTakeBonus;
	public FxDescribe fxSpellThunder;
	public FxDescribe fxEnemyExplode;
	public FxDescribe fxCriticalPostFx;
	public FxDescribe fxPowerDestroy;
	public FxDescribe fxCriticalDestroy;
	public FxDescribe fxPowerHit;
	/// <summary>
	/// Next id to hand out; it wraps back to 0 after 10000, so ids run from 0 to 10000 and can
	/// repeat.
	/// </summary>
	private int lastEffectIndex = 0;
	private EffectEntity rootFx;
	static EffectManager _singleton;
	public ListEntity rootExplosion;
	
	public static EffectManager instance { get { return _singleton; } }

	void Awake()
	{
		_singleton = this;
		rootFx = null;
		lastEffectIndex = 0;
		rootExplosion = null;
	}

	public int CreateEffect(FxDescribe fxDescr, Transform parentTransform, Vector3 offset) {
		// Returns -1 when the descriptor or prefab is missing or instantiation fails.
		EffectEntity ent = InstantiateEffect(fxDescr, parentTransform.position);
		if (ent == null) return -1;
		ent.go.transform.parent = parentTransform;
		ent.go.transform.localRotation = Quaternion.identity;
		ent.go.transform.localPosition = offset;
		return ent.id;
	}

	private EffectEntity InstantiateEffect(FxDescribe fxDescr, Vector3 pos) {
		if (fxDescr == null || fxDescr.prefab == null) return null;
		GameObject go = null;
		if (fxDescr.prefab != null) go = Instantiate(fxDescr.prefab, pos, Quaternion.identity) as GameObject;
		if (go == null) {
			Debug.LogWarning(Time.time+": Warning! CreateEffect ("+fxDescr.prefab+") instance is null");
			return null;
		}
		ParticleSystem effect = go.GetComponent<ParticleSystem>();
		if (effect == null) {
			effect = go.GetComponentInChildren<ParticleSystem>();
		}
		if (fxDescr.delay > 0) {
			go.SetActiveRecursively(false);
		}
		// AddToList pushes the new entry at the head, which is why the following lines configure
		// rootFx.
		AddToList(go, effect, fxDescr.timeout);	
		rootFx.id = lastEffectIndex++;
		if (lastEffectIndex > 10000) lastEffectIndex = 0;
		rootFx.delay = fxDescr.delay;
		rootFx.realtime = false;
		return rootFx;
	}

	public int CreateEffect(FxDescribe fxDescr, Vector3 pos, Vector3 dir) {
		EffectEntity ent = InstantiateEffect(fxDescr, pos);
		if (ent == null) return -1;
		// LookRotation cannot take a zero direction, so identity rotation is used instead.
		ent.go.transform.rotation = dir.sqrMagnitude <= 0 ? Quaternion.identity : Quaternion.LookRotation(dir, Vector3.up);
		ent.go.transform.position = pos;
		return ent.id; 
	}

	/// <summary>
	/// Maps the enum to its inspector descriptor; none, or an unassigned slot, logs a warning and
	/// returns -1.
	/// </summary>
	public int CreateEffect(eEffectId id, Vector3 pos, Vector3 dir)
	{
		FxDescribe fxDescr = null;
		switch(id) {
		case eEffectId.hitSmall: fxDescr = fxHit; break;
		case eEffectId.hitCrit: fxDescr = fxHitCritical; break;
		case eEffectId.takeBonus: fxDescr = fxTakeBonus; break;
		case eEffectId.spellThunder: fxDescr = fxSpellThunder; break;
		case eEffectId.enemyExplode: fxDescr = fxEnemyExplode; break;
		case eEffectId.powerDestroy: fxDescr = fxPowerDestroy; break;
		case eEffectId.powerHit: fxDescr = fxPowerHit; break;
		case eEffectId.criticalDestroy: fxDescr = fxCriticalDestroy;	break;	
		case eEffectId.hitTap: fxDescr = fxHitTap; break;
		}
		
		if (fxDescr == null) {
			Debug.LogWarning(Time.time+": Warning! CreateEffect ("+id+") have not describer");
			return -1;
		}

		return CreateEffect(fxDescr, pos, dir); 
	}

	private void AddToList(GameObject go, ParticleSystem fxSystem, float timeout)	
	{
		EffectEntity e = new EffectEntity();
		e.go = go;
		e.sys = fxSystem;
		e.timeout = timeout;
		e.delay = -1;
		e.next = rootFx;
		rootFx = e;
	}

	void Update()
	{
		EffectEntity prev = null;
		
		// Deleting an entry leaves prev unchanged, so the next node is linked to the correct
		// predecessor.
		for (EffectEntity e = rootFx; e != null; e = e.next)
		{
			float delta = e.realtime ? Timer.RealDelta : Time.deltaTime;
			if (e.delay > 0)
			{
				e.delay -= delta;
				if (e.delay <= 0)
				{
					e.delay = 0;
					if (e.go) e.go.SetActiveRecursively(true);
				}
			}
			
			bool doDelete = false;
			// A timeout of 0 deletes the effect on the first Update, because 0 minus the frame
			// delta is already <= 0.
			if (e.timeout >= 0)
			{
				e.timeout -= delta;
				if (e.timeout <= 0)
				{
					doDelete = true;
					e.timeout = -1;
				}
			}
			else if (e.sys != null && e.delay <= 0)
			{
				if (e.realtime)
				{
					if (e.sys.time >= e.sys.duration) doDelete = true;
				}
				else
				{
					if (!e.sys.isPlaying) doDelete = true;
				}
			}
			
			if (doDelete)
			{
				Destroy(e.go);
				e.go = null;
				e.sys = null;
				if (prev != null) prev.next = e.next;
				else rootFx = e.next;
			}
			else
			{
				if (e.realtime && e.sys != null)
				{
					// Realtime effects advance by clearing and resimulating up to the accumulated
					// time measured with Timer.RealDelta, so they keep moving independently of
					// Time.deltaTime.
					e.simulateTime += delta;
					e.sys.Clear();
					e.sys.Simulate(e.simulateTime);
				}
				
				prev = e;
			}
		}
		
		// Explosions advance after the effects in the same frame.
		if (rootExplosion != null) ListEntity.UpdateAll(rootExplosion);
	}

	public void DeleteEffect(int effectId)
	{
		EffectEntity prev = null;
		for (EffectEntity e = rootFx; e != null; e = e.next)
		{
			if (e.id == effectId)
			{
				if (prev == null) rootFx = e.next;
				else prev.next = e.next;
				Destroy(e.go);
				e.go = null;
				e.sys = null;
				return;
			}
			prev = e;
		}
	}
	
	public void SetEffectLocOffset(int effectId, Vector3 offset)
	{
		for (EffectEntity e = rootFx; e != null; e = e.next)
		{
			if (e.id != effectId) continue;
			e.go.transform.localPosition = offset;
		}
	}
	
	/// <summary>
	/// Returns true as long as the id is still in the list, whether or not particles are visibly
	/// playing.
	/// </summary>
	public bool IsPlaying(int effectId)
	{
		for (EffectEntity e = rootFx; e != null; e = e.next)
		{
			if (e.id == effectId) return true;
		}
		
		return false;
	}
	
	public void ScaleEffect(int effectId, float scale)
	{
		for (EffectEntity e = rootFx; e != null; e = e.next)
		{
			if (e.id != effectId) continue;
			if (e.go != null)
			{
				e.go.transform.localScale = e.go.transform.localScale * scale;
			}
			else if (e.sys != null)
			{
				Transform t = e.sys.transform;
				while (t.parent != null && t.parent != transform) t = t.parent.parent;
				if (t != null) t.localScale = t.localScale * scale;
			}
		}
	}

	public void CreateExplosion(Vector3 pos, float power, float distance, float timeout, eEffectId effect, float effectScale)
	{
		// The visual effect and the damage entity are independent, so the explosion still deals
		// damage when no effect descriptor is assigned.
		int fxID = CreateEffect(effect, pos, Vector3.zero);
		if (fxID != -1) ScaleEffect(fxID, effectScale);
		ExplosionEntity e = new ExplosionEntity(pos, power, distance, timeout);
		if (e != null) e.AddToRoot(ref rootExplosion);
	}

	public void SetFxRealTime(int fxId, bool isRealtime)
	{
		for (EffectEntity e = rootFx; e != null; e = e.next) 
		{
			if (e.id == fxId) e.realtime = isRealtime;
		}
	}
}
