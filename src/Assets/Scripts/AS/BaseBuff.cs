/*
 * Attaches a timed effect to an enemy. The constructor links the buff into the enemy's buff list,
 * takes its template from BuffManager, parents an effect object to the enemy's root bone and flags
 * the enemy. SelfUpdate counts the timeout down, and RemoveBuff undoes each of these steps.
 * EnemyForBuffValidate decides beforehand whether an enemy may get a given buff.
 */
using UnityEngine;

public class BaseBuff : ListEntity
{
	public enum EBuffId
	{
		none = 0,
		shield = 1,
		liveUp = 2,
	}
	
	EBuffId buffId = EBuffId.none;
	BaseEnemy refEnemy;
	
	float timeout;
	
	GameObject refFxObject;
	
	public BaseBuff(EBuffId id, BaseEnemy enemy) : base()
	{
		buffId = id;
		refEnemy = enemy;
		AddToRoot(ref refEnemy.rootBuff);
		
		BuffManager.BuffTemplate tpl = BuffManager.instance.GetTemplate(buffId);
		
		refFxObject = null;
		if(tpl!=null)
		{
			timeout = tpl.timeout;
			refFxObject = (tpl.fxPrefab!=null) ? Object.Instantiate(tpl.fxPrefab) as GameObject : null;
			if(refFxObject!=null)
			{
				refFxObject.transform.parent = enemy.RootBone;
				refFxObject.transform.localRotation = Quaternion.identity;
				refFxObject.transform.localPosition = tpl.fxOffset;
			}
		}
		// With no template or no effect object the timeout becomes zero, so the next SelfUpdate
		// subtracts the delta and removes the buff at once.
		if(refFxObject==null)
		{
			timeout = 0.0f;
			Debug.LogWarning(Time.time + ": Warning! Cant instantiate prefab for buff " + id);
		}
		else
		{
			// apply for buff state post animation
			refEnemy.SetBuff(buffId);
		}
	}
	
	protected override void SelfUpdate()
	{
		if(timeout>=0.0f)
		{
			timeout -= Timer.Delta;
			if(timeout<=0.0f)
			{
				RemoveBuff();
			}
		}
	}
	
	void RemoveBuff()
	{
		if(refFxObject!=null)
		{
			Object.Destroy(refFxObject);
			refFxObject = null;
		}
		
		if(refEnemy!=null)
		{
			RemoveFromRoot(ref refEnemy.rootBuff);
			refEnemy.ResetBuff(buffId);
		}
	}
	
	public static bool IsHaveBuff(EBuffId id, BaseBuff rootBuff)
	{
		for(BaseBuff curB=rootBuff;curB!=null;curB=(BaseBuff)curB.Next)
			if(curB.buffId == id)
			{
				return true;
			}
		return false;
	}
	
	public static bool EnemyForBuffValidate(BaseEnemy e, BaseBuff.EBuffId buffId)
	{
		// cant buff dead
		if(e.hits.Hp<=0.0f)
			return false;
		
		// dont check enemy who already have buff id
		if(IsHaveBuff(buffId, (BaseBuff)e.rootBuff))
			return false;
		
		// Enemies spawned as inner, witch or boss are never buffed, whatever their hit points.
		switch(e.GetTemplate().spawnType)
		{
		case TrackService.eSpawnType.inner:
		case TrackService.eSpawnType.witch:
		case TrackService.eSpawnType.boss:
			return false;
		}
		
		return true;
	}
}
