using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Xunit;

public class EnemyTests
{
	// Each demon, spawned as a wave's spawner does, goes through its states to its attack and dies under taps;
	// the boss shows its shield on the boss bar, then its health, down to none
	[Fact]
	public void EveryDemonAttacksAndDies()
	{
		using (TestGame g = new TestGame())
		{
			StartFight(g);
			GuiProgress bar = GuiManager.instance.bossProgress;
			List<string> barShows = new List<string>();
			// Records what the boss bar shows each frame it is active, dropping a repeat of the
			// last entry, so the list holds only the changes asserted at the end.
			Engine.onFrameEnd += delegate
			{
				// Layer 1 counts as the shield; a progress below 1 counts as a hit on that layer.
				string show = bar.ProgressLayer == 1 ? (bar.Progress < 1 ? "shield hit" : "shield") : (bar.Progress < 1 ? "health hit" : "health");
				if (bar.gameObject.active && (barShows.Count == 0 || barShows[barShows.Count - 1] != show))
					barShows.Add(show);
			};
			// Walks every id from 0 to the length of the enemy table, so the cast assumes that
			// table is indexed by eEnemyID value; the EnemyId check below catches a mismatch.
			for (int id = 0; id < EnemesManager.instance.enemes.Length; id++)
			{
				BaseEnemy.eEnemyID demon = (BaseEnemy.eEnemyID)id;
				BaseEnemy e = Spawn(demon);
				Assert.True(e != null, demon + " is not spawned");
				Assert.Equal(demon, e.EnemyId);
				// the portal's attack is the runner it lets out, the rider's the skull its cyclop throws
				Assert.True(WaitFor(g, 40, delegate
				{
					switch (demon)
					{
					case BaseEnemy.eEnemyID.portal: return EnemesManager.instance.GetLiveEnemesQuantity(BaseEnemy.eEnemyID.runner) > 0;
					case BaseEnemy.eEnemyID.rider: return EnemesManager.instance.GetLiveEnemesQuantity(BaseEnemy.eEnemyID.skull) > 0;
					default: return e.State == BaseEnemy.EnemyState.attack;
					}
				}), demon + " does not attack");

				if (demon == BaseEnemy.eEnemyID.portal)
				{
					// it cannot be hit: it closes when its spawns are out
					Assert.True(WaitFor(g, 30, delegate { return Gone(e); }), "the portal stays open");
				}
				else
				{
					// its attack may take it away (the necrophage's leap): then another one
					bool killed = TapDown(g, e);
					// Up to three more spawns, so four tries in all.
					for (int i = 0; i < 3 && !killed; i++)
						killed = TapDown(g, Spawn(demon));
					Assert.True(killed, demon + " is not killed");
				}
				// Clearing and waiting half a second lets the next demon start on an empty field.
				EnemesManager.instance.ReleaseAllEnemes();
				g.Wait(0.5f);
			}
			Assert.Equal(new string[] { "shield", "shield hit", "health", "health hit" }, barShows.ToArray());
			// Once every demon is down, the bar ends empty.
			Assert.Equal(0f, bar.Progress);
		}
	}

	// the rules of hits that differ by demon: the pig's pain runs its three clips; the pinhead's spikes wound the
	// player and take a hit barely; a killed necrophage trembles until hit again; the boss fades only in the
	// second half of its alarm (EffectAnimAlphaBlend keeps its start time)
	[Fact]
	public void DemonHitRules()
	{
		using (TestGame g = new TestGame())
		{
			StartFight(g);
			BaseEnemy pig = Spawn(BaseEnemy.eEnemyID.pig);
			// The tap lands while the pig is coming, which is what starts its pain clips.
			Assert.True(WaitFor(g, 20, delegate { return pig.State == BaseEnemy.EnemyState.coming; }));
			TapAt(g, pig);
			List<string> clips = new List<string>();
			// Logs each new clip while the pig is in pain; ends when it leaves that state.
			WaitFor(g, 10, delegate
			{
				string clip = pig.ani.CurrentClipName;
				if (pig.State == BaseEnemy.EnemyState.pain && (clips.Count == 0 || clips[clips.Count - 1] != clip))
					clips.Add(clip);
				return pig.State != BaseEnemy.EnemyState.pain;
			});
			Assert.Equal(new string[] { "painRun", "painIdle", "painStand" }, clips.ToArray());
			EnemesManager.instance.ReleaseAllEnemes();

			BaseEnemy pinhead = Spawn(BaseEnemy.eEnemyID.pinhead);
			Assert.True(WaitFor(g, 20, delegate { return pinhead.ani.CurrentClipName == "hairs_idle"; }));
			int health = PlayerController.instance.health.cur;
			TapAt(g, pinhead);
			// A tap on the raised spikes costs the player exactly one health.
			Assert.Equal(health - 1, PlayerController.instance.health.cur);
			// 10 - 0.01 compared to three decimals: the tap took only 0.01 of its health.
			Assert.Equal(10f - 0.01f, pinhead.hits.Hp, 3);
			Assert.Equal(BaseEnemy.EnemyState.block, pinhead.State);
			EnemesManager.instance.ReleaseAllEnemes();
			g.Wait(0.5f);

			// the level's block idle time for it, read the same on a device that writes 0,5
			CultureInfo culture = CultureInfo.CurrentCulture;
			// de-DE writes the decimal separator as a comma, so "0.5" would misread if the param
			// were parsed with the current culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				BaseEnemy.SpecialParam idle = new BaseEnemy.SpecialParam();
				idle.paramId = BaseEnemy.ESpecParamId.blockIdleTime;
				idle.paramValue = "0.5";
				pinhead = EnemesManager.instance.GetEnemy(EnemesManager.instance.SpawnMonster(BaseEnemy.eEnemyID.pinhead, new Vector3(0, 0, 1200), new BaseEnemy.SpecialParam[] { idle }));
				Assert.True(WaitFor(g, 20, delegate { return pinhead.ani.CurrentClipName == "hairs_idle"; }));
				float start = Time.time;
				Assert.True(WaitFor(g, 3, delegate { return pinhead.ani.CurrentClipName != "hairs_idle"; }));
				// Both sides are rounded to one decimal, so the idle has to last between about
				// 0.45 and 0.55 seconds.
				Assert.Equal(0.5f, Time.time - start, 1);
			}
			finally
			{
				// Restored in finally so a failed assert does not leave de-DE for later tests.
				CultureInfo.CurrentCulture = culture;
			}
			EnemesManager.instance.ReleaseAllEnemes();

			BaseEnemy necrophage = Spawn(BaseEnemy.eEnemyID.necrophage);
			Assert.True(WaitFor(g, 1, delegate { return necrophage.State == BaseEnemy.EnemyState.born; }));
			// At most 60 taps, stopping once its health reaches 0.
			for (int i = 0; i < 60 && necrophage.hits.Hp > 0; i++)
				TapAt(g, necrophage);
			Assert.Equal(BaseEnemy.EnemyState.deathPrepare, necrophage.State);
			// A full second after its health ran out it is still alive, in deathPrepare.
			g.Wait(1);
			Assert.True(necrophage.IsAlive());
			TapAt(g, necrophage);
			g.Wait(0.2f);
			Assert.True(Gone(necrophage));
			EnemesManager.instance.ReleaseAllEnemes();

			BaseEnemy boss = Spawn(BaseEnemy.eEnemyID.nesferatu);
			Assert.True(WaitFor(g, 20, delegate { return boss.State == BaseEnemy.EnemyState.alarm; }));
			// Reading material gives the renderer its own copy once; later reads return that same
			// copy.
			Material body = boss.ModelAnim.transform.Find("Hips").renderer.material;
			// 0.3 seconds into the alarm the body is still opaque.
			g.Wait(0.3f);
			Assert.Equal(1f, body.color.a);
			Assert.True(WaitFor(g, 3, delegate { return boss.State == BaseEnemy.EnemyState.ambush; }));
			Assert.Equal(0f, body.color.a);
			EnemesManager.instance.ReleaseAllEnemes();
			g.Wait(0.5f);

			// a hit on its shield as it comes puts the boss in its block, which lets out one bat after a second
			boss = Spawn(BaseEnemy.eEnemyID.nesferatu);
			Assert.True(WaitFor(g, 20, delegate { return boss.State == BaseEnemy.EnemyState.coming; }));
			TapAt(g, boss);
			Assert.Equal(BaseEnemy.EnemyState.block, boss.State);
			// 1.5 seconds covers the one-second delay; exactly one bat must be out.
			g.Wait(1.5f);
			Assert.Equal(1, EnemesManager.instance.GetLiveEnemesQuantity(BaseEnemy.eEnemyID.bat));
		}
	}

	// taps the demon until it is gone: killed or not
	static bool TapDown(TestGame g, BaseEnemy e)
	{
		// f steps by 2 up to 30 * 60 = 1800, so at most 900 taps.
		for (int f = 0; f < 30 * 60 && !Gone(e); f += 2)
			TapAt(g, e);
		// Leaving the field counts as gone but not as killed: health must be exactly 0.
		return Gone(e) && e.hits.Hp == 0;
	}

	// dead, away, or removed (a removed demon is inactive and compares equal to null)
	static bool Gone(BaseEnemy e)
	{
		return e == null || !e.IsAlive();
	}

	// a session with waves stopped and the player strong enough to watch every attack
	static void StartFight(TestGame g)
	{
		// Eight seconds bring the boot to the main menu, as the menu tests wait too.
		g.Wait(8);
		g.Tap("play");
		WaveGenerator.instance.automaticWave = false;
		WaveGenerator.instance.ReleaseAllWaves();
		EnemesManager.instance.ReleaseAllEnemes();
		// Health of 100 lets the player survive every demon's attack in turn.
		PlayerController.instance.health.max = 100;
		PlayerController.instance.health.cur = 100;
		g.Wait(1);
	}

	// as LEnemySpawner does: on a spawn point of its kind; the inner ones where they are let out
	static BaseEnemy Spawn(BaseEnemy.eEnemyID demon)
	{
		// A null params array: the demon spawns with no special params.
		int code = EnemesManager.instance.SpawnMonster(demon, new Vector3(0, 0, 1200), (BaseEnemy.SpecialParam[])null);
		return EnemesManager.instance.GetEnemy(code);
	}

	static void TapAt(TestGame g, BaseEnemy e)
	{
		Vector2 p = e.AutoTapPos;
		g.host.Tap(p.x, p.y, Engine.frameTime);
	}

	/// <summary>
	/// Checks before each step of one frame and once more at the end; seconds are game time, not
	/// wall time.
	/// </summary>
	static bool WaitFor(TestGame g, float seconds, Func<bool> done)
	{
		for (float t = 0; t < seconds; t += Engine.frameTime)
		{
			if (done())
				return true;
			g.Wait(Engine.frameTime);
		}
		return done();
	}
}
