using UnityEngine;

// The demons of EnemesManager.enemes, indexed by BaseEnemy.eEnemyID: for each a blank model prefab (an Animation
// on the root with the clips its code plays, a "Hips" root bone with a quad, the bones its code looks up), the
// capsule touch collider, templates[0] (EnemyTemplateParam) and its wave data.
// Clips are "name length" pairs; none loops: the demons' own states repeat them, and waits end with them.
// Butterfly, skull and runner are born inside others (necrophage, cyclop and rider, portal): no wave of their own;
// nesferatu comes as the boss of a wave (WaveGenerator.bossData). Spawn types follow the flags of the spawn points
// (GameScene.Play.cs): the common demons on any, the others on the points named for them.
public static partial class GameScene
{
	static partial void BuildEnemies(EnemesManager manager)
	{
		GameObject folder = MakeObject("Demons", null, Vector3.zero);
		// One capsule prefab serves every demon and the rider's collider. Each demon's own height
		// goes into its ColliderDescr.
		TouchEntityCapsule capsule = DemonCapsule();
		// Indexed by (int)eEnemyID in Demon. There are 15 Demon calls, one per id, so every id
		// must be below 15, and an id left out would stay null.
		EnemyPrefab[] enemes = new EnemyPrefab[15];
		EnemyPrefab p;

		EnemyTemplateParam.BatTemplate bat = new EnemyTemplateParam.BatTemplate();
		bat.hp = 1;
		bat.spawnType = TrackService.eSpawnType.near;
		bat.attackSpeed = 400;
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.bat, capsule, 80,
			DemonModel("bat", 80, "born 1, walk 1, alarm 0.5, attack 1, pain 0.5, kickout 1, death 0.5"), 1, 2);
		p.templates.batTemplate = new EnemyTemplateParam.BatTemplate[] { bat };

		EnemyTemplateParam.PigTemplate pig = new EnemyTemplateParam.PigTemplate();
		pig.comingSpeed = 200;
		pig.dropMoney = new RangeValueInt(1, 2);
		pig.flags = (int)EnemyTemplateParam.eTemplateFlags.fatalitymarker;
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.pig, capsule, 180, DemonModel("pig", 180, PigClips()), 1, 2);
		p.templates.pigTemplate = new EnemyTemplateParam.PigTemplate[] { pig };

		p = Demon(enemes, folder, BaseEnemy.eEnemyID.necrophage, capsule, 200,
			DemonModel("necrophage", 200, NecrophageClips(), "Hips/Born"), 2, 1);
		p.templates.necrophageTemplate = new EnemyTemplateParam.NecrophageTemplate[] { NecrophageTemplate() };

		EnemyTemplateParam.ButterflyTemplate butterfly = new EnemyTemplateParam.ButterflyTemplate();
		butterfly.hp = 1;
		butterfly.spawnType = TrackService.eSpawnType.inner;
		butterfly.attackSpeed = 400;
		butterfly.explodeTracks = new AnimationClip[0];
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.butterfly, capsule, 60,
			DemonModel("butterfly", 60, "born 1, born2 1, attack 1, pain 0.5, death 0.5"), 0, 0);
		p.templates.butterflyTemplate = new EnemyTemplateParam.ButterflyTemplate[] { butterfly };

		EnemyTemplateParam.SkullTemplate skull = new EnemyTemplateParam.SkullTemplate();
		skull.hp = 1;
		skull.spawnType = TrackService.eSpawnType.inner;
		skull.attackSpeed = 400;
		skull.fireFx = new EffectManager.FxDescribe();
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.skull, capsule, 60,
			DemonModel("skull", 60, "born 1, attack 1, death 0.5"), 0, 0);
		p.templates.skullTemplate = new EnemyTemplateParam.SkullTemplate[] { skull };

		EnemyTemplateParam.CyclopTemplate cyclop = new EnemyTemplateParam.CyclopTemplate();
		cyclop.spawnType = TrackService.eSpawnType.earthR;
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.cyclop, capsule, 250,
			DemonModel("cyclop", 250, "alarm 1, attack 1.5, hide 1, pain 0.5, death 1", "Hips/Born"), 3, 1);
		p.templates.cyclopTemplate = new EnemyTemplateParam.CyclopTemplate[] { cyclop };

		// Its fromLevel and maxLive are 0, so it has no maxLiveByWave and appears only as a boss.
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.nesferatu, capsule, 250,
			DemonModel("nesferatu", 250, "born 2.5, shield_walk 2, walk 2, block 1, walk_block 2, unblock 1, alarm 2, attack 1,"
				+ " attack_p1 1, attack_1 2, parry 1, pain 0.5, kickout 1, death 2, addPain1 0.5, addPain2 0.5, addPain3 0.5, addPain4 0.5"), 0, 0);
		p.templates.nesferatuTemplate = new EnemyTemplateParam.NesferatuTemplate[] { NesferatuTemplate() };

		EnemyTemplateParam.PinheadTemplate pinhead = new EnemyTemplateParam.PinheadTemplate();
		pinhead.comingSpeed = 200;
		// Built with DemonObject rather than DemonModel so the Spikes bone gets its renderer
		// before DemonPrefab marks the model.
		GameObject pinheadModel = DemonObject("pinhead", 200, "born 1, walk 2, hairs 0.5, hairs_idle 1, hairs_parry 0.5, hairs_exit 0.5,"
			+ " attack 2, parry 1, pain1 0.5, pain2 0.5, pain3 0.5, kickout 0.8, death 1", "Spikes");
		// Spikes is a quad of 100 x 40, added to the model before it becomes a prefab.
		MakeRenderer(pinheadModel.transform.Find("Spikes").gameObject, 100, 40);
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.pinhead, capsule, 200, DemonPrefab(pinheadModel), 3, 1);
		p.templates.pinheadTemplate = new EnemyTemplateParam.PinheadTemplate[] { pinhead };

		EnemyTemplateParam.WitchTemplate witch = new EnemyTemplateParam.WitchTemplate();
		witch.spawnType = TrackService.eSpawnType.witch;
		witch.hideFx = new EffectManager.FxDescribe();
		witch.hitFx = new EffectManager.FxDescribe();
		witch.ghostMaterial = NamedMaterial("witchGhost");
		witch.diffuseMaterial = NamedMaterial("witch");
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.witch, capsule, 180,
			DemonModel("witch", 180, "born 1, idle 1, cast 1, laugh 1, mover 1, movel 1, death 1"), 4, 1);
		p.templates.witchTemplate = new EnemyTemplateParam.WitchTemplate[] { witch };

		EnemyTemplateParam.GrendelTemplate grendel = new EnemyTemplateParam.GrendelTemplate();
		grendel.spawnType = TrackService.eSpawnType.earthK;
		// A second model of its own. Only its Animation is kept, and that is the part the template
		// holds.
		grendel.startModel = DemonModel("grendelStart", 220, "stand 4").GetComponent<Animation>();
		grendel.startMat = NamedMaterial("grendelStart");
		grendel.realMat = NamedMaterial("grendel");
		grendel.bornSound = new SoundSystem.SoundDescr();
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.grendel, capsule, 220,
			DemonModel("grendel", 220, "stand 4, jumpPre 0.5, jump 1, preAttack 1, attack 1, stun 1, kickout 0.8, born 1,"
				+ " pain01 0.5, pain02 0.5, pain03 0.5, pain04 0.5, death 1"), 4, 1);
		p.templates.grendelTemplate = new EnemyTemplateParam.GrendelTemplate[] { grendel };

		EnemyTemplateParam.RiderTemplate rider = new EnemyTemplateParam.RiderTemplate();
		rider.spawnType = TrackService.eSpawnType.earthB;
		rider.bornTrack = MakeClip("riderBorn", 1);
		// The bone path is whatever RiderTemplate holds in bornBone, so the model has the bone
		// under the name the rider looks up.
		rider.cyclopModel = DemonModel("riderCyclop", 120, "idle 1, attack 1.5, pain 0.5, death 1", rider.bornBone);
		rider.projectileModel = DemonModel("riderSkull", 40, "idle 1");
		rider.collider.prefab = capsule;
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.rider, capsule, 250,
			DemonModel("rider", 250, "walk 1, death 1", rider.saddleBone), 5, 1);
		p.templates.riderTemplate = new EnemyTemplateParam.RiderTemplate[] { rider };

		EnemyTemplateParam.PortalTemplate portal = new EnemyTemplateParam.PortalTemplate();
		portal.spawnType = TrackService.eSpawnType.portal;
		portal.portalFx = new EffectManager.FxDescribe();
		portal.spawnFx = new EffectManager.FxDescribe();
		// An empty clip list gives one blank entry, which is skipped at the Length check, so the
		// portal has no clips and anim.clip stays null.
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.portal, capsule, 250, DemonModel("portal", 250, ""), 5, 1);
		p.templates.portalTemplate = new EnemyTemplateParam.PortalTemplate[] { portal };

		EnemyTemplateParam.RunnerTemplate runner = new EnemyTemplateParam.RunnerTemplate();
		runner.hp = 1;
		runner.spawnType = TrackService.eSpawnType.inner;
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.runner, capsule, 150,
			DemonModel("runner", 150, "walk 1, run 1, death 0.5"), 0, 0);
		p.templates.runnerTemplate = new EnemyTemplateParam.RunnerTemplate[] { runner };

		// Shares the necrophage template builder and clips, but spawns on earthB from level 6. Its
		// template still goes in necrophageTemplate.
		EnemyTemplateParam.NecrophageTemplate necrofather = NecrophageTemplate();
		necrofather.spawnType = TrackService.eSpawnType.earthB;
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.necrofather, capsule, 260,
			DemonModel("necrofather", 260, NecrophageClips(), "Hips/Born"), 6, 1);
		p.templates.necrophageTemplate = new EnemyTemplateParam.NecrophageTemplate[] { necrofather };

		EnemyTemplateParam.PigTemplate pigking = new EnemyTemplateParam.PigTemplate();
		pigking.spawnType = TrackService.eSpawnType.earthB;
		pigking.comingSpeed = 200;
		pigking.flags = (int)EnemyTemplateParam.eTemplateFlags.fatalitymarker;
		p = Demon(enemes, folder, BaseEnemy.eEnemyID.pigking, capsule, 220, DemonModel("pigking", 220, PigClips()), 6, 1);
		p.templates.pigTemplate = new EnemyTemplateParam.PigTemplate[] { pigking };

		// Marked only after every describer is under it.
		Engine.MarkPrefab(folder);
		folder.SetActiveRecursively(true);
		manager.enemes = enemes;
	}

	static string PigClips()
	{
		return "born 1, stand 1, startrun 0.5, walk 1, attack 1.2, pain 0.5, painAttack 0.8, painRun 0.5, painIdle 1, painStand 0.5,"
			+ " kickout 0.8, death 1";
	}

	static string NecrophageClips()
	{
		return "born 1, belchSit 1.5, standup 1, belch 1.5, walk 1, stand 1, attack 1, attackD 1.5, pain 0.5, pain2 0.5,"
			+ " painStr1 0.5, painStr2 0.5, painSit 0.5, kickout 0.8, shortdeath 1, death 1";
	}

	// its walk (TakeMoveFromAni) moves it only by the clip's root motion, which blank clips have not:
	// it attacks from where it stands, the farthest spawn point (2400) included
	static EnemyTemplateParam.NecrophageTemplate NecrophageTemplate()
	{
		EnemyTemplateParam.NecrophageTemplate t = new EnemyTemplateParam.NecrophageTemplate();
		t.explodeDistance = 2500;
		t.dustFx = new EffectManager.FxDescribe();
		t.dustKickFx = new EffectManager.FxDescribe();
		t.deathBurnFx = new EffectManager.FxDescribe();
		return t;
	}

	// one place to strike from, before the camera; the shield's and the death's art come from ItemManager and deathBatModel
	static EnemyTemplateParam.NesferatuTemplate NesferatuTemplate()
	{
		EnemyTemplateParam.NesferatuTemplate t = new EnemyTemplateParam.NesferatuTemplate();
		t.spawnType = TrackService.eSpawnType.boss;
		t.comingSpeed = 200;
		t.transparentMat = NamedMaterial("nesferatuGhost");
		t.untransparentMat = NamedMaterial("nesferatu");
		t.parryFx = new EffectManager.FxDescribe();
		EnemyTemplateParam.NesferatuTemplate.AttackPoint point = new EnemyTemplateParam.NesferatuTemplate.AttackPoint();
		point.pos = new Vector3(0, 0, 600);
		EnemyTemplateParam.NesferatuTemplate.AttackPoint.AttackDescr attack = new EnemyTemplateParam.NesferatuTemplate.AttackPoint.AttackDescr();
		attack.aniIndex = 1;
		attack.attackDirection = Vector2.right;
		point.attacks = new EnemyTemplateParam.NesferatuTemplate.AttackPoint.AttackDescr[] { attack };
		t.attackPoints = new EnemyTemplateParam.NesferatuTemplate.AttackPoint[] { point };
		t.deathBatModel = DemonModel("nesferatuBats", 250, "start 1.5, finish 1");
		return t;
	}

	// the describer of one demon: its model, a capsule of its height on the root bone, and the enemy level from
	// which waves bring up to maxLive of it (none when maxLive is 0)
	static EnemyPrefab Demon(EnemyPrefab[] enemes, GameObject folder, BaseEnemy.eEnemyID id, TouchEntityCapsule capsule,
		float height, GameObject model, int fromLevel, int maxLive)
	{
		EnemyPrefab p = MakeObject(id.ToString(), folder.transform, Vector3.zero).AddComponent<EnemyPrefab>();
		p.enemyId = id;
		p.geometry = new EnemyPrefab.GeometryDescribe();
		p.geometry.enemyModel = model;
		p.geometry.collider = new EnemyPrefab.GeometryDescribe.ColliderDescr(Vector3.zero, height);
		p.geometry.collider.prefab = capsule;
		p.magicData = new EnemyPrefab.MagicData();
		p.templates = new EnemyPrefab.TemplateDescribe();
		p.wavedata = new WaveGenerator.WaveData();
		// With maxLive 0, maxLiveByWave is left as the new WaveData holds it.
		if (maxLive > 0)
		{
			WaveGenerator.ValueByWave live = new WaveGenerator.ValueByWave();
			live.wave = fromLevel;
			live.val = maxLive;
			p.wavedata.maxLiveByWave = new WaveGenerator.ValueByWave[] { live };
		}
		// A repeated id would overwrite the earlier describer.
		enemes[(int)id] = p;
		return p;
	}

	static GameObject DemonModel(string name, float height, string clips, params string[] bones)
	{
		return DemonPrefab(DemonObject(name, height, clips, bones));
	}

	// a blank model of the given height: the clips ("name length, ..."; the first is the default one),
	// a "Hips" bone at half height with a quad, and the bones given by path ("Hips/Born")
	static GameObject DemonObject(string name, float height, string clips, params string[] bones)
	{
		GameObject root = MakeObject(name, null, Vector3.zero, playEnemes.defEnemyLayer);
		Animation anim = root.AddComponent<Animation>();
		foreach (string spec in clips.Split(','))
		{
			// Each entry must be exactly "name length". A missing length throws at parts[1], and
			// an extra space inside leaves parts[1] empty for float.Parse.
			string[] parts = spec.Trim().Split(' ');
			if (parts[0].Length == 0)
				continue;
			// The invariant culture keeps "0.5" from being misread on a device whose locale uses a
			// comma for decimals.
			AnimationClip clip = MakeClip(parts[0], float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
			anim.AddClip(clip, clip.name);
			// The first clip listed becomes the default one.
			if (anim.clip == null)
				anim.clip = clip;
		}
		// For example, height 200 puts Hips at y 100 with a quad 120 wide and 200 high.
		GameObject hips = MakeObject("Hips", root.transform, new Vector3(0, height * 0.5f, 0));
		MakeRenderer(hips, height * 0.6f, height);
		foreach (string path in bones)
		{
			Transform parent = root.transform;
			foreach (string bone in path.Split('/'))
			{
				// Existing bones are reused, so "Hips/Born" hangs Born under the Hips made above,
				// and shared prefixes are made once.
				Transform child = parent.Find(bone);
				if (child == null)
					child = MakeObject(bone, parent, Vector3.zero).transform;
				parent = child;
			}
		}
		return root;
	}

	static GameObject DemonPrefab(GameObject root)
	{
		Engine.MarkPrefab(root);
		root.SetActiveRecursively(true);
		return root;
	}

	// the touch collider of the demons: a capsule along the bone's up, its radius 0.3 of its height (SetSize)
	static TouchEntityCapsule DemonCapsule()
	{
		GameObject go = MakeObject("capsule", null, Vector3.zero);
		TouchEntityCapsule c = go.AddComponent<TouchEntityCapsule>();
		c.tapReaction = true;
		c.slideReaction = true;
		c.radius = 0.3f;
		c.height = 1;
		Engine.MarkPrefab(go);
		go.active = true;
		return c;
	}
}
