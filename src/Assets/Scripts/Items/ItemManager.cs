using System;
using UnityEngine;

public class ItemManager : MonoBehaviour {

	private static ItemManager _singleton;
	public static ItemManager instance {
		get { return _singleton; }
	}

	// Описательная запись об item.
	[Serializable]
	public class ItemDescribe {
		// Тип item.
		public BaseItem.eType type;
		// Префаб для создания.
		public GameObject prefab;
		// Массив materials для item.
		public Material[] mats;
		// Имя кости для tie и синхронизации анимации.
		public string tieBoneName;
	}	// class ItemDescribe.

	// Описатели items.
	public ItemDescribe[] describers;

	void Awake() {
		_singleton = this;
	}

	public ItemDescribe GetDescriber(BaseItem.eType type) {
		if (describers == null) {
			return null;
		}	// if
		int num = describers.Length;
		for (int i = 0; i < num; i ++) {
			if (describers[i].type == type) {
				return describers[i];
			}	// if
		}	// for
		return null;
	}	// GetDescriber().
}	// class ItemManager.
