using UnityEngine;

// The start: what a session needs. The spawn points of the camera viewpoints (TrackService), the waves
// (WaveGenerator and its spawner prefab), the demons (EnemesManager; its table in GameScene.Enemies.cs), the HUD of
// GuiManager, the drops (BonusManager), the wound and darken screens, the pause screen, and the helpers of a fight:
// effects, lights, messages, combos, trails, items, buffs, camera shakes.
// The main camera stands behind the player (its rig: GameScene.cs) and looks along +z: the spawn points lie before it
// on the ground.
public static partial class GameScene
{
	internal static TrackService trackService;
	internal static PauseScreen pauseScreen;
	internal static WarningScreen woundScreen;
	internal static DarkenScreen darkenScreen;
	static WaveGenerator playWaveGenerator;
	static EnemesManager playEnemes;
	static BonusManager playBonusManager;
	static MessageSystem playMessageSystem;
	static PlayerController playPlayer;
	static TouchController playTouch;

	static partial void BuildEnemies(EnemesManager manager);

	// the earth spawn points of a viewpoint: name (TrackService: "e_" index flags) and place before the camera
	static readonly string[] playSpawnNames =
	{
		"e_001cs", "e_002cr", "e_003cr", "e_004cb", "e_005cb", "e_006ck", "e_007ck", "e_008cn", "e_009cn", "e_010cw",
		"e_011cp", "e_012cp"
	};
	static readonly Vector3[] playSpawnPlaces =
	{
		new Vector3(0, 0, 2000), new Vector3(-600, 0, 1600), new Vector3(600, 0, 1600), new Vector3(-300, 0, 1800),
		new Vector3(300, 0, 1800), new Vector3(-800, 0, 2200), new Vector3(800, 0, 2200), new Vector3(-250, 0, 900),
		new Vector3(250, 0, 900), new Vector3(0, 0, 2400), new Vector3(-500, 0, 2000), new Vector3(500, 0, 2000)
	};
	const string playFlyTracks = "fly1,fly2,fly3";

	static partial void BuildPlay()
	{
		playWaveGenerator = PlayManager<WaveGenerator>("WaveGenerator");
		playEnemes = PlayManager<EnemesManager>("EnemesManager");
		playBonusManager = PlayManager<BonusManager>("BonusManager");
		playMessageSystem = PlayManager<MessageSystem>("MessageSystem");
		playPlayer = PlayManager<PlayerController>("Player");
		playTouch = mainCamera.GetComponent<TouchController>();
		PlaySpawns();
		PlayWaves();
		PlayEnemes();
		PlayHud();
		PlayBonuses();
		PlayHelpers();
		PlayMessages();
		PlayScreens();
	}

	// every viewpoint: its earth spawn points and the fly tracks (each with its attack track, name + "a")
	static void PlaySpawns()
	{
		trackService = Add<TrackService>("TrackService");
		string[] fly = playFlyTracks.Split(',');
		AnimationClip[] tracks = new AnimationClip[fly.Length * 2];
		for (int i = 0; i < fly.Length; i++)
		{
			tracks[2 * i] = MakeClip(fly[i], 5.0f);
			tracks[2 * i + 1] = MakeClip(fly[i] + "a", 2.0f);
		}
		foreach (CamViewpoint vp in viewpoints)
		{
			GameObject model = MakeObject("spawns", vp.transform, Vector3.zero);
			for (int i = 0; i < playSpawnNames.Length; i++)
			{
				MakeObject(playSpawnNames[i], model.transform, playSpawnPlaces[i]);
			}
			CamViewpoint.SpawnPoints earth = new CamViewpoint.SpawnPoints();
			earth.type = TrackService.eSpawnType.earthC;
			earth.model = model;
			earth.minIndex = -1;
			earth.maxIndex = -1;
			CamViewpoint.SpawnPoints flying = new CamViewpoint.SpawnPoints();
			flying.type = TrackService.eSpawnType.fly;
			flying.minIndex = -1;
			flying.maxIndex = -1;
			flying.flyTracks = playFlyTracks;
			vp.spawnList = new CamViewpoint.SpawnPoints[] { earth, flying };
			vp.trackList = tracks;
		}
	}

	// the spawner that each wave clones for a kind of demon; a spawn every 0.5-1 s; a boss now and then
	static void PlayWaves()
	{
		GameObject spawnerObj = MakeObject("EnemySpawner", null, Vector3.zero);
		LEnemySpawner spawner = spawnerObj.AddComponent<LEnemySpawner>();
		spawner.pipes = new LEnemySpawner.DescrCommandPipes();
		playWaveGenerator.spawnPrefab = PlayPrefab(spawnerObj).GetComponent<LEnemySpawner>();
		playWaveGenerator.spawnData = new WaveGenerator.SpawnData();
		playWaveGenerator.spawnData.spawnDelay.zeroVal = new RangeValue(0.5f, 1.0f);
		playWaveGenerator.bossData = new WaveGenerator.BossInWave();
		playWaveGenerator.bossData.bossChance = 10.0f;
		playWaveGenerator.limitDemon = new WaveGenerator.LimitDemon[] { new WaveGenerator.LimitDemon() };
		playWaveGenerator.disableSpawnList = new WaveGenerator.SpawnDisabling[0];
	}

	// the demons, and the fatality marker that the main camera shows over a marked one
	static void PlayEnemes()
	{
		playEnemes.common = new EnemesManager.CommonParams();
		playEnemes.fatalMarker = new EnemesManager.FatalityMarkerParams();
		playEnemes.fatalMarker.camera = mainCamera;
		GameObject marker = MakeObject("FatalityMarker", null, Vector3.zero, 0);
		MakeRenderer(marker, 96, 96);
		playEnemes.fatalMarker.markerRender = marker;
		BuildEnemies(playEnemes);
	}

	// pause (top left), power-up and cast (bottom corners), the boss bar (top), the combo's directions and symbol
	// (under it), the floating scores
	static void PlayHud()
	{
		Transform hud = guiManager.transform;
		Localize(MakeButton("pause", hud, new Vector3(60, 720, 0), 100, 60, "Pause", null, eBaseEventType.pauseStart, "pause").textMesh);
		guiManager.powerUpButton = MakeButton("powerUp", hud, new Vector3(80, 60, 0), 140, 80, "Power", null, eBaseEventType.chargePowerUp, "powerUp");
		Localize(guiManager.powerUpButton.textMesh);
		guiManager.castButton = MakeButton("cast", hud, new Vector3(944, 60, 0), 140, 80, "Cast", null, eBaseEventType.chargeCast, "cast");
		Localize(guiManager.castButton.textMesh);

		GameObject boss = MakeObject("bossProgress", hud, new Vector3(512, 730, 0));
		GuiProgress progress = boss.AddComponent<GuiProgress>();
		progress.layers = new Transform[]
		{
			MakeRenderer(MakeObject("health", boss.transform, new Vector3(0, 0, 0.2f)), 400, 16).transform,
			MakeRenderer(MakeObject("shield", boss.transform, new Vector3(0, 0, 0.1f)), 400, 16).transform
		};
		guiManager.bossProgress = progress;

		ComboRender combo = MakeObject("ComboRender", hud, new Vector3(512, 650, 0)).AddComponent<ComboRender>();
		combo.sprites = new Renderer[4];
		for (int i = 0; i < combo.sprites.Length; i++)
		{
			combo.sprites[i] = MakeRenderer(MakeObject("sprite" + (i + 1), combo.transform, new Vector3(-105 + 70 * i, 0, 0)), 64, 64);
		}
		combo.dirMaterial = NamedMaterial("comboDirection");

		FloatingScoreGui scores = MakeObject("scores", hud, Vector3.zero).AddComponent<FloatingScoreGui>();
		GameObject score = MakeObject("score", null, Vector3.zero, guiLayer);
		MakeRenderer(score, 80, 30);
		scores.prefabScoreGui = score.AddComponent<TextMesh>();
		PlayPrefab(score);
		guiManager.floatingScoreGui = scores;
	}

	// the drops: each a blank, a sphere to tap and the event that takes it
	static void PlayBonuses()
	{
		playBonusManager.lifeBonusModel = PlayBonus("bonusLife", BaseBonus.eBonus.life);
		playBonusManager.moneyBonusModel = PlayBonus("bonusMoney", BaseBonus.eBonus.money);
		playBonusManager.clasterBonusModel = PlayBonus("bonusClaster", BaseBonus.eBonus.claster);
		playBonusManager.magicBonusModel = PlayBonus("bonusMagic", BaseBonus.eBonus.magic);
		playBonusManager.drops.gemsByMultikillSound = new SoundSystem.SoundDescr();
	}

	static GameObject PlayBonus(string name, BaseBonus.eBonus type)
	{
		GameObject go = MakeObject(name, null, Vector3.zero, 0);
		MakeRenderer(go, 80, 80);
		BaseBonus bonus = go.AddComponent<BaseBonus>();
		bonus.bonusType = type;
		bonus.radius = 60;
		bonus.tapReaction = true;
		BonusEvent ev = go.AddComponent<BonusEvent>();
		ev.bonus = bonus;
		bonus.hitEvent = ev;
		return PlayPrefab(go);
	}

	// effects without art, the pain light, shakes, buffs, the slice and magic trails, the combos, the demons' items
	static void PlayHelpers()
	{
		Add<EffectManager>("EffectManager");
		LightManager lights = Add<LightManager>("LightManager");
		GameObject painLight = MakeObject("painLight", lights.transform, Vector3.zero);
		painLight.AddComponent<Light>();
		lights.painLight = painLight;
		Add<CameraShaker>("CameraShaker");
		Add<BuffManager>("BuffManager");

		TrailManager trails = MakeObject("TrailManager", gameRoot.transform, Vector3.zero, guiLayer).AddComponent<TrailManager>();
		trails.refCamera = guiCamera;
		trails.trails = new TrailManager.TrailTemplate[] { PlayTrail("slice"), PlayTrail("magic") };

		ComboSystem combos = Add<ComboSystem>("ComboSystem");
		combos.comboList = new ComboSystem.ComboDescribe[]
		{
			PlayCombo("Double Slash", ComboSystem.EComboId.strikeDoubSlash, 2, 0, TrailManager.ETrailDirection.right, TrailManager.ETrailDirection.left),
			PlayCombo("Double X", ComboSystem.EComboId.doubleX, 1, 1, TrailManager.ETrailDirection.bottomright, TrailManager.ETrailDirection.bottomleft),
			PlayCombo("Fence", ComboSystem.EComboId.fence, 1, 2, TrailManager.ETrailDirection.top, TrailManager.ETrailDirection.top, TrailManager.ETrailDirection.top)
		};
		combos.bunchList = new ComboSystem.ComboBunch[0];

		ItemManager items = Add<ItemManager>("ItemManager");
		items.describers = new ItemManager.ItemDescribe[]
		{
			PlayItem(BaseItem.eType.sword, "sword", "born 1.5, tie 0.5"),
			PlayItem(BaseItem.eType.shield, "shield", "born 1.5, tie 0.5"),
			PlayItem(BaseItem.eType.crown, "crown", ""),
			PlayItem(BaseItem.eType.coffin, "coffin", "born 1.5"),
			PlayItem(BaseItem.eType.buben, "buben", "")
		};
		// the shield breaks part by part, the base part (NesferatuTemplate.shieldBaseBone) last
		GameObject shield = items.describers[1].prefab;
		Transform shieldRoot = MakeObject("Shield_Root", shield.transform, Vector3.zero).transform;
		foreach (string part in new string[] { "joint9", "joint1", "joint2", "joint3" })
		{
			MakeObject(part, shieldRoot, Vector3.zero);
		}
		PlayPrefab(shield);
		for (int i = 0; i < items.describers.Length; i++)
		{
			if (i != 1)
			{
				PlayPrefab(items.describers[i].prefab);
			}
		}
	}

	static TrailManager.TrailTemplate PlayTrail(string id)
	{
		TrailManager.TrailTemplate t = new TrailManager.TrailTemplate();
		t.id = id;
		t.trailMaterial = new Material();
		t.trailMaterial.name = id;
		t.sounds = new SoundSystem.SoundDescr[0];
		return t;
	}

	static ComboSystem.ComboDescribe PlayCombo(string name, ComboSystem.EComboId id, float mulDamage, float addDamage,
		params TrailManager.ETrailDirection[] dirs)
	{
		ComboSystem.ComboDescribe c = new ComboSystem.ComboDescribe();
		c.comboName = name;
		c.comboId = id;
		c.mulDamage = mulDamage;
		c.addDamage = addDamage;
		c.renderMaterial = new Material();
		c.renderMaterial.name = name;
		c.fx = new EffectManager.FxDescribe();
		c.dirSequence = dirs;
		c.altSequence = new ComboSystem.ComboDescribe.AlternativeSequence[0];
		return c;
	}

	// an item: a blank with two materials (plain, transparent) and its clips ("name length, ..."); built, not yet a prefab
	static ItemManager.ItemDescribe PlayItem(BaseItem.eType type, string name, string clips)
	{
		GameObject go = MakeObject(name, null, Vector3.zero, 0);
		MakeRenderer(go, 60, 60);
		Animation anim = go.AddComponent<Animation>();
		anim.playAutomatically = false;
		foreach (string spec in clips.Split(','))
		{
			string[] parts = spec.Trim().Split(' ');
			if (parts[0].Length > 0)
			{
				AnimationClip clip = MakeClip(parts[0], float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
				anim.AddClip(clip, clip.name);
			}
		}
		ItemManager.ItemDescribe d = new ItemManager.ItemDescribe();
		d.type = type;
		d.prefab = go;
		d.mats = new Material[] { new Material(), new Material() };
		d.mats[0].name = name;
		d.mats[1].name = name + "Transparent";
		return d;
	}

	// the multi-kill and combo stamps where the kill was, the big messages in the middle of the screen
	static void PlayMessages()
	{
		MessageSystem.ComboMessage multiKill = new MessageSystem.ComboMessage();
		multiKill.killCount = 2;
		multiKill.text = "Multi kill!";
		playMessageSystem.comboList = new MessageSystem.ComboMessage[] { multiKill };
		playMessageSystem.msgImage = PlayMessage("msgImage");
		playMessageSystem.msgBigImage = PlayMessage("msgBigImage");
	}

	// a big message is placed at 0,0: the middle of the screen; the others where the main camera sees their place,
	// kept off the screen's edges
	static MessageImage PlayMessage(string name)
	{
		GameObject go = MakeObject(name, playMessageSystem.transform, Vector3.zero, guiLayer);
		MessageImage msg = go.AddComponent<MessageImage>();
		msg.refCamera = guiCamera;
		msg.borderLimit = new Vector2(0.15f, 0.1f);
		msg.refText = MakeText("text", go.transform, Vector3.zero, 300, 60, "");
		return msg;
	}

	// the red screen of a wound, the darkening of a long slicing, the pause screen with the task panel
	static void PlayScreens()
	{
		GameObject wound = MakeObject("WoundScreen", interfaceRoot.transform, new Vector3(512, 384, 20));
		woundScreen = wound.AddComponent<WarningScreen>();
		woundScreen.refRenders = new Renderer[] { MakeRenderer(wound, 1024, 768) };
		woundScreen.layouts = new LayoutTransform[0];
		playPlayer.woundScreen = woundScreen;

		GameObject dark = MakeObject("DarkenScreen", interfaceRoot.transform, new Vector3(512, 384, 30));
		darkenScreen = dark.AddComponent<DarkenScreen>();
		darkenScreen.layouts = new LayoutTransform[0];
		MakeRenderer(dark, 1024, 768);
		playTouch.darkScreen = darkenScreen;
		playTouch.tapFx = new EffectManager.FxDescribe();

		GameObject superHit = MakeObject("superHitMarker", null, Vector3.zero, 0);
		MakeRenderer(superHit, 60, 60);
		playPlayer.superHitMarkerPrefab = PlayPrefab(superHit);

		GameObject root = MakeObject("PauseScreen", interfaceRoot.transform, new Vector3(340, 384, -4));
		pauseScreen = root.AddComponent<PauseScreen>();
		pauseScreen.selfAllActivate = true;
		MakeRenderer(MakeObject("back", root.transform, new Vector3(0, 0, 0.5f)), 360, 300);
		Localize(MakeText("title", root.transform, new Vector3(0, 100, 0), 300, 60, "Pause"));
		Localize(MakeButton("continue", root.transform, new Vector3(0, 10, 0), 240, 60, "Continue", pauseScreen, eBaseEventType.buttonActivate, "continue").textMesh);
		Localize(MakeButton("exit", root.transform, new Vector3(0, -80, 0), 240, 60, "Exit", pauseScreen, eBaseEventType.buttonActivate, "exit").textMesh);
		screens.Add(pauseScreen);
		mainEvents.pauseScreen = pauseScreen;
	}

	// a manager that BuildCore put in the game folder
	static T PlayManager<T>(string name) where T : Component
	{
		return gameRoot.transform.Find(name).GetComponent<T>();
	}

	static GameObject PlayPrefab(GameObject root)
	{
		Engine.MarkPrefab(root);
		root.active = true;
		return root;
	}
}
