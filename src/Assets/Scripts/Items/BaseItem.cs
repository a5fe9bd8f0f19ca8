using UnityEngine;

/// <summary>
/// The items of one host form a singly linked list through next. The host keeps the head and passes
/// it by ref, and CreateItem pushes new items at the front.
/// </summary>
public class BaseItem : MonoBehaviour {

	public enum eType {
		none,
		sword,
		shield,
		armoryHelm,
		armoryBody,
		armoryLegg,
		coffin,
		buben,
		crown,
	}

	// Animation на хосте.
	private Animation refHostAni;

	// Transform привязки на хосте, бывает только одна.
	private Transform refTieBone;

	// Transform объекта item.
	private Transform refItemTransform;

	// Animation внутри item.
	private Animation refItemAni;

	private Renderer refItemRender;

	private DropPhysics dropPhysic;

	public BaseItem next;

	// Тип нашего item.
	private eType itemType;
	public eType ItemType {
		set { itemType = value; }
		get { return itemType; }
	}

	public Transform TieBone {
		get { return refTieBone; }
	}

	void Awake() {
	}

	void Update() {
	
		// DropPhysics drives the item until Move() returns false.
		if (dropPhysic != null) {
			if (dropPhysic.Move() == false) {
				dropPhysic = null;
			}	// if
		} else {
			// Resets the offset from the bone every frame, so the item's own animation cannot
			// drift it off the bone.
			if (refTieBone != null) {
				// Привязываемся к бону, мы его дочерние.
				refItemTransform.localPosition = Vector3.zero;
			}	// if
		}	// if
	}	// Update().

	public static BaseItem CreateItem(eType type, Transform hostTransform,
									  ref BaseItem rootItem,
									  bool tieToHost) {
		ItemManager.ItemDescribe describer =
			ItemManager.instance.GetDescriber(type);

		if (describer == null) {
			Debug.LogWarning(Time.time + ": Warning! Item describer for " +
							 type + " not found");
			return null;
		}	// if
		if (describer.prefab == null) {
			Debug.LogWarning(Time.time + ": Warning! Item describer for " +
							 type + " have prefab = null");
			return null;
		}	// if

		// Создадим наш объект.
		GameObject go = Instantiate(describer.prefab) as GameObject;
		if (go == null) {
			Debug.LogWarning(Time.time + ": Warning! Cant instantiate Item for " +
							 type);
			return null;
		}	// if

		BaseItem addItem = go.GetComponent<BaseItem>();
		if (addItem == null) {
			addItem = go.AddComponent<BaseItem>();
		}	// if
		// Попробуем вытащить Renderer.
		SkinnedMeshRenderer smr = go.GetComponentInChildren<SkinnedMeshRenderer>();
		if (smr != null) {
			// Выключается для невидимых в камере, нам он нужен.
			smr.updateWhenOffscreen = true;
			addItem.refItemRender = smr;
		}	// if
		// When there is no skinned renderer, any renderer is used, so Hide and SwitchMaterial
		// still have a target.
		if (addItem.refItemRender == null) {
			addItem.refItemRender = go.GetComponentInChildren<Renderer>();
		}	// if

		if (hostTransform != null) {
			// Only the root object takes the host's layer; children keep the layers from the
			// prefab.
			go.layer = hostTransform.gameObject.layer;
		}	// if

		// Добавим наш объект в список.
		addItem.next = rootItem;
		rootItem = addItem;

		addItem.ItemType = type;
		addItem.refItemTransform = go.transform;
		addItem.refItemAni = go.GetComponent<Animation>();
		if (addItem.refItemAni == null) {
			// Попробуем найти анимацию в дочерних объектах предмета.
			addItem.refItemAni = go.GetComponentInChildren<Animation>();
		}	// if
		GameUtils.SetupAnimation(addItem.refItemAni);

		addItem.refHostAni = (hostTransform == null) ? null : hostTransform.GetComponent<Animation>();
		if (addItem.refHostAni == null && hostTransform != null) {
			// Попробуем найти аниматор в компонентах хоста.
			addItem.refHostAni = hostTransform.GetComponentInChildren<Animation>();
		}	// if

		if (tieToHost) {
			addItem.TieItemToHost(hostTransform);
		} else {
			// When not tied, the item goes under ItemManager and is placed at the host's pose
			// once. It does not follow the host afterwards.
			addItem.refTieBone = null;
			addItem.refItemTransform.parent = ItemManager.instance.transform;
			if (hostTransform != null) {
				addItem.refItemTransform.rotation = hostTransform.rotation;
				addItem.refItemTransform.position = hostTransform.position;
			}	// if
		}	// if

		return addItem;
	}	// CreateItem().

	string GetTieBoneName() {
		string tbone = null;
		ItemManager.ItemDescribe describer =
			ItemManager.instance.GetDescriber(itemType);
		if (describer != null) {
			tbone = describer.tieBoneName;
		}	// if
		if (string.IsNullOrEmpty(tbone)) {
			// По умолчанию.
			tbone = "Hips";
		}	// if
		return tbone;
	}	// GetTieBoneName().

	/**	Найдёт кость и сделает её tie на хосте
	 */
	public void TieItemToHost(Transform hostTransform) {
		if (hostTransform != null) {
			Transform t = GameUtils.FindBoneWithName(hostTransform, GetTieBoneName());
			if (t == null) {
				Debug.LogWarning(Time.time + ": Warning! hostItemTransform " +
								 hostTransform + " have not bone name " +
								 GetTieBoneName());
				// Without the bone, the item is tied to the host root instead, so it is still
				// parented.
				t = hostTransform;
			}	// if
			refTieBone = t;

			refItemTransform.parent = t;
			// Scale is reset relative to the bone, so the item inherits the bone's scale.
			refItemTransform.localScale = Vector3.one;
			refItemTransform.localRotation = Quaternion.identity;
			refItemTransform.localPosition = Vector3.zero;
		}	// if
	}	// TieItemToHost().

	/** Проиграть анимацию предмета или остановить в начале
	*/
	public void StartAnimation(string aniName, bool startPlay = false)
	{
		if (refItemAni == null)
			return;

		if (refItemAni[aniName] == null) {
			return;
		}	// if

		refItemAni.Play(aniName);

		// Если не проигрываем, то выставим первый кадр и остановим.
		if (!startPlay) {
			// Sample applies the first frame's pose at once, and Stop then leaves the item frozen
			// on it.
			refItemAni.Sample();
			refItemAni.Stop();
		}	// if
	}	// StartAnimation().

	public bool IsAniPlaying {
		get {
			if (refItemAni == null) {
				return false;
			}	// if
			return refItemAni.isPlaying;
		}
	}	// IsAniPlaying

	public static BaseItem FindItemType(eType type, BaseItem rootItem) {
		BaseItem curItem = rootItem;
		while (curItem != null) {
			if (curItem.itemType == type) {
				break;
			}	// if
			curItem = curItem.next;
		}	// while
		return curItem;
	}	// FindItemType().

	public static void DestroyItemFromList(eType type, ref BaseItem rootItem) {

		if (rootItem == null) {
			return;
		}	// if

		BaseItem prevItem = null;
		BaseItem curItem = rootItem;

		while (curItem != null) {
			// Only the first match is removed, which is the newest item of that type.
			if (curItem.itemType == type) {
				break;
			}	// if
			prevItem = curItem;
			curItem = curItem.next;
		}	// while

		if (curItem != null) {
			if (prevItem == null) {
				rootItem = curItem.next;
			} else {
				prevItem.next = curItem.next;
			}	// if
			curItem.next = null;
			Destroy(curItem.gameObject);
		} else {
			Debug.LogWarning(Time.time + ": Warning! Item " + type +
						   " is not in list");
		}	// if
	}	// DestroyItemFromList().

	public static void ReleaseList(ref BaseItem rootItem) {
		while (rootItem != null) {
			// Destroy takes effect at the end of the frame, so next can still be read afterwards.
			// The caller's head ends up null.
			Destroy(rootItem.gameObject);
			rootItem = rootItem.next;
		}	// while
	}	// ReleaseList().

	public void SwitchMaterial(int matIndex) {
		if (refItemRender == null) {
			Debug.LogWarning(Time.time + ": Warning! Item " + this +
							 " have null renderer");
			return;
		}	// if
		ItemManager.ItemDescribe describer =
			ItemManager.instance.GetDescriber(itemType);
		if (describer == null) {
			Debug.LogWarning(Time.time + ": Warning! Item describer for " +
							 itemType + " not found");
			return;
		}	// if
		refItemRender.material = describer.mats[matIndex];
	}	// SwitchMaterial().

	public void AttachDropPhysic() {
		// Эмулируем падение.
		dropPhysic = new DropPhysics(refItemTransform, Vector3.zero);
		// Кое-кто улетает в бесконечность.
		if (refItemTransform.parent != ItemManager.instance.transform) {
			refItemTransform.parent = ItemManager.instance.transform;
		}	// if
	}	// AttachDropPhysic().

	public bool IsDropPhysic {
		get {
			return (dropPhysic == null) ? false : true;
		}
	}	// IsDropPhysic.

	public void Hide(bool isHide) {
		if (refItemRender != null) {
			refItemRender.enabled = !isHide;
		}	// if
	}	// Hide().

	public void PauseAnimation(bool isPause) {
		if (refItemAni != null) {
			foreach (AnimationState state in refItemAni) {
				if (state.enabled)
				{
					// Resuming always sets speed 1, so a different speed set before the pause is
					// not restored. Disabled states are left alone.
					state.speed = (isPause == false) ? 1.0f : 0.0f;
				}
			}	// foreach
		}
	}	// PauseAnimation().
}	// class BaseItem.
