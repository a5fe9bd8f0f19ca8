/*
 * Attaches item prefabs to the player model by id. TieItem finds the first matching entry and
 * instantiates its prefab under the named bone, or under the animation's own transform if no bone
 * is named. The instance is placed at the entry's offset and kept, so a second call for that id
 * does nothing.
 */
using UnityEngine;

// Items the player gets in the dialogs, tied to the bones of the player model.
public class PlayerItems : MonoBehaviour
{
	[System.Serializable]
	public class Item
	{
		public string			id;
		public GameObject		objPrefab = null;
		public string			boneName;
		public Vector3			offset = Vector3.zero;

		[System.NonSerialized]
		public GameObject		refObj = null;
	};

	private static PlayerItems _singleton = null;
	public static PlayerItems instance { get { return _singleton; } }

	public Item[] items;

	void Awake()
	{
		_singleton = this;
	}

	public void TieItem(string itemId)
	{
		foreach (Item item in items)
		{
			// Entries whose id differs are skipped.
			if (string.Compare(item.id, itemId) != 0)
			{
				continue;
			}

			// already in the hands
			if (item.refObj != null)
			{
				return;
			}

			Transform parTr = PlayerAnimation.instance.refAni.transform;
			if (!string.IsNullOrEmpty(item.boneName))
			{
				parTr = GameUtils.FindBoneWithName(parTr, item.boneName);
			}

			item.refObj = (GameObject)Instantiate(item.objPrefab);
			item.refObj.transform.parent = parTr;
			item.refObj.transform.localRotation = Quaternion.identity;
			item.refObj.transform.localPosition = item.offset;
			return;
		}

		// Reached only when no entry has that id.
		Debug.LogWarning(Time.time + ": Unknown player item id = " + itemId);
	}
}
