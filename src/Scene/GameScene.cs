using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The start: the objects that the Unity scene and its prefabs would have held, built in code.
// Build() makes them inactive, wires them, then switches on what a loaded scene has on: the interface camera,
// the StartupLauncher and the InterfaceManager. The launcher then switches the game on (launchFolders).
// Parts: BuildCore (cameras, managers, launcher, task panel), BuildMenus (GameScene.Menus.cs), then the partial
// BuildPlay, BuildMagic, BuildMeta, BuildWaves of later files, in that order, all before activation.
// The screen is 1024 x 768. The interface camera looks at the world origin, the middle of the screen, where the
// game centres its drawn symbols and big messages; under the Interface and Startup roots (at screenOrigin) local x,y
// equal screen pixels (z: nearer is lower). The main camera stands in a rig behind the player, who is at the origin.
public static partial class GameScene
{
	public const int guiLayer = 30;
	// the bottom left of the screen in the interface camera's world
	internal static readonly Vector3 screenOrigin = new Vector3(-512, -384, 0);

	// shared state of the parts
	internal static Camera guiCamera;
	internal static Camera mainCamera;
	internal static GameObject startupRoot;
	internal static GameObject gameRoot;		// managers, switched on by the launcher
	internal static GameObject interfaceRoot;	// InterfaceManager, its screens and panels
	internal static List<GameObject> launchFolders;
	internal static List<BaseScreen> screens;	// InterfaceManager.screenList
	internal static List<CamViewpoint> viewpoints;
	internal static List<LocString> locStrings;	// labels the language switch updates

	internal static StartupLauncher launcher;
	internal static MainEventProcessor mainEvents;
	internal static CameraMoveControl cameraMove;
	internal static InterfaceManager interfaceManager;
	internal static GuiManager guiManager;
	internal static TaskGui taskGui;
	internal static TaskMessager taskMessager;
	internal static PackageTask taskPackage;

	static partial void BuildPlay();
	static partial void BuildMagic();
	static partial void BuildMeta();
	static partial void BuildWaves();

	// Engine.Reset() and PlayerPrefs.UseFile(...) come first (the host's or the test's)
	public static void Build()
	{
		launchFolders = new List<GameObject>();
		screens = new List<BaseScreen>();
		viewpoints = new List<CamViewpoint>();
		locStrings = new List<LocString>();

		// Timer first; a tap is seen by TouchController, passed by InterfaceManager, then taken by the screens
		Engine.SetExecutionOrder(typeof(Timer), -1000);
		Engine.SetExecutionOrder(typeof(TouchController), -900);
		Engine.SetExecutionOrder(typeof(InterfaceManager), -800);

		BuildCore();
		BuildMenus();
		BuildPlay();
		BuildMagic();
		BuildMeta();
		BuildWaves();

		cameraMove.viewPoints = viewpoints.ToArray();
		interfaceManager.screenList = screens.ToArray();
		launcher.foldersToActivate = launchFolders.ToArray();
		menuManager.locStringsToUpdate = locStrings.ToArray();

		// as the scene is loaded
		guiCamera.gameObject.active = true;
		startupRoot.active = true;
		interfaceRoot.active = true;

		// the task panel answers taps while the menu is up
		LinkElements(startScreen, taskGui.gameObject);
		LinkElements(guiManager, dialogGui.gameObject);
	}

	static void BuildCore()
	{
		guiCamera = MakeObject("Interface Camera", null, new Vector3(0, 0, -10), guiLayer).AddComponent<Camera>();
		guiCamera.orthographic = true;
		guiCamera.orthographicSize = 384;
		guiCamera.nearClipPlane = 0.3f;
		guiCamera.farClipPlane = 1000;
		guiCamera.depth = 1;
		guiCamera.cullingMask = 1 << guiLayer;

		BuildStartup();

		gameRoot = MakeObject("Game", null, Vector3.zero, 0);
		launchFolders.Add(gameRoot);
		Add<Timer>("Timer");
		LocService loc = Add<LocService>("LocService");
		loc.localXml = new TextAsset("strings", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "strings.xml")));
		Add<SoundSystem>("SoundSystem");
		Add<GameStats>("GameStats");
		Add<PlayerController>("Player");
		Add<WaveGenerator>("WaveGenerator");
		Add<EnemesManager>("EnemesManager");
		Add<MessageSystem>("MessageSystem");
		Add<BonusManager>("BonusManager");
		Add<TutorialManager>("TutorialManager");
		Add<UpgradeService>("UpgradeService");
		MagicManager magic = Add<MagicManager>("MagicManager");
		magic.spellSlots = new MagicManager.SpellSlot[] { SpellSlot(MagicManager.eSpell.freeze), SpellSlot(MagicManager.eSpell.lighting), SpellSlot(MagicManager.eSpell.thunder) };
		mainEvents = Add<MainEventProcessor>("MainEventProcessor");
		Add<TaskTable>("TaskTable");
		taskPackage = Add<PackageTask>("Tasks");
		taskPackage.packageId = "tasks";
		taskPackage.presets = TaskPresets();
		Add<TaskManager>("TaskManager");
		BuildViewpoints();

		// the camera's tracks play in the rig (TrackAniModifier): it stands 400 behind the player
		GameObject rig = MakeObject("Camera Rig", null, new Vector3(0, 0, -400), 0);
		launchFolders.Add(rig);
		GameObject camObj = MakeObject("Main Camera", rig.transform, Vector3.zero);
		mainCamera = camObj.AddComponent<Camera>();
		mainCamera.isMain = true;
		mainCamera.fieldOfView = 60;
		mainCamera.nearClipPlane = 1;
		mainCamera.farClipPlane = 5000;
		mainCamera.depth = 0;
		mainCamera.cullingMask = ~(1 << guiLayer);
		ExorcCamera exorc = camObj.AddComponent<ExorcCamera>();
		exorc.interfaceCamera = guiCamera;
		camObj.AddComponent<TouchController>();
		cameraMove = camObj.AddComponent<CameraMoveControl>();

		interfaceRoot = MakeObject("Interface", null, screenOrigin, guiLayer);
		interfaceManager = interfaceRoot.AddComponent<InterfaceManager>();
		guiManager = MakeObject("GuiManager", interfaceRoot.transform, Vector3.zero).AddComponent<GuiManager>();
		screens.Add(guiManager);
		BuildTaskGui();
		BuildTaskMessager();
		interfaceManager.taskGui = taskGui;
		interfaceManager.taskMsg = taskMessager;
	}

	// a blank back and two blank logos; at the end the launcher switches on launchFolders
	static void BuildStartup()
	{
		startupRoot = MakeObject("Startup", null, screenOrigin, guiLayer);
		launcher = startupRoot.AddComponent<StartupLauncher>();
		launcher.startupBack = MakeRenderer(MakeObject("back", startupRoot.transform, new Vector3(512, 384, 5)), 1024, 768);
		launcher.logos = new Renderer[]
		{
			MakeRenderer(MakeObject("logo1", startupRoot.transform, new Vector3(512, 384, 4)), 400, 200),
			MakeRenderer(MakeObject("logo2", startupRoot.transform, new Vector3(512, 384, 4)), 400, 200)
		};
	}

	// the task sets by rank (TaskDescriber's grammar): three tasks, gems and the next rank for a full set
	static PredefinedTaskSet[] TaskPresets()
	{
		return new PredefinedTaskSet[]
		{
			TaskPreset(1, 100, "kill 20", "wave 3", "gems 50"),
			TaskPreset(2, 200, "kill bat 10", "time 120", "charge 5"),
			TaskPreset(3, 300, "kill pig 10", "mag 3", "wave 6")
		};
	}

	// the spells of the magic buttons 1..3 (upgrades ma, mb, mc)
	static MagicManager.SpellSlot SpellSlot(MagicManager.eSpell spell)
	{
		MagicManager.SpellSlot s = new MagicManager.SpellSlot();
		s.spell = spell;
		return s;
	}

	static PredefinedTaskSet TaskPreset(int rank, int gems, string task1, string task2, string task3)
	{
		PredefinedTaskSet s = new PredefinedTaskSet();
		s.rankRequired = rank;
		s.rewardType = PredefinedTaskSet.eTaskReward.gems;
		s.rewardCount = gems;
		s.rankIncrement = true;
		s.task1 = task1;
		s.task2 = task2;
		s.task3 = task3;
		return s;
	}

	// eight camera viewpoints in a ring, each with a track to the next; from the others, tracks that only the death
	// camera takes (MainEventProcessor.DeathCamera) to 0, 2, 5, 6 and 7
	static void BuildViewpoints()
	{
		GameObject folder = MakeObject("Viewpoints", gameRoot.transform, Vector3.zero);
		for (int i = 0; i < 8; i++)
		{
			viewpoints.Add(MakeViewpoint(i, folder.transform));
		}
		int[] deathPoints = new int[] { 0, 2, 5, 6, 7 };
		for (int i = 0; i < viewpoints.Count; i++)
		{
			int next = (i + 1) % viewpoints.Count;
			List<CamViewpoint.ToTrack> tracks = new List<CamViewpoint.ToTrack>();
			tracks.Add(MakeTrack(i, next, 1.0f));
			if (Array.IndexOf(deathPoints, i) < 0)
			{
				foreach (int d in deathPoints)
				{
					if (d != next)
						tracks.Add(MakeTrack(i, d, -1.0f));
				}
			}
			viewpoints[i].toTracks = tracks.ToArray();
		}
	}

	static CamViewpoint.ToTrack MakeTrack(int from, int to, float chance)
	{
		CamViewpoint.ToTrack track = new CamViewpoint.ToTrack();
		track.track = MakeClip("track" + from + "_" + to, 2.0f);
		track.toViewpoint = viewpoints[to];
		track.chance = chance;
		return track;
	}

	static CamViewpoint MakeViewpoint(int index, Transform folder)
	{
		return MakeObject("viewpoint" + index, folder, Vector3.zero).AddComponent<CamViewpoint>();
	}

	// the task panel: a line with three stars at the top (tap: the tasks slide out below it); its buttons move with it
	static void BuildTaskGui()
	{
		GameObject root = MakeObject("TaskGui", interfaceRoot.transform, new Vector3(0, 0, -1));
		taskGui = root.AddComponent<TaskGui>();
		taskGui.starComplete = new Material();
		taskGui.starComplete.name = "starComplete";
		taskGui.starIncomplete = new Material();
		taskGui.starIncomplete.name = "starIncomplete";

		Transform common = MakeObject("common", root.transform, new Vector3(850, 710, 0)).transform;
		taskGui.commonFolder = common;
		taskGui.titlePanel.root = common;
		taskGui.titlePanel.hideOffset = new Vector3(0, 120, 0);
		ScreenButton task = MakeButton("task", common, new Vector3(0, 0, 0.5f), 320, 80, null, taskGui, eBaseEventType.buttonActivate, "task");
		task.isMovedElement = true;
		taskGui.taskBack = task.render;
		for (int i = 0; i < 3; i++)
		{
			taskGui.comstars[i] = MakeRenderer(MakeObject("star" + (i + 1), common, new Vector3(-135 + 30 * i, 15, 0)), 24, 24);
		}
		taskGui.taphint = Localize(MakeText("taphint", common, new Vector3(40, 15, 0), 200, 30, "TapForTasks"));
		taskGui.titleText = Localize(MakeText("title", common, new Vector3(0, 15, 0), 260, 30, "Tasks"));
		Localize(MakeText("rank", common, new Vector3(-100, -20, 0), 80, 30, "ttlRank"));
		taskGui.rankNum = MakeText("rankNum", common, new Vector3(-40, -20, 0), 40, 30, "1");
		taskGui.gemsCounter = MakeText("gems", common, new Vector3(90, -20, 0), 100, 30, "0");
		MakeButton("buyreal", common, new Vector3(150, -20, 0), 30, 30, "+", taskGui, eBaseEventType.buttonActivate, "buyreal").isMovedElement = true;
		ScreenButton fullVer = MakeButton("buyFullVer", common, new Vector3(0, -65, 0), 240, 40, "Full Version", taskGui, eBaseEventType.buttonActivate, "buyFullVer");
		fullVer.isMovedElement = true;
		Localize(fullVer.textMesh);
		taskGui.fullVerBtn = fullVer.gameObject;

		Transform tasks = MakeObject("tasks", root.transform, new Vector3(840, 520, 0)).transform;
		taskGui.tasksFolder = tasks;
		taskGui.taskPanel.root = tasks;
		taskGui.taskPanel.hideOffset = new Vector3(400, 0, 0);
		MakeRenderer(MakeObject("back", tasks, new Vector3(0, 0, 0.5f)), 340, 200);
		for (int i = 0; i < 3; i++)
		{
			float y = 55 - 55 * i;
			taskGui.taskStars[i] = MakeRenderer(MakeObject("star" + (i + 1), tasks, new Vector3(-150, y, 0)), 24, 24);
			taskGui.taskText[i] = MakeText("task" + (i + 1), tasks, new Vector3(-20, y, 0), 220, 40, "");
			ScreenButton skip = MakeButton("skip" + (i + 1), tasks, new Vector3(130, y, 0), 60, 36, "Skip", taskGui, eBaseEventType.buttonActivate, "skip" + (i + 1));
			skip.isMovedElement = true;
			Localize(skip.textMesh);
			taskGui.taskSkip[i] = skip.gameObject;
		}
	}

	// the message of a done task: slides down from the top, then back (its panel root is the messager itself)
	static void BuildTaskMessager()
	{
		GameObject obj = MakeObject("TaskMessager", interfaceRoot.transform, new Vector3(512, 600, -2));
		MakeRenderer(obj, 500, 60);
		taskMessager = obj.AddComponent<TaskMessager>();
		taskMessager.textName = MakeText("text", obj.transform, Vector3.zero, 480, 40, "");
		taskMessager.panel.root = obj.transform;
		taskMessager.panel.hideOffset = new Vector3(0, 300, 0);
	}

	#region helpers
	// a manager on its own object in the game folder
	internal static T Add<T>(string name) where T : Component
	{
		return MakeObject(name, gameRoot.transform, Vector3.zero).AddComponent<T>();
	}

	// an inactive object under parent (its layer unless given), at a local position
	internal static GameObject MakeObject(string name, Transform parent, Vector3 localPos)
	{
		return MakeObject(name, parent, localPos, parent != null ? parent.gameObject.layer : 0);
	}

	internal static GameObject MakeObject(string name, Transform parent, Vector3 localPos, int layer)
	{
		return MakeObject(name, parent, localPos, Vector3.one, layer);
	}

	internal static GameObject MakeObject(string name, Transform parent, Vector3 localPos, Vector3 scale, int layer)
	{
		GameObject go = new GameObject(name);
		go.active = false;
		go.layer = layer;
		go.transform.parent = parent;
		go.transform.localPosition = localPos;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = scale;
		return go;
	}

	// blank art: a plain material, and a flat quad of w x h (in the object's units) when w > 0
	internal static MeshRenderer MakeRenderer(GameObject go, float w, float h)
	{
		if (w > 0)
		{
			Mesh mesh = new Mesh();
			mesh.name = go.name;
			mesh.vertices = new Vector3[]
			{
				new Vector3(-0.5f * w, -0.5f * h, 0), new Vector3(0.5f * w, -0.5f * h, 0),
				new Vector3(-0.5f * w, 0.5f * h, 0), new Vector3(0.5f * w, 0.5f * h, 0)
			};
			mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
			mesh.triangles = new int[] { 0, 2, 1, 2, 3, 1 };
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
		}
		MeshRenderer r = go.AddComponent<MeshRenderer>();
		Material mat = new Material();
		mat.name = go.name;
		r.sharedMaterial = mat;
		return r;
	}

	// a text of w x h with its renderer
	internal static TextMesh MakeText(string name, Transform parent, Vector3 localPos, float w, float h, string text)
	{
		GameObject go = MakeObject(name, parent, localPos);
		MakeRenderer(go, w, h);
		TextMesh tm = go.AddComponent<TextMesh>();
		tm.text = text;
		return tm;
	}

	// the text is a string id of LocService: shown in the current language, updated by the language switch
	internal static TextMesh Localize(TextMesh tm)
	{
		LocString ls = tm.gameObject.AddComponent<LocString>();
		ls.textMesh = tm;
		locStrings.Add(ls);
		return tm;
	}

	// a button of w x h on the interface camera, with a text (none if null) on its renderer
	internal static ScreenButton MakeButton(string name, Transform parent, Vector3 localPos, float w, float h, string text,
		BaseEvent eventer, eBaseEventType eventType, string eventParam)
	{
		GameObject go = MakeObject(name, parent, localPos);
		MeshRenderer r = MakeRenderer(go, w, h);
		TextMesh tm = null;
		if (text != null)
		{
			tm = go.AddComponent<TextMesh>();
			tm.text = text;
		}
		ScreenButton b = go.AddComponent<ScreenButton>();
		b.render = r;
		b.textMesh = tm;
		b.refCam = guiCamera;
		b.eventer = eventer;
		b.eventType = eventType;
		b.eventParam = eventParam;
		return b;
	}

	internal static AnimationClip MakeClip(string name, float length)
	{
		return new AnimationClip(name, length);
	}

	// elements outside a screen's hierarchy that take its taps (after InterfaceManager set the screens up)
	internal static void LinkElements(BaseScreen screen, GameObject root)
	{
		foreach (ScreenElement e in root.GetComponentsInChildren<ScreenElement>(true))
		{
			e.AddToScreen(screen);
		}
	}
	#endregion
}
