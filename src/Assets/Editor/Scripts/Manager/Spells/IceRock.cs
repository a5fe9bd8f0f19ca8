/*
 * Freezes an enemy inside an ice rock. CreateInstance attaches the rock to the enemy's root bone,
 * pauses the enemy and gives the rock a hit collider. A hit routed from that collider through
 * Execute shatters the rock and kills the enemy as a spell kill. If the enemy turns magic
 * resistant first, the rock shatters without the kill; if the timeout runs out, the enemy is
 * unpaused and the rock simply disappears.
 */
using UnityEngine;

[System.Serializable]
public class IceRockParams {
	public IceRock				iceRockPrefab;
	public AnimToPhysicBehaviour	breakIcePrefab;
	public TouchEntityCollider		colliderPrefab;
	public Vector3				colliderOffset = Vector3.zero;
}

public class IceRock : BaseEvent {
	public Animation			refAni;
	public SoundSystem.SoundDescr	launchSound;
	public SoundSystem.SoundDescr	breakSound;
	
	// master params
	private BaseEnemy			ownEnemy;
	private float				iceTimeleft = 10f;

	public static IceRock CreateInstance(BaseEnemy refEnemy, float timeout) {
		
		// Offset and scale come from the per-enemy-type magic data, indexed by EnemyId.
		Vector3 scale = EnemesManager.instance.enemes[(int)refEnemy.EnemyId].magicData.iceRockScale;
		Vector3 offset = EnemesManager.instance.enemes[(int)refEnemy.EnemyId].magicData.iceRockOffset;
		
		// Gives the rock a random yaw between 0 and 180 degrees, then reparents it so it follows
		// the enemy's bone.
		IceRock iceRock = (IceRock) Instantiate(MagicManager.instance.iceRockParams.iceRockPrefab, refEnemy.GetPos(), Quaternion.AngleAxis(Random.Range(0f, 180f), Vector3.up));
		if (iceRock == null) return null;
		iceRock.transform.parent = refEnemy.RootBone;
		iceRock.transform.localPosition = offset;
		iceRock.transform.localScale = scale;
		iceRock.ownEnemy = refEnemy;
		iceRock.iceTimeleft = timeout;
		iceRock.refAni.Play();

        refEnemy.isPaused = true;
		// The collider radius scales with the largest scale component; for example, scale (1, 1.5,
		// 1) gives 600.
		float colliderRadius = Mathf.Max(Mathf.Max(scale.x, scale.y), scale.z) * 400f;
		iceRock.CreateCollider(colliderRadius);

		// Sounds are read from the prefab, not from this instance.
		if (MagicManager.instance.iceRockParams.iceRockPrefab.launchSound.clip != null) {
			SoundSystem.instance.PlaySound(MagicManager.instance.iceRockParams.iceRockPrefab.launchSound);
		}
		return iceRock;
	}
	
	void Update() {
		if (ownEnemy != null && ownEnemy.IsMagicResist) {
			ownEnemy.isPaused = false;
			// ownEnemy is cleared before LaunchBreak runs, so the break skips the bonus drop and
			// the kill.
			ownEnemy = null;
			LaunchBreak();
		}
		else {
			iceTimeleft -= Time.deltaTime;
			if (iceTimeleft <= 0f) {
				if (ownEnemy != null) {
					ownEnemy.isPaused = false;
				}
				
				DestroyObject(gameObject);
			}
		}
	}
	
	private void LaunchBreak() {
		AnimToPhysicBehaviour breakIce = (AnimToPhysicBehaviour) Instantiate(MagicManager.instance.iceRockParams.breakIcePrefab, transform.position, transform.rotation);
        breakIce.SetScale(transform.localScale * 0.7f);
		if (ownEnemy != null) {
			ownEnemy.isPaused = false;
			ownEnemy.CreateBonusDrop();
            ownEnemy.ChangeState(BaseEnemy.EnemyState.destroy);
			PlayerController.instance.KillEnemy(ownEnemy, GameStats.eKillType.spell);
		}
		DestroyObject(gameObject);
		
		if (MagicManager.instance.iceRockParams.iceRockPrefab.breakSound.clip != null) {
			SoundSystem.instance.PlaySound(MagicManager.instance.iceRockParams.iceRockPrefab.breakSound);
		}
		
	}
	
	private TouchEntityCollider CreateCollider(float size) {
		TouchEntityCollider teCollider = Instantiate(MagicManager.instance.iceRockParams.colliderPrefab) as TouchEntityCollider;
		if (teCollider != null) {
			teCollider.transform.parent = transform;
            // The collider reports hits to this object, and they arrive as eBaseEventType.hit in
            // Execute.
            teCollider.hitEvent = this;
			teCollider.transform.localRotation = Quaternion.identity;
			teCollider.transform.localPosition = MagicManager.instance.iceRockParams.colliderOffset;
			teCollider.SetSize(size);
		}
		else {
			Debug.LogWarning(Time.time + ": Cant create collider for IceRock " + this);
		}
		return teCollider;
	}
	
	public override void Execute(eBaseEventType etype, string param) {
		switch (etype) {
            case eBaseEventType.hit:
                LaunchBreak();
                break;
		}
		base.Execute(etype, param);
	}
}
