/*
 * Plays a scripted cutscene built from an ordered array of nodes. Each node can start a model
 * action, a camera action and a dialog action at the same moment. Launch creates the model and
 * camera prefabs under this object, puts the dialog GUI into its launch state and starts node 0.
 * Update does nothing until Launch has run; after that it polls the current node each frame
 * through UpdateCurNode, which moves to the next node once all three actions report done. Going
 * past the last node, or a skip from the GUI, calls StopDialog, which removes every instance and
 * restores time, GUI, sound and touch input.
 */
using UnityEngine;

public class DialogScene : MonoBehaviour
{
	/// <summary>
	/// The model a node targets is the leading number of its dialogText, read through ParamAsInt.
	/// </summary>
	public enum eModelAction
	{
		none = 0,
		launch,
		finish,
		changeAni,
		waitAnimFinish
	}

	/// <summary>
	/// launch moves the camera to the cameraPoses entry given by the node's numeric parameter;
	/// finish calls BackReturn on the camera.
	/// </summary>
	public enum eCameraAction
	{
		none = 0,
		finish,
		launch
	}

	/// <summary>
	/// Several of these actions read dialogText as a parameter, either a number or "number#name",
	/// rather than as text to display.
	/// </summary>
	public enum eDialogAction
	{
		none = 0,
		textShow,
		textHide,
		delay,
		playerAni,
		launchPlayerAni,
		stopPlayerAni,
		startLogicItem,
		startAndWaitLogic,
		stopLogicItem,
		timePauseOn,
		timePauseOff,
		waitAniEnemy,
	};

	[System.Serializable]
	public class Placement
	{
		public Vector3 pos = Vector3.zero;
		public Vector3 faceTo = Vector3.zero;
	};

	/// <summary>
	/// One cutscene step; the step ends only when its model, camera and dialog actions have all
	/// finished.
	/// </summary>
	[System.Serializable]
	public class DialogNode
	{
		public eModelAction		modelAction;
		public eCameraAction	cameraAction;
		public eDialogAction	dialogAction;
		public string			dialogText;
		/// <summary>
		/// -1 keeps whatever sound is playing; any other value stops the previous looping sound,
		/// and an in-range index then starts sounds[index] looping.
		/// </summary>
		public int soundIndex = -1;
	};

	/// <summary>
	/// Gates Update: Launch sets it and StopDialog clears it.
	/// </summary>
	bool _isProcessed = false;
	bool _isFinished = false;
	public bool IsFinished { get { return _isFinished; } }
	
	/// <summary>
	/// When true, a textShow node switches the GUI to hide as soon as it completes.
	/// </summary>
	public bool					autoHideDialogNode = true;

	public CamTargetController	prefTargetingCamera;
	public AnimModelController[]	prefModels;
	public PlayerAnimController[]	playerAnims;

	[System.NonSerialized]
	public LDialogScene			dialogLogicItem;
	private LLogicItem			curWaitLogic = null;
	
	private BaseEnemy			curWaitEnemy = null;
	private Animation			curWaitAni = null;

	/// <summary>
	/// Copied onto each model created in Launch.
	/// </summary>
	public bool					realtimeAni = false;
	/// <summary>
	/// When true, Launch registers a time-scale entry that lasts for the whole dialog.
	/// </summary>
	public bool					timePaused = false;
	
	private CamTargetController	curCamera;
	private AnimModelController[]	curModels;

	private PlayerAnimController curPlayerAnim = null;

	public string				giveItemId;

	public Placement[]			cameraPoses;
	public Placement[]			modelPlace;

	public AudioClip[]			sounds;
	ISoundEntity oldSound = null;

	public DialogNode[]			nodes;
	
	private int					curNodeIndex;
	private bool				modelActFinished;
	private bool				camActFinished;
	private bool				dlgActFinished;

	private string				curAniName;

	/// <summary>
	/// Model targeted by the current node, or -1 when the index was invalid; UpdateCurNode treats
	/// -1 as already finished.
	/// </summary>
	private int					curModelIndex = -1;
	/// <summary>
	/// Seconds left for delay nodes and timed playerAni nodes; in a playerAni node a negative value
	/// means wait for the player animation instead.
	/// </summary>
	private float				dlgDelay = -1.0f;

	/// <summary>
	/// -1 means no time-scale entry is registered; each place that adds one checks or clears this
	/// first, so at most one entry is held.
	/// </summary>
	private int					timeScaleId = -1;

	void Update()
	{
		if (!_isProcessed) {
			return;
		}

		// A finished player animation is removed even while the current node is still waiting on
		// other actions.
		if (curPlayerAnim != null && curPlayerAnim.IsFinished) {
			RemovePlayerAnim();
		}

		// After the last node completes, LaunchNode(nodes.Length) leaves the index past the end,
		// so the next frame ends the dialog here.
		if ((nodes == null) || (curNodeIndex >= nodes.Length)) {
			StopDialog();
			return;
		}

		UpdateCurNode();
	}

	/// <summary>
	/// Ends the cutscene: marks it finished, destroys the player animation, models and camera, and
	/// removes the time pause.
	/// </summary>
	public void StopDialog()
	{
		_isFinished = true;
		_isProcessed = false;
		RemovePlayerAnim();

		DestroyModels();
		DestroyCamera(ref curCamera);
		if (timeScaleId != -1) {
			Timer.instance.DelTimeScale(timeScaleId);
		}
		timeScaleId = -1;
		
		if (DialogGui.instance != null) {
			DialogGui.instance.State = DialogGui.EState.inactive;
		}

		// Hands over the reward item every time this method runs, whether the dialog ended
		// normally or was skipped.
		if (!string.IsNullOrEmpty(giveItemId)) {
			PlayerItems.instance.TieItem(giveItemId);
		}

		if (oldSound != null)
		{
			SoundSystem.instance.RemoveSound (oldSound);
			oldSound = null;
		}

		// Re-enables the touch input that Launch disabled.
		TouchController.instance.hitFilter = TouchController.eHitFilter.none;
	}

	void RemovePlayerAnim()
	{
		if (curPlayerAnim != null) {
			curPlayerAnim.Finish();
			DestroyObject(curPlayerAnim.gameObject);
			curPlayerAnim = null;
		}
	}

	/// <summary>
	/// Starts or restarts the cutscene; earlier instances are destroyed first so a relaunch does
	/// not leave duplicates.
	/// </summary>
	public void Launch()
	{
		_isProcessed = true;
		_isFinished = false;
		RemovePlayerAnim();
		
		DestroyModels();
		DestroyCamera(ref curCamera);
		// curModels has the same length as prefModels, with null slots for null prefabs, so node
		// indices line up with prefModels positions.
		if ((prefModels != null) && (prefModels.Length > 0)) {
			curModels = new AnimModelController[prefModels.Length];
			for (int i=0; i<prefModels.Length; ++i) {
				curModels[i] = CreateModel(prefModels[i], i);
				if (realtimeAni && curModels[i] != null) {
					curModels[i].IsRealtimeAni = true;
				}
			}
		}

		curCamera = CreateCamera(prefTargetingCamera);

		// Clears any earlier entry before adding a new one, so relaunching does not stack pauses.
		if (timeScaleId != -1) {
			Timer.instance.DelTimeScale(timeScaleId);
			timeScaleId = -1;
		}
		if (timePaused) {
			timeScaleId = Timer.instance.AddTimeScale(0, -1, 0.0f);
		}

		// The GUI is set to launch before node 0 runs, so a first textShow node then overrides
		// this state.
		DialogGui.instance.State = DialogGui.EState.launch;
		LaunchNode(0);

		TouchController.instance.hitFilter = TouchController.eHitFilter.disableHit;
	}

	CamTargetController CreateCamera(CamTargetController prefabCam)
	{
		if (prefabCam == null) {
			return null;
		}
		CamTargetController cur = (CamTargetController)Instantiate(prefabCam, Vector3.zero, Quaternion.identity);
		if (cur != null) {
			cur.transform.parent = transform;
		}
		return cur;
	}

	void DestroyCamera(ref CamTargetController refCam)
	{
		if (refCam != null) {
			refCam.Finish();
			Destroy(refCam.gameObject);
			refCam = null;
		}
	}

	/// <summary>
	/// The model takes its position and facing from the modelPlace entry with the same index; with
	/// no such entry it keeps the prefab's values.
	/// </summary>
	AnimModelController CreateModel(AnimModelController prefabModel, int posIndex)
	{
		if (prefabModel == null) {
			return null;
		}
		AnimModelController cur = (AnimModelController)Instantiate(prefabModel, Vector3.zero, Quaternion.identity);
		if (cur != null) {
			cur.transform.parent = transform;
			if (modelPlace != null && posIndex >= 0 && posIndex < modelPlace.Length) {
				cur.modelPos = modelPlace[posIndex].pos;
				cur.modelToDir = modelPlace[posIndex].faceTo;
			}
		}
		return cur;
	}

	void DestroyModels()
	{
		if (curModels == null) {
			return;
		}
		for (int i=0; i<curModels.Length; ++i) {
			DestroyModel(ref curModels[i]);
		}
	}

	void DestroyModel(ref AnimModelController refMdl)
	{
		if (refMdl != null) {
			refMdl.Finish();
			Destroy(refMdl.gameObject);
			refMdl = null;
		}
	}

	/// <summary>
	/// Only starts the node's actions; UpdateCurNode polls them to see when they finish.
	/// </summary>
	void LaunchNode(int nodIndex)
	{
		curNodeIndex = nodIndex;
		modelActFinished = false;
		camActFinished = false;
		dlgActFinished = false;

		// Reset before the bounds check so an out-of-range node leaves no stale target.
		curModelIndex = -1;
		if ((nodes == null) || (curNodeIndex >= nodes.Length)) {
			return;
		}
		if (curModels != null) {
			switch (nodes[curNodeIndex].modelAction) {
				case eModelAction.launch:
					// For example, dialogText "2" launches model 2; an invalid index becomes -1,
					// so the step counts as finished on its first update.
					curModelIndex = ParamAsInt(0);
					if (curModelIndex >= 0 && curModelIndex < curModels.Length && curModels[curModelIndex] != null) {
						curModels[curModelIndex].Launch();
					} else {
						curModelIndex = -1;
					}
					break;
				case eModelAction.finish:
					curModelIndex = -1;
					int finInd = ParamAsInt(0);
					if (finInd >= 0 && finInd < curModels.Length && curModels[finInd] != null) {
						curModels[finInd].BackReturn();
						curModelIndex = finInd;
					}
					break;
				case eModelAction.changeAni:
					curModelIndex = ParamAsInt(0);
					if (curModelIndex >= 0 && curModelIndex < curModels.Length && curModels[curModelIndex] != null) {
						curAniName = ParamAsString();
						if (!string.IsNullOrEmpty(curAniName)) {
							curModels[curModelIndex].PlayAnimation(curAniName);
						}
					} else {
						curModelIndex = -1;
					}
					break;
				// Starts nothing; "1#attack" waits until model 1 is no longer playing "attack".
				// The index is checked later in UpdateCurNode.
				case eModelAction.waitAnimFinish:
					curModelIndex = ParamAsInt(0);
					curAniName = ParamAsString();
					break;
			}
		}
		if (curCamera != null) {
			switch (nodes[curNodeIndex].cameraAction) {
				case eCameraAction.finish:
					curCamera.BackReturn();
					break;
				case eCameraAction.launch:
					int camInd = ParamAsInt(0);
					if (cameraPoses != null && camInd >= 0 && camInd < cameraPoses.Length) {
						curCamera.moveToPos = cameraPoses[camInd].pos;
						// Direction is the vector from pos to faceTo: pos (0,2,0) and faceTo
						// (0,2,5) give (0,0,5).
						curCamera.moveToDir = cameraPoses[camInd].faceTo - cameraPoses[camInd].pos;
						curCamera.Launch();
					}
					break;
			}
		}
		switch (nodes[curNodeIndex].dialogAction) {
			case eDialogAction.delay:
				// "1.5" waits 1.5 seconds; empty text gives 0, which ends on the first update.
				dlgDelay = ParamAsFloat(0.0f);
				break;
			case eDialogAction.textHide:
				DialogGui.instance.State = DialogGui.EState.hide;
				break;
			case eDialogAction.textShow:
				DialogGui.instance.DialogText = nodes[curNodeIndex].dialogText;
				// Goes through changeText before show so the GUI takes the new text.
				DialogGui.instance.State = DialogGui.EState.changeText;
				DialogGui.instance.State = DialogGui.EState.show;
				break;
			case eDialogAction.playerAni:
				// "walk" plays until PlayerAnimation stops; "2#walk" starts "walk" and ends the
				// step after 2 seconds whether it is still playing or not.
				if (nodes[curNodeIndex].dialogText.IndexOf('#') < 0) {
					dlgDelay = -1.0f;
					PlayerAnimation.instance.PlayAnimation(nodes[curNodeIndex].dialogText, true);
				} else {
					string[] parts = nodes[curNodeIndex].dialogText.Split('#');
					dlgDelay = float.Parse(parts[0]);
					PlayerAnimation.instance.PlayAnimation(parts[1], true);
				}
				break;
			case eDialogAction.launchPlayerAni:
				int playAniInd = ParamAsInt(0);
				if (playAniInd >= 0 && playerAnims != null && playAniInd < playerAnims.Length) {
					RemovePlayerAnim();
					// Created at the origin and not parented to this object; RemovePlayerAnim
					// destroys it.
					curPlayerAnim = (PlayerAnimController)Instantiate(playerAnims[playAniInd], Vector3.zero, Quaternion.identity);
					if (curPlayerAnim != null) {
						curPlayerAnim.Launch();
					}
				}
				break;
			case eDialogAction.stopPlayerAni:
				RemovePlayerAnim();
				break;
			case eDialogAction.startLogicItem:
				int itInd = ParamAsInt(0);
				if (itInd >= 0 && dialogLogicItem != null && dialogLogicItem.innerStartedItems != null && itInd < dialogLogicItem.innerStartedItems.Length) {
					dialogLogicItem.innerStartedItems[itInd].EventIn(eLogicEventType.launch, dialogLogicItem);
				}
				break;
			case eDialogAction.startAndWaitLogic:
				int wItInd = ParamAsInt(0);
				if (wItInd >= 0 && dialogLogicItem != null && dialogLogicItem.innerStartedItems != null && wItInd < dialogLogicItem.innerStartedItems.Length) {
					// Kept so UpdateCurNode can watch the state of this logic item.
					curWaitLogic = dialogLogicItem.innerStartedItems[wItInd];
					curWaitLogic.EventIn(eLogicEventType.launch, dialogLogicItem);
				}
				break;
			case eDialogAction.stopLogicItem:
				int stItInd = ParamAsInt(0);
				if (stItInd >= 0 && dialogLogicItem != null && dialogLogicItem.innerStartedItems != null && stItInd < dialogLogicItem.innerStartedItems.Length) {
					dialogLogicItem.innerStartedItems[stItInd].EventIn(eLogicEventType.finish, dialogLogicItem);
				}
				break;
			case eDialogAction.timePauseOn:
				// Only adds an entry when none is held, so repeated timePauseOn nodes do not
				// stack.
				if (timeScaleId == -1) {
					timeScaleId = Timer.instance.AddTimeScale(0, -1, 0.0f);
				}
				break;
			case eDialogAction.timePauseOff:
				if (timeScaleId != -1) {
					Timer.instance.DelTimeScale(timeScaleId);
					timeScaleId = -1;
				}
				break;
			case eDialogAction.waitAniEnemy:
				// Cleared here so UpdateCurNode looks up the enemy again on its first pass.
				curWaitEnemy = null;
				curWaitAni = null;
				break;
		}

		if (nodes[curNodeIndex].soundIndex != -1)
		{
			if (oldSound != null)
			{
				SoundSystem.instance.RemoveSound (oldSound);
				oldSound = null;
			}

			int soundIndex = nodes [curNodeIndex].soundIndex;
			if (sounds != null && soundIndex >= 0 && soundIndex < sounds.Length) {
				oldSound = SoundSystem.instance.PlaySound (sounds [soundIndex], Vector3.zero, 1);
				if (oldSound != null) {
					oldSound.loop = true;
				}
			}
		}
	}

	/// <summary>
	/// Reads the number before '#': "3" and "3#idle" both give 3, and empty text gives defaultVal;
	/// text that is not a number makes int.Parse throw.
	/// </summary>
	int ParamAsInt(int defaultVal)
	{
		if (string.IsNullOrEmpty(nodes[curNodeIndex].dialogText)) {
			return defaultVal;
		}
		if (nodes[curNodeIndex].dialogText.IndexOf('#') < 0) {
			return int.Parse(nodes[curNodeIndex].dialogText);
		}
		string[] parts = nodes[curNodeIndex].dialogText.Split('#');
		if (parts == null || parts.Length < 1) {
			return defaultVal;
		}
		return int.Parse(parts[0]);
	}

	/// <summary>
	/// Returns the part after '#': "3#idle" gives "idle". Text without '#' is returned whole, and
	/// empty text gives null.
	/// </summary>
	string ParamAsString()
	{
		if (string.IsNullOrEmpty(nodes[curNodeIndex].dialogText)) {
			return null;
		}
		if (nodes[curNodeIndex].dialogText.IndexOf('#') < 0) {
			return nodes[curNodeIndex].dialogText;
		}
		string[] parts = nodes[curNodeIndex].dialogText.Split('#');
		if (parts == null || parts.Length < 2) {
			return null;
		}
		return parts[1];
	}

	/// <summary>
	/// Works like ParamAsInt but parses a float: "0.5#x" gives 0.5.
	/// </summary>
	float ParamAsFloat(float defaultVal)
	{
		if (string.IsNullOrEmpty(nodes[curNodeIndex].dialogText)) {
			return defaultVal;
		}
		if (nodes[curNodeIndex].dialogText.IndexOf('#') < 0) {
			return float.Parse(nodes[curNodeIndex].dialogText);
		}
		string[] parts = nodes[curNodeIndex].dialogText.Split('#');
		if (parts == null || parts.Length < 1) {
			return defaultVal;
		}
		return float.Parse(parts[0]);
	}

	/// <summary>
	/// Each finished flag stays true once set, and the next node starts in the same frame that the
	/// last one becomes true.
	/// </summary>
	void UpdateCurNode()
	{
		if ((nodes == null) || (curNodeIndex >= nodes.Length)) {
			return;
		}
		if (!modelActFinished) {
			switch (nodes[curNodeIndex].modelAction) {
				case eModelAction.launch:
					// A launched model is done once it reports IsStanding, or straight away when
					// there is no valid target.
					if (curModels == null || curModelIndex < 0 || curModelIndex >= curModels.Length || curModels[curModelIndex] == null ||
					    curModels[curModelIndex].IsStanding) {
						modelActFinished = true;
					}
					break;
				case eModelAction.finish:
					if (curModels == null || curModelIndex < 0 || curModelIndex >= curModels.Length || curModels[curModelIndex] == null ||
					    curModels[curModelIndex].IsFinished) {
						modelActFinished = true;
					}
					break;
				case eModelAction.waitAnimFinish:
					if (curModels == null || curModelIndex < 0 || curModelIndex >= curModels.Length || curModels[curModelIndex] == null ||
					    !curModels[curModelIndex].IsPlaying(curAniName)) {
						modelActFinished = true;
					}
					break;
				default:
					modelActFinished = true;
					break;
			}
		}
		if (!camActFinished) {
			switch (nodes[curNodeIndex].cameraAction) {
				case eCameraAction.finish:
					if (curCamera == null || curCamera.IsFinished) {
						camActFinished = true;
					}
					break;
				case eCameraAction.launch:
					if (curCamera == null || curCamera.IsStanding) {
						camActFinished = true;
					}
					break;
				default:
					camActFinished = true;
					break;
			}
		}
		if (!dlgActFinished) {
			switch (nodes[curNodeIndex].dialogAction) {
				case eDialogAction.textShow:
					// Done once the GUI leaves the show state; the skip check below uses the same
					// state.
					dlgActFinished = (DialogGui.instance.State != DialogGui.EState.show);
					// A skip ends the whole dialog; the return keeps the now-stopped node from
					// being advanced.
					if (DialogGui.instance.State == DialogGui.EState.skip) {
						StopDialog();
						return;
					}
					if (autoHideDialogNode && dlgActFinished) {
						DialogGui.instance.State = DialogGui.EState.hide;
					}
					break;
				case eDialogAction.delay:
					dlgDelay -= Timer.RealDelta;
					dlgActFinished = (dlgDelay <= 0.0f);
					break;
				case eDialogAction.playerAni:
					if (dlgDelay < 0.0f) {
						dlgActFinished = (!PlayerAnimation.instance.isPlaying);
					} else {
						dlgDelay -= Timer.RealDelta;
						if (dlgDelay <= 0.0f) {
							dlgDelay = -1.0f;
							dlgActFinished = true;
						}
					}
					break;
				case eDialogAction.launchPlayerAni:
					if (curPlayerAnim != null) {
						// Waits for the animation's return-to-dialog countdown, not for the
						// animation itself to end.
						dlgActFinished = curPlayerAnim.IsDialogContinue;
					} else {
						dlgActFinished = true;
					}
					break;
				case eDialogAction.startAndWaitLogic:
					if (curWaitLogic != null) {
						// Keeps waiting while the logic item is in delay, prepared or processed;
						// any other state completes the step.
						if (curWaitLogic.curState == LLogicItem.eState.delay || curWaitLogic.curState == LLogicItem.eState.prepared || curWaitLogic.curState == LLogicItem.eState.processed) {
							dlgActFinished = false;
						} else {
							dlgActFinished = true;
						}
					} else {
						dlgActFinished = true;
					}
					break;
				case eDialogAction.waitAniEnemy:
					// The first pass only fetches the root enemy and its animation; if there is no
					// enemy it tries again the next frame. After that, the step completes once
					// that animation is playing the clip named in dialogText, or when the enemy or
					// its animation is gone.
					if (curWaitEnemy == null) {
						curWaitEnemy = EnemesManager.instance.enemyRoot;
						if (curWaitEnemy != null) {
							curWaitAni = curWaitEnemy.ModelAnim;
						}
					} else if (curWaitAni != null && EnemesManager.instance.IsHaveEnemy(curWaitEnemy)) {
						if (curWaitAni.IsPlaying(nodes[curNodeIndex].dialogText)) {
							dlgActFinished = true;
						}
					} else {
						dlgActFinished = true;
					}
					break;
				default:
					dlgActFinished = true;
					break;
			}
		}

		if (modelActFinished && camActFinished && dlgActFinished) {
			LaunchNode(curNodeIndex + 1);
		}
	}
}
