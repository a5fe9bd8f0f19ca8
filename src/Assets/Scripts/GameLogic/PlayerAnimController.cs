/*
 * Plays a player animation for one dialog step and attaches props at timed moments. Launch plays
 * animName, resets the timers and creates tied objects with no delay. Update counts down on
 * Timer.RealDelta: the return-to-dialog timer behind IsDialogContinue, the per-object spawn and
 * removal timers, and the overall end. Finish removes the props, plays exitAnim and gives
 * giveItemId.
 */
using UnityEngine;

public class PlayerAnimController : MonoBehaviour
{
	/// <summary>
	/// Created delay seconds after Launch, attached to the named bone or to CutScenesRoot at
	/// offset, and destroyed timeout seconds later; a negative timeout keeps it until Finish.
	/// </summary>
	[System.Serializable]
	public class TiedObject
	{
		public float			delay = 0;
		public GameObject		objPrefab = null;
		public string			boneName;
		public float			timeout = -1;
		public Vector3			offset = Vector3.zero;
	};

	public string				animName;
	public TiedObject[]			tiedObjects;
	public string				giveItemId;

	private bool _isFinished = false;
	public bool IsFinished { get { return _isFinished; } }

	/// <summary>
	/// 0 or more: finish after that many seconds. Between -1000 and 0: finish when the player
	/// animation stops. -1000 or less: only an outside call to Finish ends it.
	/// </summary>
	public float				timeout = -1;

	public string				exitAnim = "idle";

	/// <summary>
	/// IsDialogContinue stays false for this many seconds; a negative value lets the dialog
	/// continue at once.
	/// </summary>
	public float				returnToDialogTimeout = -1;

	/// <summary>
	/// While refObj is null, timeleft counts down to creation; after that it counts down to
	/// removal. -1 means idle.
	/// </summary>
	private class TiedInstance
	{
		public GameObject refObj = null;
		public float timeleft = -1;
	};
	TiedInstance[] tiedInstances = null;

	private float returnTimeleft = -1;
	public bool IsDialogContinue { get { return (returnTimeleft <= 0.0f); } }

	private float timeleft = -1.0f;

	void Update()
	{
		if (_isFinished) {
			return;
		}

		if (returnTimeleft >= 0.0f) {
			returnTimeleft -= Timer.RealDelta;
			if (returnTimeleft <= 0.0f) {
				returnTimeleft = -1.0f;
			}
		}

		if (tiedInstances != null) {
			for (int i=0; i<tiedInstances.Length; ++i) {
				// With delay 1 and timeout 2, the object appears after 1 second, is destroyed 2
				// seconds later, and then stays idle at -1.
				if (tiedInstances[i].timeleft >= 0.0f) {
					tiedInstances[i].timeleft -= Timer.RealDelta;
					if (tiedInstances[i].timeleft <= 0.0f) {
						if (tiedInstances[i].refObj == null) {
							tiedInstances[i].refObj = CreateTiedObj(tiedObjects[i]);
							// A failed creation sets -1, so it is not tried again.
							tiedInstances[i].timeleft = (tiedInstances[i].refObj != null) ? tiedObjects[i].timeout : -1;
						} else {
							DestroyObject(tiedInstances[i].refObj);
							tiedInstances[i].timeleft = -1;
						}
					}
				}
			}
		}

		if (timeleft >= 0.0f) {
			timeleft -= Timer.RealDelta;
			if (timeleft <= 0.0f) {
				timeleft = -1.0f;
				Finish();
			}
		} else {
			if (timeout > -1000.0f) {
				if (!PlayerAnimation.instance.isPlaying) {
					Finish();
				}
			}
		}
	}

	void RemoveInstances()
	{
		if (tiedInstances != null) {
			foreach (TiedInstance tiIns in tiedInstances) {
				if (tiIns.refObj != null) {
					DestroyObject(tiIns.refObj);
				}
			}
			tiedInstances = null;
		}
	}

	public void Launch()
	{
		_isFinished = false;

		timeleft = timeout;

		if (!string.IsNullOrEmpty(animName)) {
			PlayerAnimation.instance.PlayAnimation(animName, true);
		}

		// Clears props from an earlier launch before building new ones.
		RemoveInstances();
		if (tiedObjects != null && tiedObjects.Length > 0) {
			tiedInstances = new TiedInstance[tiedObjects.Length];
			for (int i=0; i<tiedObjects.Length; ++i) {
				tiedInstances[i] = new TiedInstance();
				tiedInstances[i].refObj = null;
				tiedInstances[i].timeleft = tiedObjects[i].delay;
				if (tiedInstances[i].timeleft <= 0.0f) {
					tiedInstances[i].refObj = CreateTiedObj(tiedObjects[i]);
					tiedInstances[i].timeleft = (tiedInstances[i].refObj != null) ? tiedObjects[i].timeout : -1;
				}
			}
		}

		returnTimeleft = returnToDialogTimeout;
	}

	/// <summary>
	/// Sets IsFinished, which DialogScene checks before calling this method again and destroying
	/// the object.
	/// </summary>
	public void Finish()
	{
		_isFinished = true;

		RemoveInstances();
		if (!string.IsNullOrEmpty(exitAnim)) {
			PlayerAnimation.instance.PlayAnimation(exitAnim, true);
		}

		if (!string.IsNullOrEmpty(giveItemId)) {
			PlayerItems.instance.TieItem(giveItemId);
		}
	}

	/// <summary>
	/// A named bone is searched for under the player animation's transform; the object's local
	/// rotation is reset and its local position is set to the offset.
	/// </summary>
	GameObject CreateTiedObj(TiedObject objData)
	{
		if (objData == null || objData.objPrefab == null) {
			return null;
		}

		GameObject curObj = (GameObject)Instantiate(objData.objPrefab);
		if (curObj == null) {
			return null;
		}

		Transform parTr;
		if (!string.IsNullOrEmpty(objData.boneName)) {
			parTr = GameUtils.FindBoneWithName(PlayerAnimation.instance.refAni.transform, objData.boneName);
		} else {
			parTr = CutScenesRoot.instance.transform;
		}

		curObj.transform.parent = parTr;
		curObj.transform.localRotation = Quaternion.identity;
		curObj.transform.localPosition = objData.offset;

		return curObj;
	}
}
