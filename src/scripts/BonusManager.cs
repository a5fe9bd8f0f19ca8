/*
 * Holds the bonus prefabs and spawns bonuses either at once or after a delay. One instance sets
 * itself as the singleton in Awake. Delayed drops are DropDelayed entries chained from
 * rootDelayedDrop, and Update advances that chain every frame through ListEntity.UpdateAll. When a
 * drop's countdown ends, it calls the immediate SpawnBonus overload through instance and unlinks
 * itself from the chain.
 */
using UnityEngine;

public class BonusManager : MonoBehaviour
{
	private static BonusManager _singleton = null;
	
	public ListEntity                  rootDelayedDrop = null;
	public GameObject lifeBonusModel  = null;
	public GameObject lifeBonusFx     = null;
	public GameObject moneyBonusModel = null;
	public GameObject moneyBonusFx    = null;
	public GameObject clasterBonusModel = null;
	public GameObject clasterBonusFx    = null;
	public GameObject magicBonusModel = null;
	public GameObject magicBonusFx    = null;
	public DropParams  drops;
	[System.NonSerialized]
	public bool        isDisabledSound = false;

	public static BonusManager instance
	{
		get
		{
			return _singleton;
		}
	}
	
	private void Awake()
	{
		_singleton = this;
		// Starts with an empty delayed-drop chain, discarding any value assigned in the inspector.
		rootDelayedDrop = null;
	}
	
	private void Update()
	{
		ListEntity.UpdateAll( rootDelayedDrop );
	}
	
	public GameObject GetModelPrefab( BaseBonus.eBonus bonusId )
	{
		GameObject prefab = null;
		switch (bonusId)
		{
			case BaseBonus.eBonus.life:
				prefab = lifeBonusModel;
				break;
			case BaseBonus.eBonus.money:
				prefab = moneyBonusModel;
				break;
			case BaseBonus.eBonus.magic:
				prefab = magicBonusModel;
				break;
			case BaseBonus.eBonus.claster:
				prefab = clasterBonusModel;
				break;
		}
		return prefab;
	}
	
	public GameObject GetFxModel( BaseBonus.eBonus bonusId )
	{
		GameObject prefab = null;
		switch (bonusId)
		{
			case BaseBonus.eBonus.life:
				prefab = lifeBonusFx;
				break;
			case BaseBonus.eBonus.money:
				prefab = moneyBonusFx;
				break;
			case BaseBonus.eBonus.magic:
				prefab = magicBonusFx;
				break;
			case BaseBonus.eBonus.claster:
				prefab = clasterBonusFx;
				break;
		}
		return prefab;
	}
	
	public void SpawnBonus( BaseBonus.eBonus bonusId, int quantity, float delay, AudioClip sndClip, float sndVolume )
	{
		// A positive delay queues the whole batch as one entry. Zero or a negative delay spawns it
		// now.
		if (delay > 0)
		{
			DropDelayed dd = new DropDelayed( bonusId, quantity, delay, sndClip, sndVolume );
			dd.AddToRoot( ref rootDelayedDrop );
		}
		else
		{
			// isDisabledSound stays raised while the batch is created and is then cleared. The
			// given clip plays once after the batch rather than once per piece.
			if (sndClip != null)
				isDisabledSound = true;
			Vector3 center = Vector3.zero;
			for (int i =0; i < quantity; ++i)
			{
				// Each piece gets its own random in-camera position. The last argument is drawn
				// anew for each piece in 1500..2700.
				center = GameUtils.GetRandomPosInCamera( 0.2f, 0.8f, 0.5f, 0.8f, Random.Range( 1500.0f, 2700.0f ) );
				// Magic bonuses are created with -1 as the last argument, and every other kind
				// with 1.
				BaseBonus.CreateBonus( bonusId, center, bonusId != BaseBonus.eBonus.magic ? 1 : -1 );
			}
			isDisabledSound = false;
			if (sndClip != null)
				SoundSystem.instance.PlaySound( sndClip, Vector3.zero, sndVolume );
		}
	}
	
	public void SpawnBonus( BaseBonus.eBonus bonusId, int quantityMin, int quantityMax, Vector3 pos )
	{
		// Integer Random.Range excludes its upper bound, hence the +1. For example, min 2 and max
		// 4 yields 2, 3 or 4 pieces, all at pos.
		for (int pcs = Random.Range( quantityMin, quantityMax + 1 ); pcs > 0; --pcs)
		{
			BaseBonus.CreateBonus( bonusId, pos, bonusId != BaseBonus.eBonus.magic ? 1 : -1 );
		}
	}
	
	[System.Serializable]
	public class DropParams
	{
		public RangeValueInt  gemsByMultikill = new RangeValueInt(6,8);
		public float          gemsByMultikillDelay = 0.8f;
		public SoundSystem.SoundDescr gemsByMultikillSound = null;
	}
	
	/// <summary>
	/// A queued batch that counts its delay down by Timer.RealDelta on each update.
	/// </summary>
	public class DropDelayed : ListEntity
	{
		private BaseBonus.eBonus _bonusId;
		private int    _quantity;
		private float  timeout;
		private AudioClip sndClip = null;
		private float  sndVolume = 1.0f;
		
		public DropDelayed( BaseBonus.eBonus bonusId, int quantity, float delay, AudioClip sound, float soundVolume )
		{
			_bonusId = bonusId;
			_quantity = quantity;
			timeout = delay;
			sndClip = sound;
			sndVolume = soundVolume;
		}
		
		protected override void SelfUpdate ()
		{
			timeout -= Timer.RealDelta;
			if (timeout <= 0)
			{
				// Passing a delay of 0 makes SpawnBonus spawn immediately instead of queueing
				// again.
				BonusManager.instance.SpawnBonus( _bonusId, _quantity, 0, sndClip, sndVolume );
				// Unlinks itself from the manager's chain after spawning, so each queued batch
				// fires only once.
				RemoveFromRoot( ref BonusManager.instance.rootDelayedDrop );
			}
		}
	}
}
