/*
 * Reparents a GameObject according to a serialized choice. The player type attaches it to a named
 * bone of the player, and the root type leaves its parent untouched.
 */
using UnityEngine;

[System.Serializable]
public class ObjectParent {
	public enum EParentType {
		root,
		player
	};

	public EParentType parentType = EParentType.root;
	public string		parentBoneName = null;
	
	//----------
	public void SetupParent( GameObject refGo) {
		Transform parentTransform = null;
		switch( parentType) {
		case EParentType.player:
			if( !string.IsNullOrEmpty( parentBoneName))
				parentTransform = GameUtils.FindBoneWithName( PlayerAnimation.instance.transform, parentBoneName);
		
			// An empty bone name, or one that is not found, falls back to the player's own
			// transform.
			if( parentTransform == null)
				parentTransform = PlayerAnimation.instance.transform;
			break;
		
		default:
			break;
		}
		
		if( parentTransform != null)
			refGo.transform.parent = parentTransform;
	}
}
