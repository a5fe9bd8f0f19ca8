/*
 * Tests of spell casting. Each test builds a TestGame through Session, which gives the listed
 * upgrades on the menu, taps play, stops the waves, clears the demons and lets pigs come in. It
 * then drives the game through the host with buttons, drawn symbols and taps at projected world
 * points, and checks the resulting state of the touch controller, spell slots, demons and time
 * scale.
 */
using UnityEngine;
using Xunit;

public class MagicTests
{
	// the player's `draw` points of the symbols (pixels of the 1024 x 768 screen)
	static readonly Vector2[] v = Points(400, 500, 500, 400, 600, 500);
	static readonly Vector2[] square = Points(400, 300, 600, 300, 600, 500, 400, 500, 400, 300);
	static readonly Vector2[] z = Points(400, 500, 600, 500, 400, 300, 600, 300);
	/// <summary>
	/// The apex is 173 pixels above a base 200 wide, which is 200 × √3 / 2 rounded, so the three
	/// sides are about equal.
	/// </summary>
	static readonly Vector2[] triangle = Points(400, 300, 600, 300, 500, 473, 400, 300);
	/// <summary>
	/// A zigzag that the test at the end of the recognition test expects to match no symbol.
	/// </summary>
	static readonly Vector2[] scribble = Points(300, 300, 350, 420, 420, 310, 520, 450, 560, 330, 650, 440);

	/// <summary>
	/// Takes a flat list of x, y pairs: six numbers give three points. With an odd count the
	/// integer division drops the last value.
	/// </summary>
	static Vector2[] Points(params float[] xy)
	{
		Vector2[] p = new Vector2[xy.Length / 2];
		for (int i = 0; i < p.Length; i++)
		{
			p[i] = new Vector2(xy[2 * i], xy[2 * i + 1]);
		}
		return p;
	}

	// a session with the magic upgrades given (an id once a level), the waves stopped, and two pigs coming
	static TestGame Session(BaseEnemy[] pigs, params string[] upgrades)
	{
		TestGame g = new TestGame();
		g.Wait(8);
		foreach (string id in upgrades)
		{
			// Upgrades are given before the tap on play, so the fight starts with them.
			UpgradeService.instance.ChitUpgrade(id, true);
		}
		g.Tap("play");
		WaveGenerator.instance.automaticWave = false;
		WaveGenerator.instance.ReleaseAllWaves();
		EnemesManager.instance.ReleaseAllEnemes();
		g.Wait(1);
		for (int i = 0; i < pigs.Length; i++)
		{
			// Pig i is placed at x = -200 + 400 × i, so -200 and 200 for two pigs and -200 for
			// one. An empty array spawns none.
			pigs[i] = Spawn(BaseEnemy.eEnemyID.pig, -200 + 400 * i);
		}
		g.Wait(4);
		return g;
	}

	static BaseEnemy Spawn(BaseEnemy.eEnemyID id, float x)
	{
		// The null is typed as SpecialParam[], so the call binds to that parameter list with no
		// special parameters.
		int code = EnemesManager.instance.SpawnMonster(id, new Vector3(x, 0, 1200), (BaseEnemy.SpecialParam[])null);
		return EnemesManager.instance.GetEnemy(code);
	}

	static void Draw(TestGame g, params Vector2[][] symbols)
	{
		foreach (Vector2[] s in symbols)
		{
			// Symbols are sent one after another in the order given, so several of them form a
			// chain, such as v then square.
			g.host.Draw(s, 0.1f);
		}
	}

	static void TapOn(TestGame g, Vector3 worldPos)
	{
		// The tap uses only x and y of the projected pixel point.
		Vector3 p = Camera.main.WorldToScreenPoint(worldPos);
		g.host.Tap(p.x, p.y, Engine.frameTime);
	}

	static bool Gone(BaseEnemy e)
	{
		// A demon counts as gone when the manager no longer holds it or when it is no longer
		// alive.
		return !EnemesManager.instance.IsHaveEnemy(e) || !e.IsAlive();
	}

	[Fact]
	public void CastButtonAndDrawnChainFreezeTheDemonsAndATapShattersTheIce()
	{
		BaseEnemy[] pigs = new BaseEnemy[2];
		using (TestGame g = Session(pigs, "ma"))
		{
			g.Tap("cast");
			Assert.Equal(TouchController.eState.drawSymbol, TouchController.instance.State);
			Assert.True(Time.timeScale < 0.1f);

			Draw(g, v, square);
			g.Wait(0.5f);
			Assert.Equal(TouchController.eState.attack, TouchController.instance.State);
			IceRock ice = pigs[0].RootBone.GetComponentInChildren<IceRock>();
			Assert.NotNull(ice);
			// Both pigs are paused while the ice is found under pig 0 alone.
			Assert.True(pigs[0].isPaused && pigs[1].isPaused);

			TapOn(g, ice.transform.position);
			g.Wait(0.2f);
			Assert.True(Gone(pigs[0]));
			g.Wait(3);
			// About 3.2 s after the shatter, the other pig moves again.
			Assert.False(pigs[1].isPaused);
		}
	}

	[Fact]
	public void MagicButtonsShowByLevelCastAtOnceAndCoolDownByLevel()
	{
		BaseEnemy[] pigs = new BaseEnemy[2];
		using (TestGame g = Session(pigs, "ma", "mc", "mc", "mc"))
		{
			// One "ma" and three "mc" are given. The test expects no second button, but a third
			// one.
			Assert.Null(g.Button("magic2"));
			MagicLine line = GuiManager.instance.magicLine;

			g.Tap("magic3");
			g.Wait(1);
			Assert.True(Gone(pigs[0]) && Gone(pigs[1]));
			Assert.True(line.slots[2].IsCooldown);

			BaseEnemy pig = Spawn(BaseEnemy.eEnemyID.pig, 0);
			g.Wait(4);
			g.Tap("magic3");
			g.Wait(1);
			// The tap on magic3 is made while its slot still cools down, and the new pig survives
			// it.
			Assert.False(Gone(pig));

			g.Tap("magic1");
			g.Wait(0.5f);
			Assert.NotNull(pig.RootBone.GetComponentInChildren<IceRock>());
			g.Wait(5);
			Assert.False(line.slots[2].IsCooldown);
			// By this point about 5.5 s have passed since magic1 was tapped.
			Assert.True(line.slots[0].CooldownProgress > 0.75f);
		}
	}

	[Fact]
	public void DrawnSymbolsAreRecognisedAScribbleAndAChainNoRecipeBeginsCastNothing()
	{
		BaseEnemy[] pigs = new BaseEnemy[1];
		using (TestGame g = Session(pigs, "ma"))
		{
			// Holds the id of the last drawn symbol, or null when nothing matched.
			SymbolObject drawn = SymbolBase.instance.userSymbols[0];
			g.Tap("cast");

			// a closed symbol may be drawn from any corner, either way round: it is known, but begins no recipe
			Draw(g, Points(400, 500, 600, 500, 600, 300, 400, 300, 400, 500));
			Assert.Equal("square", drawn.symbolId);
			Draw(g, scribble);
			Assert.Null(drawn.symbolId);
			// time slow begins the chain of lightning, whose slot has no level
			Draw(g, z);
			Assert.Equal("z", drawn.symbolId);
			g.Wait(1);
			Assert.Equal(TouchController.eState.drawSymbol, TouchController.instance.State);
			Assert.False(MagicManager.instance.IsSpellDuration());
			// The pig keeps its full 10 hit points, so nothing was cast.
			Assert.Equal(10.0f, pigs[0].hits.Hp);
		}
	}

	[Fact]
	public void TheFirstPartsOfChainsCastHealAndTimeSlowAndTheWholeChainLightning()
	{
		BaseEnemy[] pigs = new BaseEnemy[2];
		using (TestGame g = Session(pigs, "ma", "mb"))
		{
			g.Tap("cast");
			Draw(g, v);
			g.Wait(1);
			// Heal is checked by the five bonus objects that are in the scene one second later.
			Assert.Equal(5, UnityEngine.Object.FindSceneObjectsOfType(typeof(BaseBonus)).Length);

			g.Wait(1);
			g.Tap("cast");
			Draw(g, z, triangle);
			g.Wait(1);
			Assert.True(Gone(pigs[0]) && Gone(pigs[1]));
			Assert.Equal(GameStats.eKillType.spell, pigs[0].killType);

			g.Wait(2);
			BaseEnemy pig = Spawn(BaseEnemy.eEnemyID.pig, 0);
			g.Wait(4);
			g.Tap("cast");
			Draw(g, z);
			g.Wait(1);
			// One second after z alone, time stands still. Six seconds later it runs at normal
			// speed again.
			Assert.Equal(0.0f, Time.timeScale);
			Assert.Equal(1.0f, pig.hits.Hp);
			g.Wait(6);
			Assert.Equal(1.0f, Time.timeScale);
		}
	}

	[Fact]
	public void AWitchStealsTheSpellOfAButtonAndGivesItBackWhenKilled()
	{
		using (TestGame g = Session(new BaseEnemy[0], "ma"))
		{
			BaseEnemy witch = Spawn(BaseEnemy.eEnemyID.witch, 200);
			g.Wait(4);
			MagicLine.MagicSlot slot = GuiManager.instance.magicLine.slots[0];
			g.Tap("magic1");
			g.Wait(0.5f);
			Assert.True(slot.IsCooldown);
			Assert.Null(witch.RootBone.GetComponentInChildren<IceRock>());

			// Up to 300 frames, which is 10 s at 1/30 s a frame. The witch is tapped only while
			// she is alive and vulnerable.
			for (int f = 0; f < 300 && EnemesManager.instance.IsHaveEnemy(witch); f++)
			{
				if (witch.IsAlive() && witch.IsVulnerability())
				{
					Vector2 p = witch.AutoTapPos;
					g.host.Tap(p.x, p.y, Engine.frameTime);
				}
				g.Wait(Engine.frameTime);
			}
			g.Wait(1);
			BaseBonus drop = null;
			// The last bonus of the magic type is kept. Its takedParam must name the freeze spell,
			// and tapping it ends the slot's cooldown.
			foreach (BaseBonus b in UnityEngine.Object.FindSceneObjectsOfType(typeof(BaseBonus)))
			{
				if (b.bonusType == BaseBonus.eBonus.magic)
					drop = b;
			}
			Assert.Equal((int)MagicManager.eSpell.freeze, drop.takedParam);
			TapOn(g, drop.transform.position);
			g.Wait(1);
			Assert.False(slot.IsCooldown);
		}
	}
}
