/*
 * Plays sessions through the scene by way of shared helpers, then checks lower-level rules
 * directly. Session boots, marks every lesson wave complete, turns off critical hits and bosses,
 * grants the given upgrades and taps play. The caller owns the returned TestGame and disposes it.
 * WaitFor steps game time frame by frame until a condition holds. Demons walks EnemesManager's
 * linked list of enemies for those a touch can hurt, and WaitDemon, Fight and SliceTwoPigs pick
 * targets from it. Tests in the rules region drive Timer, BonusManager, MessageSystem and
 * ListEntity directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// A session played through the scene: waves, taps and slices at the demons, charge and combos, fatality, hurt and
// death, drops, pause; then the rules they rest on.
public class PlayTests
{
	#region session helpers
	// a player who has done the lessons (the scripted waves) plays from the menu, with these upgrades (as bought);
	// no critical hits, so that a hit takes what HitPower says, and no boss in the waves
	static TestGame Session(params string[] upgrades)
	{
		TestGame g = new TestGame();
		// The tuning below is applied after boot and before play, so the first wave is generated
		// under it.
		g.Wait(8);
		PlayerController.instance.criticalChance = 0;
		WaveGenerator.instance.bossData.bossChance = 0;
		foreach (WavePrefabSet lesson in WaveGenerator.instance.wavePrefabs)
		{
			lesson.SetComplete(true);
		}
		foreach (string u in upgrades)
		{
			UpgradeService.instance.ChitUpgrade(u, true);
		}
		g.Tap("play");
		return g;
	}

	static bool WaitFor(TestGame g, Func<bool> cond, float seconds)
	{
		// The budget is counted in game frames, each step adding Engine.frameTime. The return
		// value re-checks cond, so a condition met on the last frame still counts.
		for (float t = 0; t < seconds && !cond(); t += Engine.frameTime)
		{
			g.Wait(Engine.frameTime);
		}
		return cond();
	}

	// the demons on the field that a touch can hurt
	static List<BaseEnemy> Demons(BaseEnemy.eEnemyID id)
	{
		List<BaseEnemy> list = new List<BaseEnemy>();
		for (BaseEnemy e = EnemesManager.instance.enemyRoot; e != null; e = e.next)
		{
			// An id of undefined matches every kind. Demons still in init or inactive state, or
			// not vulnerable, are left out even when alive.
			if ((id == BaseEnemy.eEnemyID.undefined || e.EnemyId == id) && e.IsAlive() && e.State != BaseEnemy.EnemyState.init
				&& e.State != BaseEnemy.EnemyState.inactive && e.IsVulnerability())
			{
				list.Add(e);
			}
		}
		return list;
	}

	// an unhurt one in that state
	static BaseEnemy WaitDemon(TestGame g, BaseEnemy.eEnemyID id, BaseEnemy.EnemyState state)
	{
		BaseEnemy found = null;
		WaitFor(g, delegate
		{
			// "Unhurt" means current Hp equals full health, so tests can compute damage from a
			// known start.
			found = Demons(id).Find(delegate(BaseEnemy e) { return e.State == state && e.hits.Hp == e.hits.health; });
			return found != null;
		}, 30);
		// Fails with the kind and state in the message when none shows within thirty seconds.
		Assert.True(found != null, "no " + id + " " + state);
		return found;
	}

	static void TapOn(TestGame g, BaseEnemy e, float seconds)
	{
		Vector2 p = e.AutoTapPos;
		// The tap is held for the given seconds, and a longer hold repeats hits.
		g.host.Tap(p.x, p.y, seconds);
	}

	// taps the demons, the nearest first, until cond holds
	static bool Fight(TestGame g, Func<bool> cond, float seconds)
	{
		// The limit is real time, which Time.timeScale does not affect, so slowed or paused game
		// time does not stretch it.
		float end = Time.realtimeSinceStartup + seconds;
		while (!cond() && Time.realtimeSinceStartup < end)
		{
			BaseEnemy target = null;
			foreach (BaseEnemy e in Demons(BaseEnemy.eEnemyID.undefined))
			{
				// The demon nearest the player by GetPlayerDistance is tapped first.
				if (target == null || e.GetPlayerDistance() < target.GetPlayerDistance())
					target = e;
			}
			if (target != null)
			{
				TapOn(g, target, Engine.frameTime);
			}
			// After each tap it waits up to 0.2 seconds of game time for cond before choosing
			// again.
			WaitFor(g, cond, 0.2f);
		}
		return cond();
	}

	// every swipe through two unhurt pigs hits both: they die in the same swipe; answers the kills before it
	static int SliceTwoPigs(TestGame g)
	{
		List<BaseEnemy> pigs = null;
		Assert.True(WaitFor(g, delegate
		{
			pigs = Demons(BaseEnemy.eEnemyID.pig).FindAll(delegate(BaseEnemy e) { return e.hits.Hp == e.hits.health; });
			return pigs.Count >= 2;
		}, 30), "no two pigs");
		int kills = GameStats.instance.EnemesKillCount;
		for (int i = 0; i < 20 && pigs[0].hits.Hp > 0 && pigs[1].hits.Hp > 0; i++)
		{
			g.Wait(0.2f);
			Vector2 a = pigs[0].AutoTapPos;
			Vector2 b = pigs[1].AutoTapPos;
			// The swipe runs 60 pixels past each pig along the line between them. With a=(100,200)
			// and b=(300,200), dir=(60,0) and the swipe goes from (40,200) to (360,200).
			Vector2 dir = (b - a).normalized * 60;
			// The count is taken before each swipe, so the returned value is the kill count before
			// the swipe that killed both.
			kills = GameStats.instance.EnemesKillCount;
			g.host.Swipe(a.x - dir.x, a.y - dir.y, b.x + dir.x, b.y + dir.y, 0.1f);
		}
		return kills;
	}

	static int SpawnsOfWave()
	{
		int n = 0;
		foreach (LEnemySpawner s in UnityEngine.Object.FindSceneObjectsOfType(typeof(LEnemySpawner)))
		{
			// Sums the spawn quantity of every spawner in the scene, which is the size of the
			// current wave.
			n += s.spawnQuantity;
		}
		return n;
	}
	#endregion

	[Fact]
	public void WavesComeAndAClearedWaveMovesTheCameraToABiggerFasterOne()
	{
		using (TestGame g = Session())
		{
			Assert.True(GuiManager.IsActive);
			Assert.True(WaitFor(g, delegate { return WaveGenerator.instance.State == WaveGenerator.eWaveState.ready; }, 5));
			int firstSpawns = SpawnsOfWave();
			float firstScale = GameStats.instance.WaveTimeScale;
			Assert.Equal(0, CameraMoveControl.instance.CurViewpointIndex);
			WaitDemon(g, BaseEnemy.eEnemyID.undefined, BaseEnemy.EnemyState.coming);

			// Fighting until wave 2 begins, within sixty real seconds, leaves the enemy list
			// empty.
			Assert.True(Fight(g, delegate { return WaveGenerator.instance.curWaveNum == 2; }, 60));
			Assert.Null(EnemesManager.instance.enemyRoot);
			Assert.True(WaitFor(g, delegate { return WaveGenerator.instance.State == WaveGenerator.eWaveState.ready; }, 10));
			Assert.Equal(1, CameraMoveControl.instance.CurViewpointIndex);
			Assert.True(SpawnsOfWave() > firstSpawns);
			Assert.True(GameStats.instance.WaveTimeScale > firstScale);
			// The wave's time scale is the one applied to Unity's Time.timeScale.
			Assert.Equal(GameStats.instance.WaveTimeScale, Time.timeScale);
		}
	}

	// an end of the wave that comes before the wave is ready is sent again till it is
	[Fact]
	public void AWaveEndBeforeTheWaveIsReadyComesWhenItIs()
	{
		using (TestGame g = Session())
		{
			// One frame after play the wave is still in creation, so the destroy event arrives too
			// early.
			g.Wait(Engine.frameTime);
			Assert.Equal(WaveGenerator.eWaveState.creation, WaveGenerator.instance.State);
			MainEventProcessor.instance.ResendEvent(eBaseEventType.waveDestroy, null, WaveGenerator.instance, 0);
			Assert.True(WaitFor(g, delegate { return WaveGenerator.instance.State == WaveGenerator.eWaveState.destroy; }, 10));
		}
	}

	[Fact]
	public void TapHitsHoldRepeatsAndASliceThroughTwoKillsIsAMultiKill()
	{
		using (TestGame g = Session())
		{
			int kills = SliceTwoPigs(g);
			// Both pigs die in the same swipe, so kills rise by at least two over the count taken
			// before it.
			Assert.True(GameStats.instance.EnemesKillCount >= kills + 2);
			Assert.True(MessageSystem.instance.msgImage.gameObject.active);
			Assert.Equal(LocService.GetLocString("Multi kill!"), MessageSystem.instance.msgImage.Text);
			int drops = UnityEngine.Object.FindSceneObjectsOfType(typeof(BaseBonus)).Length;
			g.Wait(1);
			// At least the minimum of the multi-kill gem range appears within one second, on top
			// of the bonuses already there.
			Assert.True(UnityEngine.Object.FindSceneObjectsOfType(typeof(BaseBonus)).Length >= drops + BonusManager.instance.drops.gemsByMultikill.min,
				"gems for the multi kill");

			BaseEnemy pig = WaitDemon(g, BaseEnemy.eEnemyID.pig, BaseEnemy.EnemyState.coming);
			TapOn(g, pig, Engine.frameTime);
			Assert.Equal(BaseEnemy.EnemyState.pain, pig.State);
			// With critical hits off, one tap takes exactly HitPower from full health.
			Assert.Equal(pig.hits.health - PlayerController.instance.HitPower, pig.hits.Hp);
			float hp = pig.hits.Hp;
			TapOn(g, pig, 1.0f);
			// Holding for a second hits again at least twice.
			Assert.True(pig.hits.Hp <= hp - 2, "holding hits again");
		}
	}

	[Fact]
	public void ChargedSlicesSuperHitAndCombosComeWithTheirUpgrades()
	{
		using (TestGame g = Session("ch", "cb"))
		{
			BaseEnemy pig = WaitDemon(g, BaseEnemy.eEnemyID.pig, BaseEnemy.EnemyState.coming);
			Assert.True(PlayerController.instance.slicePower.ChargeEnable);
			// a stroke, a small zigzag (two turns back) and a stroke on through the pig: a charged slice
			Vector2 p = pig.AutoTapPos;
			// The stroke goes from the side nearer the screen middle. For p.x=700, side is -1: it
			// starts at 450, turns at 600, zigzags 20 pixels up twice and ends at 850.
			Vector2 side = new Vector2(p.x > 512 ? -1 : 1, 0);
			Vector2 up = new Vector2(0, 20);
			Vector2 turn = p + side * 100;
			g.host.Draw(new Vector2[] { p + side * 250, turn, turn + up, turn, turn + up, turn, p - side * 150 }, 0.1f);
			// The charged slice takes powerDamage, the same amount as a slice under power-up.
			Assert.Equal(pig.hits.health - PlayerController.instance.powerDamage, pig.hits.Hp);
			Assert.Equal(GameStats.eKillType.sliceCharge, pig.killType);

			// hits of one holding touch set the super-hit marker; the touch's end strikes
			g.Wait(0.5f);
			TapOn(g, pig, 1.0f);
			// The second part kills the pig with one held touch and keeps the sliceCharge kill
			// type.
			Assert.False(pig.IsAlive());
			Assert.Equal(GameStats.eKillType.sliceCharge, pig.killType);

			// two strokes, right then left, are the double slash
			g.Wait(0.5f);
			g.host.Swipe(350, 200, 650, 200, 0.1f);
			g.Wait(0.3f);
			g.host.Swipe(650, 200, 350, 200, 0.1f);
			// A right-then-left pair of strokes, 0.3 seconds apart, is read as the double-slash
			// combo and announced with the "Combo!" text.
			Assert.Equal(ComboSystem.EComboId.strikeDoubSlash, ComboSystem.instance.CurCombo);
			Assert.Equal(LocService.GetLocString("Combo!"), MessageSystem.instance.msgImage.Text);
		}
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void AMarkedDemonTouchedSlowsTimeAndTheSpreadKillsItByFatality(bool pauseBeforeSpread)
	{
		using (TestGame g = Session("fh"))
		{
			// A fatality chance of 100 makes a mark certain once demons are hit.
			EnemesManager.instance.fatalMarker.fatalChance = 100;
			Assert.True(Fight(g, delegate { return TouchController.instance.fatalityMarker != null; }, 120), "no demon marked");
			GameObject marker = EnemesManager.instance.fatalMarker.markerRender;
			Assert.True(marker.active);
			g.Wait(Engine.frameTime);
			// the marker stands over the marked demon
			BaseEnemy marked = null;
			float best = float.MaxValue;
			// The marked demon is the one nearest the marker across the ground plane, with height
			// ignored.
			for (BaseEnemy e = EnemesManager.instance.enemyRoot; e != null; e = e.next)
			{
				Vector3 d = e.GetPos() - marker.transform.position;
				d.y = 0;
				if (d.sqrMagnitude < best)
				{
					best = d.sqrMagnitude;
					marked = e;
				}
			}
			TapOn(g, marked, Engine.frameTime);
			Assert.Equal(TouchController.eState.fatality, TouchController.instance.State);
			// Tapping the marked demon enters the fatality state and slows time below 0.2.
			Assert.True(Time.timeScale < 0.2f);
			if (pauseBeforeSpread)
			{
				g.Tap("pause");
				g.Tap("continue");
			}
			Vector2 p = marked.AutoTapPos;
			g.host.Spread(p.x, p.y);
			Assert.Equal(GameStats.eKillType.fatality, marked.killType);
			g.Wait(1);
			Assert.False(EnemesManager.instance.IsHaveEnemy(marked));
			Assert.Equal(TouchController.eState.attack, TouchController.instance.State);
			// After the kill, touch goes back to attack and time speeds up above 1.
			Assert.True(Time.timeScale > 1);
		}
	}

	[Fact]
	public void AttacksTakeTheHealthAndDeathEndsTheSessionOnTheResults()
	{
		using (TestGame g = Session())
		{
			// Starting health equals the absolute quantity of "hs".
			Assert.Equal(UpgradeService.instance.GetItemAbsQuantity("hs"), PlayerController.instance.health.cur);
			Assert.True(WaitFor(g, delegate { return PlayerController.instance.health.cur < PlayerController.instance.health.max; }, 40));
			// With no touches the demons wear health down to death. One second later the GUI is
			// off, the field is empty and the results are up.
			Assert.True(WaitFor(g, delegate { return PlayerController.instance.IsDead; }, 60));
			g.Wait(1);
			Assert.False(GuiManager.IsActive);
			Assert.Null(EnemesManager.instance.enemyRoot);
			Assert.Same(MainEventProcessor.instance.dieMenuScreen, InterfaceManager.instance.curActiveScreen);
		}
	}

	[Fact]
	public void DroppedGemsAreTakenByTap()
	{
		using (TestGame g = Session())
		{
			BonusManager.instance.moneyBonusModel.GetComponent<BaseBonus>().jumpFactor = 0.5f;
			SliceTwoPigs(g);
			BaseBonus gem = null;
			Assert.True(WaitFor(g, delegate
			{
				foreach (BaseBonus b in UnityEngine.Object.FindSceneObjectsOfType(typeof(BaseBonus)))
				{
					if (b.bonusType == BaseBonus.eBonus.money)
						gem = b;
				}
				return gem != null;
			}, 2));
			// it falls to the ground, bounces on the way it fell, then lies there
			Vector3 from = gem.transform.position;
			// Waits up to five seconds for the gem to reach its ground height. It must then rest
			// exactly there.
			Assert.True(WaitFor(g, delegate { return gem.transform.position.y <= gem.groundHeight; }, 5));
			Vector3 landed = gem.transform.position;
			g.Wait(2);
			Assert.Equal(gem.groundHeight, gem.transform.position.y);
			Assert.True(Vector3.Dot(landed - from, gem.transform.position - landed) > 0, "the bounce turns the gem back");
			int gems = ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt);
			Vector3 p = Camera.main.WorldToScreenPoint(gem.transform.position);
			g.host.Tap(p.x, p.y, Engine.frameTime);
			g.Wait(0.2f);
			Assert.True(GameStats.instance.SessionGems >= 1);
			Assert.Equal(gems + GameStats.instance.SessionGems, ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt));
			// Unity's == treats a destroyed object as null, so this checks the taken gem was
			// removed.
			Assert.True(gem == null, "a taken gem goes");
		}
	}

	[Fact]
	public void PauseStopsTheGameContinueResumesExitGoesToTheMenu()
	{
		using (TestGame g = Session())
		{
			BaseEnemy pig = WaitDemon(g, BaseEnemy.eEnemyID.pig, BaseEnemy.EnemyState.coming);
			g.Tap("pause");
			Assert.True(Timer.GamePause);
			Assert.IsType<PauseScreen>(InterfaceManager.instance.curActiveScreen);
			Assert.True(TaskGui.IsVisible);
			Assert.False(GuiManager.IsActive);
			Vector3 at = pig.GetPos();
			g.Wait(2);
			// While paused, game time stops, so the pig does not move over two seconds.
			Assert.Equal(at, pig.GetPos());

			g.Tap("continue");
			Assert.False(Timer.GamePause);
			Assert.True(GuiManager.IsActive);
			Assert.Equal(TouchController.eState.attack, TouchController.instance.State);
			g.Wait(0.5f);
			// After continue the pig moves again within half a second.
			Assert.NotEqual(at, pig.GetPos());

			g.Tap("pause");
			g.Tap("exit");
			g.Wait(1);
			Assert.Same(StartScreen.instance, InterfaceManager.instance.curActiveScreen);
			// Exit clears the field and returns touch to the interface state.
			Assert.Equal(TouchController.eState.inInterface, TouchController.instance.State);
			Assert.True(TaskGui.IsVisible);
			Assert.Null(EnemesManager.instance.enemyRoot);
		}
	}

	#region rules
	[Fact]
	public void TimeScalesMultiplyFromTheirDelayTillTheirTimeoutAndPauseOrFreezeStopTheGameTime()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			Timer t = Timer.instance;
			// The arguments are delay, timeout and scale, and active scales multiply. At 0.6
			// seconds both apply: 0.5 * 0.4 = 0.2. By 1.1 seconds the first has timed out, leaving
			// 0.4.
			int slow = t.AddTimeScale(0, 1, 0.5f);
			int later = t.AddTimeScale(0.5f, -1, 0.4f);
			Assert.Equal(0.5f, Time.timeScale);
			g.Wait(0.6f);
			Assert.Equal(0.2f, Time.timeScale, 3);
			g.Wait(0.5f);
			Assert.False(t.HaveTimeScale(slow));
			Assert.Equal(0.4f, Time.timeScale, 3);
			// Timer.Delta is the frame time scaled by the 0.4 still in force.
			Assert.Equal(0.4f * Engine.frameTime, Timer.Delta, 4);

			Timer.GamePause = true;
			g.Wait(0.1f);
			// Pause zeroes both the time scale and RealDelta, while AbsoluteDelta still advances
			// one frame time each frame.
			Assert.Equal(0, Time.timeScale);
			Assert.Equal(0, Timer.RealDelta);
			Assert.Equal(Engine.frameTime, Timer.AbsoluteDelta, 4);
			Timer.GamePause = false;
			t.DelTimeScale(later);
			// Freezing for half a second holds the time scale at 0 until then. After 0.6 seconds
			// it is back to 1.
			t.FreezeTime(0.5f);
			g.Wait(0.3f);
			Assert.Equal(0, Time.timeScale);
			g.Wait(0.3f);
			Assert.Equal(1, Time.timeScale);
		}
	}

	[Fact]
	public void PowerUpTriplesSlicesNotTapsAndATappedDemonIsHitOnTillItDies()
	{
		using (TestGame g = Session())
		{
			BaseEnemy pig = WaitDemon(g, BaseEnemy.eEnemyID.pig, BaseEnemy.EnemyState.coming);
			g.Tap("powerUp");
			Assert.True(PlayerController.instance.IsOnPowerUp());
			Vector2 p = pig.AutoTapPos;
			g.host.Swipe(p.x - 100, p.y, p.x + 100, p.y, 0.1f);
			// Under power-up a slice takes powerDamage and counts as sliceCharge.
			Assert.Equal(pig.hits.health - PlayerController.instance.powerDamage, pig.hits.Hp);
			Assert.Equal(GameStats.eKillType.sliceCharge, pig.killType);

			g.Wait(0.3f);
			float hp = pig.hits.Hp;
			TapOn(g, pig, Engine.frameTime);
			// A tap under power-up still takes 1 and counts as a plain slice.
			Assert.Equal(hp - 1, pig.hits.Hp);
			Assert.Equal(GameStats.eKillType.slice, pig.killType);
			// no finger down: the tapped demon is hit again and again till it dies, each a floating score
			Assert.True(WaitFor(g, delegate { return pig.hits.Hp <= 0; }, 5));
			Assert.Equal(GameStats.eKillType.slice, pig.killType);
			Assert.NotEmpty(GuiManager.instance.floatingScoreGui.GetComponentsInChildren<TextMesh>());
		}
	}

	[Fact]
	public void AWaveEndsWhenItsDemonsAreGoneWaitsAWhileForItsDropsThenTakesThemAway()
	{
		using (TestGame g = Session())
		{
			// its spawners are done and its last demon falls: a gem lies there as the wave ends
			Assert.True(WaitFor(g, delegate { return WaveGenerator.instance.State == WaveGenerator.eWaveState.ready; }, 5));
			// Fights until every spawner is finishing or ended and no demon is alive.
			Assert.True(Fight(g, delegate
			{
				foreach (LEnemySpawner s in UnityEngine.Object.FindSceneObjectsOfType(typeof(LEnemySpawner)))
				{
					if (s.curState != LLogicItem.eState.finishing && s.curState != LLogicItem.eState.end)
						return false;
				}
				return !EnemesManager.instance.IsHaveLiveEnemy(BaseEnemy.eEnemyID.undefined);
			}, 60));
			// The wave stays ready until the gem dropped below is in place.
			Assert.Equal(WaveGenerator.eWaveState.ready, WaveGenerator.instance.State);
			// A money bonus is dropped by hand, so a bonus is lying there when the wave ends.
			BonusManager.instance.SpawnBonus(BaseBonus.eBonus.money, 1, 0, null, 1);
			Assert.True(WaitFor(g, delegate { return WaveGenerator.instance.State == WaveGenerator.eWaveState.destroy; }, 3));
			Assert.Null(EnemesManager.instance.enemyRoot);
			g.Wait(0.5f);
			// Half a second after destroy begins, the bonus is still lying there and the wave is
			// still in destroy.
			Assert.True(BaseBonus.IsHaveBonuses);
			Assert.Equal(WaveGenerator.eWaveState.destroy, WaveGenerator.instance.State);
			g.Wait(WaveGenerator.instance.waitBonusesDelay);
			// Once waitBonusesDelay has passed, the bonuses are removed and wave 2 starts within a
			// second.
			Assert.False(BaseBonus.IsHaveBonuses);
			Assert.True(WaitFor(g, delegate { return WaveGenerator.instance.curWaveNum == 2; }, 1));
		}
	}

	[Fact]
	public void AMessageLaunchedWhileTheLastIsUpShowsItsOwnParts()
	{
		using (TestGame g = Session())
		{
			// the multi kill as a stamp without text, then a combo's text while the stamp is up
			MessageImage msg = MessageSystem.instance.msgImage;
			// A blank texture stands behind the multi-kill stamp, which shows with its text object
			// off.
			MessageSystem.instance.msgBackMultiKill = new Texture2D();
			MessageSystem.instance.LaunchMessage(null, MessageSystem.eMessage.kill);
			Assert.False(msg.refText.gameObject.active);
			g.Wait(0.1f);
			MessageSystem.instance.LaunchMessage(null, MessageSystem.eMessage.combo);
			// The combo message switches its text object back on while the stamp is still up.
			Assert.True(msg.refText.gameObject.active);
			Assert.Equal(LocService.GetLocString("Combo!"), msg.Text);
		}
	}

	[Fact]
	public void ShufflingTheWavesSpawnListKeepsEveryKind()
	{
		// The shuffle is random, so it runs a hundred times.
		for (int run = 0; run < 100; run++)
		{
			ListEntity root = null;
			// Each ListEntity links itself into root through the ref argument.
			ListEntity[] kinds = new ListEntity[] { new ListEntity(ref root), new ListEntity(ref root), new ListEntity(ref root) };
			ListEntity.RandomizeList(ref root);
			// After the shuffle the list still holds three entries, and every original one is
			// found by reference.
			Assert.Equal(3, root.Count);
			foreach (ListEntity kind in kinds)
			{
				bool found = false;
				for (ListEntity e = root; e != null; e = e.Next)
				{
					found |= e == kind;
				}
				Assert.True(found);
			}
		}
	}
	#endregion
}
