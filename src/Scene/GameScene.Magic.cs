using UnityEngine;

// The start: magic. The symbols a drawn stroke is matched with (lines of angles: 0 = right, counter-clockwise),
// the spell recipes (chains of symbols), the spell slots, the spells' parameters and the prefabs of the ice on a
// frozen demon; the HUD's magic line with buttons magic1..3 and their cooldown bars, and the flying icon.
// A drawn chain is taken only while it begins a recipe of a slot's spell (MagicManager.ValidateSymbolChain),
// so heal and time slow are the first parts of the freeze and lightning chains.
public static partial class GameScene
{
	internal static MagicManager magicManager;
	internal static SymbolBase symbolBase;
	internal static MagicLine magicLine;

	static partial void BuildMagic()
	{
		magicManager = gameRoot.transform.Find("MagicManager").GetComponent<MagicManager>();
		BuildSymbols();
		BuildSpells();
		BuildMagicLine();
		// the icon of a spell that flies between a button and a witch or a dropped spell
		interfaceManager.flyIcon.iconPrefab = MagicPrefab(MakeObject("FlyIcon", null, Vector3.zero, guiLayer), 1, 1);
	}

	static void BuildSymbols()
	{
		symbolBase = Add<SymbolBase>("SymbolBase");
		// Angles are lines in drawing order. "v" is 315 then 45: down-right, then up-right.
		symbolBase.symbols = new SymbolBase.SymbolTemplate[]
		{
			MagicSymbol("v", SymbolBase.SymbolTemplate.eFlags.none, 315, 45),
			MagicSymbol("z", SymbolBase.SymbolTemplate.eFlags.none, 0, 225, 0),
			MagicSymbol("square", SymbolBase.SymbolTemplate.eFlags.cicled_reversed, 0, 90, 180, 270),
			MagicSymbol("triangle", SymbolBase.SymbolTemplate.eFlags.cicled_reversed, 0, 120, 240)
		};

		// the drawn symbols of a chain, in a row on the interface: no symbol and no mesh until one is drawn
		symbolBase.userSymbols = new SymbolObject[2];
		// Two places, as many as the longest recipe ("v+square", "z+triangle") holds.
		for (int i = 0; i < symbolBase.userSymbols.Length; i++)
		{
			GameObject go = MakeObject("symbol" + (i + 1), symbolBase.transform, screenOrigin + new Vector3(512, 600, 0), new Vector3(128, 128, 1), guiLayer);
			MeshFilter filter = go.AddComponent<MeshFilter>();
			filter.sharedMesh = new Mesh();
			SymbolObject symbol = go.AddComponent<SymbolObject>();
			symbol.refRender = MakeRenderer(go, 0, 0);
			symbol.refMeshFilter = filter;
			symbol.symbolId = null;
			symbolBase.userSymbols[i] = symbol;
		}
	}

	static SymbolBase.SymbolTemplate MagicSymbol(string id, SymbolBase.SymbolTemplate.eFlags flags, params float[] angles)
	{
		SymbolBase.SymbolTemplate s = new SymbolBase.SymbolTemplate();
		s.id = id;
		s.flags = flags;
		s.lines = new SymbolBase.SymbolTemplate.LineTemplate[angles.Length];
		for (int i = 0; i < angles.Length; i++)
		{
			s.lines[i] = new SymbolBase.SymbolTemplate.LineTemplate();
			s.lines[i].angle = angles[i];
			// Each line counts once.
			s.lines[i].quantity = 1;
		}
		return s;
	}

	static void BuildSpells()
	{
		// Recipes name symbols by their MagicSymbol ids, joined by '+'. An id missing from
		// symbolBase.symbols would not match.
		magicManager.magic = new MagicManager.CastDescribe[]
		{
			MagicRecipe(MagicManager.eSpell.heal, "heal", "v"),
			MagicRecipe(MagicManager.eSpell.freeze, "freeze", "v+square"),
			MagicRecipe(MagicManager.eSpell.timeslow, "timeslow", "z"),
			MagicRecipe(MagicManager.eSpell.lighting, "lighting", "z+triangle"),
			MagicRecipe(MagicManager.eSpell.thunder, "thunder", "triangle")
		};
		// The slot order is the button order, magic1..3.
		magicManager.spellSlots = new MagicManager.SpellSlot[]
		{
			SpellSlot(MagicManager.eSpell.freeze),
			SpellSlot(MagicManager.eSpell.lighting),
			SpellSlot(MagicManager.eSpell.thunder)
		};

		magicManager.thunderParams = new MagicManager.SpellThunderParams();
		CameraShaker.ShakeDescribe shake = new CameraShaker.ShakeDescribe();
		shake.timeout = 0.5f;
		shake.verticalWave = new CameraShaker.WaveDescribe[] { new CameraShaker.WaveDescribe(0.2f, 1.0f) };
		shake.horizontalWave = new CameraShaker.WaveDescribe[] { new CameraShaker.WaveDescribe(0.25f, 0.5f) };
		magicManager.thunderParams.camShake = shake;
		magicManager.lightingParams = new MagicManager.SpellLightingParams();
		magicManager.freezeParams = new MagicManager.SpellFreezeParams();
		magicManager.timeslowParams = new MagicManager.SpellTimeslowParams();

		IceRockParams ice = new IceRockParams();
		ice.iceRockPrefab = IceRockPrefab();
		ice.colliderPrefab = IceColliderPrefab();
		ice.breakIcePrefab = IceBreakPrefab();
		magicManager.iceRockParams = ice;
	}

	static MagicManager.CastDescribe MagicRecipe(MagicManager.eSpell spell, string name, string symbols)
	{
		MagicManager.CastDescribe c = new MagicManager.CastDescribe();
		c.castId = spell;
		c.castName = name;
		c.symbolSequence = symbols;
		return c;
	}

	// the ice around a frozen demon: its appearing clip
	static IceRock IceRockPrefab()
	{
		GameObject go = MakeObject("IceRock", null, Vector3.zero, 0);
		MakeRenderer(go, 200, 200);
		IceRock rock = go.AddComponent<IceRock>();
		rock.refAni = go.AddComponent<Animation>();
		rock.refAni.clip = MakeClip("freeze", 0.3f);
		MagicPrefab(go);
		return rock;
	}

	// the touch target of the ice (IceRock sizes it)
	static TouchEntityCollider IceColliderPrefab()
	{
		GameObject go = MakeObject("IceCollider", null, Vector3.zero, 0);
		TouchEntitySphere sphere = go.AddComponent<TouchEntitySphere>();
		sphere.radius = 1.0f;
		sphere.tapReaction = true;
		sphere.slideReaction = true;
		MagicPrefab(go);
		return sphere;
	}

	// the shattered ice: plays its clip, then fades away
	static AnimToPhysicBehaviour IceBreakPrefab()
	{
		GameObject go = MakeObject("IceBreak", null, Vector3.zero, 0);
		MakeRenderer(go, 200, 200);
		Animation ani = go.AddComponent<Animation>();
		ani.clip = MakeClip("break", 0.3f);
		AnimToPhysicBehaviour shatter = go.AddComponent<AnimToPhysicBehaviour>();
		shatter.aniToPhys = new AnimToPhysic();
		shatter.aniToPhys.refAni = ani;
		shatter.aniToPhys.aniName = "break";
		// No pieces, so the shatter has nothing to hand over to physics.
		shatter.aniToPhys.pices = new AnimToPhysic.Pice[0];
		MagicPrefab(go);
		return shatter;
	}

	// a prefab: built inactive and wired, kept out of the scene, then set active (a quad of w x h when w > 0)
	static GameObject MagicPrefab(GameObject go, float w, float h)
	{
		MakeRenderer(go, w, h);
		return MagicPrefab(go);
	}

	static GameObject MagicPrefab(GameObject go)
	{
		Engine.MarkPrefab(go);
		go.active = true;
		return go;
	}

	// buttons magic1..3 for the spell slots (shown by the ma, mb, mc upgrades), each with its cooldown bar
	static void BuildMagicLine()
	{
		GameObject root = MakeObject("MagicLine", guiManager.transform, Vector3.zero);
		magicLine = root.AddComponent<MagicLine>();
		guiManager.magicLine = magicLine;
		// One button per spell slot.
		magicLine.slots = new MagicLine.MagicSlot[magicManager.spellSlots.Length];
		for (int i = 0; i < magicLine.slots.Length; i++)
		{
			MagicManager.eSpell spell = magicManager.spellSlots[i].spell;
			string id = "magic" + (i + 1);
			// y is 250 + 120 * i: 250, 370, 490.
			ScreenButton button = MakeButton(id, root.transform, new Vector3(70, 250 + 120 * i, 0), 100, 100,
				magicManager.GetSpellById(spell).castName, magicLine, eBaseEventType.buttonActivate, id);
			Localize(button.textMesh);
			GuiProgress progress = button.gameObject.AddComponent<GuiProgress>();
			// The cooldown quad sits at z -0.5 on the button, the same size as the button.
			progress.layers = new Transform[] { MakeRenderer(MakeObject("cooldown", button.transform, new Vector3(0, 0, -0.5f)), 100, 100).transform };

			MagicLine.MagicSlot slot = new MagicLine.MagicSlot();
			slot.button = progress;
			slot.spellId = spell;
			// Every slot gets the same three cooldowns.
			slot.cooldown = new float[] { 30.0f, 20.0f, 10.0f };
			magicLine.slots[i] = slot;
		}
	}
}
