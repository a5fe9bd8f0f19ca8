using UnityEngine;

// The start: the scripted waves (WaveGenerator.wavePrefabs) with their launch conditions, the dialog box (DialogGui,
// with the HelpAssist hint), the root of the cut scenes, and the tutorials of TutorialManager.
// A wave prefab is an LWaveBuilder whose items are its children, linked by LCommandPipes:
//   bossIntro (from enemy level 2, after tutorSlice): message, then the boss with LNesferatuTutor and LCameraModifier
//   tutorSlice (a new profile's first wave): setup, message, dialog scene, a pig, the tap tutorial when it comes
//   tutorCharge (with the "ch" upgrade, from enemy level 2): a pig again and again until a charged slice kills it
//   (level 2 comes after an ordinary wave of the session, which switches the charge on: LWaveBuilder.Generate)
// bossIntro comes first: WaveGenerator.IsTutorWave counts every prefab but wavePrefabs[0] as a lesson.
// Tutorials show a hint on the interface camera; those placed at a demon also show a hand before the main camera.
public static partial class GameScene
{
	internal static WaveGenerator wavesGenerator;
	internal static TutorialManager wavesTutorials;
	internal static DialogGui dialogGui;
	internal static CutScenesRoot cutScenes;

	static partial void BuildWaves()
	{
		wavesGenerator = gameRoot.transform.Find("WaveGenerator").GetComponent<WaveGenerator>();
		wavesTutorials = gameRoot.transform.Find("TutorialManager").GetComponent<TutorialManager>();
		cutScenes = MakeObject("CutScenes", gameRoot.transform, Vector3.zero).AddComponent<CutScenesRoot>();
		WavesDialogGui();

		Animation hand = WavesHand();
		wavesTutorials.fatalTapPrefab = WavesTutor("TutorFatalTap", TutorScene.eFinishCondition.fatalityOn, 0, hand);
		wavesTutorials.fatalBreakPrefab = WavesTutor("TutorFatalBreak", TutorScene.eFinishCondition.fatalityOff, 0, hand);
		wavesTutorials.portalClosePrefab = WavesTutor("TutorPortalClose", TutorScene.eFinishCondition.comboCross, 0, hand);
		wavesTutorials.portalCloseTutorOffset = Vector3.forward * 300;

		wavesGenerator.wavePrefabs = new WavePrefabSet[]
		{
			WavesSet(WavesBossIntro(), "bossIntro", WavePrefabSet.eWaveCondition.enemyFighting, 2, null, "tutorSlice"),
			WavesSet(WavesTutorSlice(), "tutorSlice", WavePrefabSet.eWaveCondition.slice, 0, null),
			WavesSet(WavesTutorCharge(), "tutorCharge", WavePrefabSet.eWaveCondition.chargeSlice, 2, "ch", "tutorSlice")
		};
	}

	// the text box above the HUD buttons: it slides up with the text; its hint asks for a tap and hides once answered
	// (a HUD element: GameScene.Build links it to GuiManager)
	static void WavesDialogGui()
	{
		GameObject root = MakeObject("DialogGui", interfaceRoot.transform, Vector3.zero);
		Transform box = MakeObject("box", root.transform, new Vector3(512, 230, -3)).transform;
		MakeRenderer(MakeObject("back", box, new Vector3(0, 0, 0.5f)), 900, 180);
		dialogGui = root.AddComponent<DialogGui>();
		dialogGui.textRef = MakeText("text", box, new Vector3(0, 20, 0), 860, 100, "");
		dialogGui.panel.root = box;
		dialogGui.panel.hideOffset = new Vector3(0, -300, 0);

		ScreenButton answer = MakeButton("answer", box, new Vector3(250, -60, 0), 220, 40, "DlgTapHint", mainEvents, eBaseEventType.dialogAnswer, "answer");
		Localize(answer.textMesh);
		answer.isMovedElement = true;
		answer.gameObject.AddComponent<HelpAssist>();
		// on as the scene is loaded: DialogGui hides the box at once
		root.active = true;
	}

	// the wave of a new profile: the camera to the start, a message, the dialog, then a pig; the tap tutorial
	// shows when it comes, and ends at the first hit; the wave ends with the pig
	static GameObject WavesTutorSlice()
	{
		GameObject wave = MakeObject("WaveTutorSlice", null, Vector3.zero, 0);
		LWaveBuilder builder = wave.AddComponent<LWaveBuilder>();
		LWaveSetuper setuper = WavesItem<LWaveSetuper>(wave, "setuper");
		LWaveMessanger messanger = WavesItem<LWaveMessanger>(wave, "messanger");
		LDialogScene dialog = WavesItem<LDialogScene>(wave, "dialog");
		LWaitingItem waiting = WavesItem<LWaitingItem>(wave, "waiting");
		LTutorScene tutor = WavesItem<LTutorScene>(wave, "tutor");
		WavesBuilderPipes(builder, setuper);
		LEnemySpawner spawner = WavesSpawner(wave, BaseEnemy.eEnemyID.pig, builder.pipes.finish);

		setuper.pipes = new LWaveSetuper.DescrCommandPipes();
		setuper.pipes.finish = WavesPipe(setuper.gameObject, eLogicEventType.launch, messanger);
		setuper.cameraSetup = new LWaveSetuper.CameraDescr();
		setuper.cameraSetup.fromCamera = viewpoints[0];

		WavesMessanger(messanger, "TutorWelcome", dialog);

		dialog.pipes = new LDialogScene.DescrCommandPipes();
		dialog.pipes.finish = WavesPipe(dialog.gameObject, eLogicEventType.launch, spawner, waiting);
		dialog.dialogPrefab = WavesDialog();

		LWaitingItem.WaitingCondition coming = new LWaitingItem.WaitingCondition();
		coming.wait = LWaitingItem.eWaitingType.enemyStateIn;
		waiting.conditions = new LWaitingItem.WaitingCondition[] { coming };
		waiting.refSpawner = spawner;
		waiting.checkState = BaseEnemy.EnemyState.coming;
		waiting.finishPipe = WavesPipe(waiting.gameObject, eLogicEventType.launch, tutor);

		tutor.pipes = new LTutorScene.DescrCommandPipes();
		tutor.tutorialPrefab = WavesTutor("TutorTap", TutorScene.eFinishCondition.enemyHit, 0, null);
		return WavesPrefab(wave);
	}

	// the charge lesson: a pig and the charge tutorial, both again (LTutorRepeater) until a charged slice kills it
	static GameObject WavesTutorCharge()
	{
		GameObject wave = MakeObject("WaveTutorCharge", null, Vector3.zero, 0);
		LWaveBuilder builder = wave.AddComponent<LWaveBuilder>();
		LTutorRepeater repeater = WavesItem<LTutorRepeater>(wave, "repeater");
		LTutorScene tutor = WavesItem<LTutorScene>(wave, "tutor");
		WavesBuilderPipes(builder, repeater, tutor);
		LEnemySpawner spawner = WavesSpawner(wave, BaseEnemy.eEnemyID.pig, null);
		spawner.pipes.enemesEliminated = WavesPipe(spawner.gameObject, eLogicEventType.finish, repeater);

		repeater.refSpawner = spawner;
		repeater.refTutor = tutor;
		repeater.checkMin = 1;
		repeater.finishPipe = builder.pipes.finish;

		tutor.pipes = new LTutorScene.DescrCommandPipes();
		tutor.tutorialPrefab = WavesTutor("TutorCharge", TutorScene.eFinishCondition.charge, 1.0f, null);
		return WavesPrefab(wave);
	}

	// the boss comes: a message, then nesferatu at the boss's spawn point; the camera keeps him in sight and
	// LNesferatuTutor shows how to meet his first attack; the wave ends with him
	static GameObject WavesBossIntro()
	{
		GameObject wave = MakeObject("WaveBossIntro", null, Vector3.zero, 0);
		LWaveBuilder builder = wave.AddComponent<LWaveBuilder>();
		LWaveMessanger messanger = WavesItem<LWaveMessanger>(wave, "messanger");
		LNesferatuTutor bossTutor = WavesItem<LNesferatuTutor>(wave, "bossTutor");
		LCameraModifier camera = WavesItem<LCameraModifier>(wave, "camera");
		WavesBuilderPipes(builder, messanger);
		LEnemySpawner spawner = WavesSpawner(wave, BaseEnemy.eEnemyID.nesferatu, builder.pipes.finish);
		spawner.placer = spawner.gameObject.AddComponent<LEnemyPlacer>();
		spawner.placer.placement.spawnIndices = new int[] { 1 };

		WavesMessanger(messanger, "BossIntro", spawner, bossTutor, camera);

		LNesferatuTutor.Condition first = new LNesferatuTutor.Condition();
		first.attackPoint = 0;
		first.attackDir = 0;
		first.attackTutor = WavesTutor("TutorBossAttack", TutorScene.eFinishCondition.none, 0, null);
		first.parryTutor = WavesTutor("TutorBossParry", TutorScene.eFinishCondition.none, 0, null);
		bossTutor.conditions = new LNesferatuTutor.Condition[] { first };
		bossTutor.finishPipe = WavesPipe(bossTutor.gameObject, eLogicEventType.finish, camera);

		LCameraModifier.EnemyModifier look = new LCameraModifier.EnemyModifier();
		look.enemyId = BaseEnemy.eEnemyID.nesferatu;
		look.aniclip = MakeClip("bossLook", 1.0f);
		camera.enemyMod = new LCameraModifier.EnemyModifier[] { look };
		camera.trackMod = new LCameraModifier.TrackModifier[0];
		camera.pipes = new LCameraModifier.DescrCommandPipes();
		return WavesPrefab(wave);
	}

	// the dialog of the first wave: the camera and a demon come, two texts (a tap moves on), then they go back
	static GameObject WavesDialog()
	{
		GameObject root = MakeObject("DialogIntro", null, Vector3.zero, 0);
		DialogScene scene = root.AddComponent<DialogScene>();

		GameObject cam = MakeObject("dialogCamera", null, Vector3.zero, 0);
		scene.prefTargetingCamera = cam.AddComponent<CamTargetController>();
		WavesPrefab(cam);

		GameObject model = MakeObject("dialogDemon", null, Vector3.zero, 0);
		MakeRenderer(model, 150, 250);
		Animation anim = model.AddComponent<Animation>();
		anim.playAutomatically = false;
		anim.AddClip(MakeClip("walk", 1.0f), "walk");
		anim.AddClip(MakeClip("idle", 1.0f), "idle");
		AnimModelController demon = model.AddComponent<AnimModelController>();
		demon.comeOffset = new Vector3(0, 0, 600);
		demon.moveAni = "walk";
		demon.standAni = "idle";
		scene.prefModels = new AnimModelController[] { demon };
		WavesPrefab(model);

		scene.cameraPoses = new DialogScene.Placement[] { WavesPlace(new Vector3(0, 100, 200), new Vector3(0, 100, 800)) };
		scene.modelPlace = new DialogScene.Placement[] { WavesPlace(new Vector3(0, 0, 800), Vector3.zero) };
		scene.nodes = new DialogScene.DialogNode[]
		{
			WavesNode(DialogScene.eModelAction.launch, DialogScene.eCameraAction.launch, DialogScene.eDialogAction.none, "0"),
			WavesNode(DialogScene.eModelAction.none, DialogScene.eCameraAction.none, DialogScene.eDialogAction.textShow, "DlgIntro1"),
			WavesNode(DialogScene.eModelAction.none, DialogScene.eCameraAction.none, DialogScene.eDialogAction.textShow, "DlgIntro2"),
			WavesNode(DialogScene.eModelAction.finish, DialogScene.eCameraAction.finish, DialogScene.eDialogAction.none, "0")
		};
		return WavesPrefab(root);
	}

	// a tutorial: its hint (a string id) on the interface camera, and the hand when given; those of TutorialManager
	// go away by themselves when done
	static GameObject WavesTutor(string name, TutorScene.eFinishCondition finish, float startDelay, Animation hand)
	{
		GameObject root = MakeObject(name, null, Vector3.zero, 0);
		TutorScene tutor = root.AddComponent<TutorScene>();
		tutor.finishCondition = finish;
		tutor.startDelay = startDelay;
		tutor.tutorModel = new TutorScene.ModelDescr();
		if (hand != null)
		{
			tutor.autoDestroy = true;
			tutor.finishTimeout = 0;
			tutor.tutorModel.modelPrefab = hand;
			tutor.tutorModel.aniName = "tap";
		}
		TextMesh hint = MakeText("hint", root.transform, screenOrigin + new Vector3(512, 280, -2), 700, 50, name);
		hint.gameObject.layer = guiLayer;
		hint.gameObject.AddComponent<LocString>().textMesh = hint;
		return WavesPrefab(root);
	}

	static Animation WavesHand()
	{
		GameObject hand = MakeObject("tutorHand", null, Vector3.zero, 0);
		MakeRenderer(hand, 60, 80);
		Animation anim = hand.AddComponent<Animation>();
		anim.playAutomatically = false;
		anim.AddClip(MakeClip("tap", 1.0f), "tap");
		WavesPrefab(hand);
		return anim;
	}

	static WavePrefabSet WavesSet(GameObject prefab, string id, WavePrefabSet.eWaveCondition condition, int minEnemyLvl,
		string needUpgrade, params string[] requireIds)
	{
		WavePrefabSet set = new WavePrefabSet();
		set.wavePrefab = prefab;
		set.prefabId = id;
		set.launchCondition = condition;
		set.minEnemyLvl = minEnemyLvl;
		set.needUpgrade = needUpgrade;
		set.requireIds = requireIds;
		return set;
	}

	static T WavesItem<T>(GameObject wave, string name) where T : LLogicItem
	{
		return MakeObject(name, wave.transform, Vector3.zero).AddComponent<T>();
	}

	// the start pipe launches the first items; the finish pipe ends the wave
	static void WavesBuilderPipes(LWaveBuilder builder, params LLogicItem[] first)
	{
		builder.pipes = new LWaveBuilder.DescrCommandPipes();
		builder.pipes.start = WavesPipe(builder.gameObject, eLogicEventType.launch, first);
		builder.pipes.finish = WavesPipe(builder.gameObject, eLogicEventType.finish, builder);
	}

	static LCommandPipe WavesPipe(GameObject on, eLogicEventType command, params LLogicItem[] items)
	{
		LCommandPipe pipe = on.AddComponent<LCommandPipe>();
		pipe.outCommand = command;
		pipe.outItems = items;
		return pipe;
	}

	// one demon; its end goes to the given pipe
	static LEnemySpawner WavesSpawner(GameObject wave, BaseEnemy.eEnemyID id, LCommandPipe eliminated)
	{
		LEnemySpawner spawner = WavesItem<LEnemySpawner>(wave, "spawner");
		spawner.enemyId = id;
		spawner.spawnQuantity = 1;
		spawner.maxLiveLimit = 1;
		spawner.pipes = new LEnemySpawner.DescrCommandPipes();
		spawner.pipes.enemesEliminated = eliminated;
		return spawner;
	}

	static void WavesMessanger(LWaveMessanger messanger, string msgId, params LLogicItem[] next)
	{
		messanger.msgStr = msgId;
		messanger.msgType = MessageSystem.eMessage.wave;
		messanger.pipes = new LWaveMessanger.DescrCommandPipes();
		messanger.pipes.finish = WavesPipe(messanger.gameObject, eLogicEventType.launch, next);
	}

	static DialogScene.Placement WavesPlace(Vector3 pos, Vector3 faceTo)
	{
		DialogScene.Placement p = new DialogScene.Placement();
		p.pos = pos;
		p.faceTo = faceTo;
		return p;
	}

	static DialogScene.DialogNode WavesNode(DialogScene.eModelAction model, DialogScene.eCameraAction camera,
		DialogScene.eDialogAction dialog, string text)
	{
		DialogScene.DialogNode node = new DialogScene.DialogNode();
		node.modelAction = model;
		node.cameraAction = camera;
		node.dialogAction = dialog;
		node.dialogText = text;
		return node;
	}

	static GameObject WavesPrefab(GameObject root)
	{
		Engine.MarkPrefab(root);
		root.SetActiveRecursively(true);
		return root;
	}
}
