/*
 * Delays game actions: each event counts its timeout down by Timer.Delta and, at zero, hits the
 * player, heals living enemies up to their health, or buffs one random enemy. Events form a singly
 * linked list whose head the caller holds by reference. AddToRoot pushes an event onto it, Update
 * runs every frame on that head, and DeleteEvents unlinks all of them.
 */
using UnityEngine;

public class DefferedEvent {
	public enum eType {
		playerAttack,
		enemesHealing,
		enemesBuff
	};
	
	DefferedEvent next;
	eType type;
	
	float timeout;
	float fValue;
	
	public DefferedEvent( float delay, eType eventType, float fParam = 0) {
		type = eventType;
		timeout = delay;
		fValue = fParam;
	}
	
	public void AddToRoot( ref DefferedEvent root) {
		next = root;
		root = this;
	}
	
	/// <summary>
	/// Recurses to the tail first and visits each node once per call. A fired node is dropped by
	/// rewriting the link that pointed at it, which is either the previous node's next or the
	/// caller's root.
	/// </summary>
	public static void Update( ref DefferedEvent defE) {
		if( defE == null)
			return;
		
		if( defE.next != null)
			Update( ref defE.next);
		
		defE.timeout -= Timer.Delta;
		if( defE.timeout <= 0f) {
			defE.Execute();
			defE = defE.next;
		}
	}
	
	public static void DeleteEvents( ref DefferedEvent root) {
		while( root != null) {
			DefferedEvent temp = root;
			root = root.next;
			temp.next = null;
		}
	}
	
	private void Execute() {
		switch( type) {
		case eType.playerAttack:
			PlayerController.instance.ReduceHealth( !( fValue == 0));
			break;
			
		case eType.enemesHealing:
			for( BaseEnemy e = EnemesManager.instance.enemyRoot; e != null; e = e.next) {
				if( e.hits.Hp > 0f) {
					e.hits.Hp = Mathf.Clamp( e.hits.Hp + fValue, 0f, e.hits.health);
				}
			}
			break;
		
		case eType.enemesBuff:
			BuffToEnemy( ( BaseBuff.EBuffId)fValue);
			break;
		
		}
	}
	
//----- buff
	private void BuffToEnemy( BaseBuff.EBuffId buffId) {
		int vacantEnemyQ = 0;
		for( BaseEnemy e = EnemesManager.instance.enemyRoot; e != null; e = e.next) {
			if( BaseBuff.EnemyForBuffValidate( e, buffId) == false)
				continue;

			vacantEnemyQ++;
		}

		if( vacantEnemyQ > 0) {
			// Picks the n-th valid enemy: with 3 valid enemies and targetNumber 1, the first is
			// skipped and the second gets the buff.
			int targetNumber = Random.Range( 0, vacantEnemyQ);
            for( BaseEnemy e = EnemesManager.instance.enemyRoot; e != null; e = e.next) {
                if( BaseBuff.EnemyForBuffValidate( e, buffId)) {
                    if( targetNumber-- <= 0) {
                        new BaseBuff( buffId, e);
						break;
					}
				}
			}
		}
	}
}
