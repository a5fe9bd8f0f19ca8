/*
 * Tests the flow between sessions by writing profile values directly, then calling g.Start() so a
 * fresh boot loads them, and then playing. Time is stepped at thirty frames a second, and each
 * loop caps at seconds * 30 frames. Fight taps targets frame by frame, WaitFor idles until a
 * screen appears, and PlayToRevive chains setup, restart and play. Every test reads and writes the
 * shared ProfileData, TaskManager and UpgradeService singletons, so a value set before Start is
 * what the booted game sees.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// Between sessions: tasks and rank, store, revive, offer, results, and the purchases of the full version.
public class MetaTests
{
	// taps the demons in turn (or the bonuses first), one a frame, for that many seconds; revives when it can
	static void Fight(TestGame g, float seconds, bool takeBonuses)
	{
		// One frame per iteration, thirty per second. On the revive screen it waits half a second
		// for the button, taps revive, then still taps targets in the same frame.
		for (int f = 0; f < seconds * 30; f++)
		{
			if (InterfaceManager.instance.curActiveScreen == ReviveScreen.instance)
			{
				g.Wait(0.5f);
				g.Tap("revive");
			}
			List<Vector2> targets = new List<Vector2>();
			if (takeBonuses)
			{
				foreach (BaseBonus b in UnityEngine.Object.FindSceneObjectsOfType(typeof(BaseBonus)))
					targets.Add(Camera.main.WorldToScreenPoint(b.transform.position));
			}
			// Bonuses win when any exist, and demons are gathered only when no bonus was found, so
			// an empty bonus list falls back to the demons.
			if (targets.Count == 0)
			{
				foreach (BaseEnemy e in UnityEngine.Object.FindSceneObjectsOfType(typeof(BaseEnemy)))
				{
					if (e.IsAlive())
						targets.Add(e.AutoTapPos);
				}
			}
			if (targets.Count > 0)
			{
				// f % count cycles through the targets. With three, frames 0, 1, 2 tap targets 0,
				// 1, 2 and frame 3 goes back to 0. The list is rebuilt every frame, so an index
				// may point at a different target than the frame before.
				Vector2 p = targets[f % targets.Count];
				g.host.Tap(p.x, p.y, Engine.frameTime);
			}
			else
				g.Wait(Engine.frameTime);
		}
	}

	// without a touch the demons end the session
	static void WaitFor(TestGame g, BaseScreen screen, float seconds)
	{
		// The loop stops as soon as the screen is active. If the cap runs out first, the assertion
		// below fails the test.
		for (int f = 0; f < seconds * 30 && InterfaceManager.instance.curActiveScreen != screen; f++)
			g.Wait(Engine.frameTime);
		Assert.Same(screen, InterfaceManager.instance.curActiveScreen);
	}

	// a profile past the first lessons: its sessions are plain waves
	static void PastLessons()
	{
		ProfileData.instance.WavePrefabComplete("tutorSlice", true);
		ProfileData.instance.WavePrefabComplete("bossIntro", true);
	}

	// a player with one revive and these gems plays till the revive screen shows
	static void PlayToRevive(TestGame g, int gems)
	{
		g.Wait(8);
		PastLessons();
		// storeList1 "rv1" gives the player one revive. Gems and the revive are written after the
		// first boot and take effect through the restart.
		ProfileData.instance.SetData(ProfileData.eDataId.storeList1, "rv1");
		ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, gems);
		g.Start();
		g.Wait(8);
		g.Tap("play");
		WaitFor(g, ReviveScreen.instance, 60);
		// The half second lets the revive screen finish opening before tests read its cost or tap
		// its button.
		g.Wait(0.5f);
	}

	static int Gems
	{
		// Read fresh from the profile on each access, so it reflects any purchase made since the
		// last read.
		get { return ProfileData.instance.GetIntData(ProfileData.eDataId.gemsQnt); }
	}

	static void SkipTask(TestGame g, int n)
	{
		// The skip buttons count from 1 while IsCompleteTask counts from 0, so skip2 and skip3
		// complete tasks 1 and 2. Whether buyOffer completes is left to the caller to check.
		g.Tap("skip" + n);
		Assert.Same(BuyThingScreen.instance, InterfaceManager.instance.curActiveScreen);
		g.Tap("buyOffer");
	}

	[Fact]
	public void TasksCountAreStampedAndAFullSetRaisesTheRank()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			PastLessons();
			ProfileData.instance.SetData(ProfileData.eDataId.storeList1, "rv1,hs3");
			// 2200 gems drop to 200 after two skips, so the two skips take 2000 together.
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 2200);
			g.Start();
			g.Wait(8);
			g.Tap("task");
			g.Wait(0.5f);
			SkipTask(g, 2);
			SkipTask(g, 3);
			Assert.Equal(200, Gems);
			Assert.True(TaskManager.instance.IsCompleteTask(1) && TaskManager.instance.IsCompleteTask(2));
			Assert.False(TaskManager.instance.IsCompleteTask(0));
			g.Tap("task");
			g.Wait(0.5f);

			g.Tap("play");
			Fight(g, 4, false);
			// Progress reads " (kills/20)" for task 0, built from the session kill count.
			Assert.Equal(" (" + GameStats.instance.EnemesKillCount + "/20)", TaskManager.instance.TaskProgressString(0));
			// Up to forty one-second fights, stopping as soon as task 0 completes.
			for (int i = 0; i < 40 && !TaskManager.instance.IsCompleteTask(0); i++)
				Fight(g, 1, false);
			g.Wait(0.1f);
			Assert.Equal("Kill 20 demons", TaskMessager.instance.textName.text);

			int gems = Gems;
			// gems keeps the count from the frame before the task screen came up, so the check
			// below sees the reward of 100 credited by the time that screen shows.
			for (int f = 0; f < 30 * 60 && InterfaceManager.instance.curActiveScreen != TaskScreen.instance; f++)
			{
				gems = Gems;
				g.Wait(Engine.frameTime);
			}
			Assert.Equal(gems + 100, Gems);
			// The four seconds let the stamps and the reward text play out before they are read.
			g.Wait(4);
			Assert.Equal("+100", TaskScreen.instance.rewardText.text);
			foreach (StampWithDelay s in TaskScreen.instance.stamps)
				Assert.True(s.stamp.refObj.active);
			Assert.True(TaskScreen.instance.stampReward.stamp.refObj.active);
			// With all three tasks of the set done, rank rises from 1 to 2.
			Assert.Equal(2, PlayerController.instance.Rank);

			g.Tap("next");
			// "next" turns to the new rank's task list, whose first task has no stamp yet. A
			// second "next" moves on to the die menu.
			g.Wait(2);
			Assert.Equal("Rank 2", TaskScreen.instance.rankText.text);
			Assert.Equal("Kill 10 bats", TaskScreen.instance.taskName[0].text);
			Assert.False(TaskScreen.instance.stamps[0].stamp.refObj.active);
			g.Tap("next");
			Assert.Same(MainEventProcessor.instance.dieMenuScreen, InterfaceManager.instance.curActiveScreen);
		}
	}

	[Fact]
	public void TheFreeVersionHasNoTasksAfterRankThree()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			PastLessons();
			ProfileData.instance.SetData(ProfileData.eDataId.playerrank, 2);
			// The player starts at rank 2 with this task set, and a single skip of task 3 finishes
			// it.
			ProfileData.instance.SetData(ProfileData.eDataId.taskSet, "-1,-1,0");
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 1000);
			g.Start();
			g.Wait(8);
			g.Tap("task");
			g.Wait(0.5f);
			SkipTask(g, 3);
			g.Tap("task");
			g.Wait(0.5f);
			g.Tap("play");
			// No touches are made, so the session ends by itself and the finished set brings up
			// the task screen.
			WaitFor(g, TaskScreen.instance, 60);
			g.Wait(3);
			Assert.Equal(3, PlayerController.instance.Rank);
			g.Tap("next");
			g.Wait(2);
			// At rank 3 the free version offers no further tasks and shows the "NoMoreTasksFree"
			// text instead.
			Assert.Equal(LocService.GetLocString("NoMoreTasksFree"), TaskScreen.instance.noMoreTaskText.text);
			Assert.True(TaskScreen.instance.noMoreTaskText.gameObject.active);
			Assert.False(TaskManager.instance.IsHaveTask);
		}
	}

	[Fact]
	public void SkippingATaskWithoutGemsTakesNothing()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			// 999 gems are too few to buy the skip, so buyOffer leaves the buy screen open and the
			// real-money box stays shut.
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 999);
			g.Tap("task");
			g.Wait(0.5f);
			SkipTask(g, 1);
			Assert.Same(BuyThingScreen.instance, InterfaceManager.instance.curActiveScreen);
			Assert.False(RealBuyBox.instance.gameObject.active);
			// Cancel goes back to the start screen with gems and tasks untouched.
			g.Tap("cancel");
			Assert.Equal(999, Gems);
			Assert.False(TaskManager.instance.IsCompleteTask(0));
			Assert.Same(StartScreen.instance, InterfaceManager.instance.curActiveScreen);
		}
	}

	[Fact]
	public void StoreSellsAnUpgradeAndKeepsItAfterARestart()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			PastLessons();
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 1200);
			g.Tap("store");
			g.Wait(1);
			// Row returns null when no row has that id, and the member reads below would then
			// throw.
			StoreItem health = Row("hs");
			Assert.Equal("Health", health.nameText.text);
			Assert.Equal("500", health.priceText.text);
			Assert.Equal("Requires rank 2", Row("bb").rankReqLabel.text);
			Assert.True(Row("bb").lockIcon.gameObject.active);

			// The row must be opened before its "buy" button can be found.
			TapRow(g, health);
			g.Tap("buy");
			// 1200 - 500 = 700. The price of the next unit then doubles to 1000.
			Assert.Equal(700, Gems);
			Assert.Equal("1", health.quantityText.text);
			Assert.Equal("1000", health.priceText.text);
			Assert.Equal("700", StoreScreen.instance.totalGems.text);
			Assert.False(health.buyButton.gameObject.active);

			g.Start();
			g.Wait(8);
			// The bought quantity is read back from the restarted game's UpgradeService.
			Assert.Equal(1, UpgradeService.instance.GetItemQuantity("hs"));
			g.Tap("play");
			g.Wait(0.5f);
			// With one Health unit bought, the player's maximum health is 4 in the session.
			Assert.Equal(4, PlayerController.instance.health.max);
		}
	}

	static StoreItem Row(string id)
	{
		// Linear scan of the scene's store rows, first matching itemId wins.
		foreach (StoreItem item in UnityEngine.Object.FindSceneObjectsOfType(typeof(StoreItem)))
		{
			if (item.itemId == id)
				return item;
		}
		return null;
	}

	// a tap on the row opens or closes it
	static void TapRow(TestGame g, StoreItem item)
	{
		// Taps the centre of the child "row" button's renderer, projected through that button's
		// own camera into screen coordinates, held for one frame.
		ScreenButton row = item.transform.Find("row").GetComponent<ScreenButton>();
		Vector3 p = row.refCam.WorldToScreenPoint(row.render.bounds.center);
		g.host.Tap(p.x, p.y, Engine.frameTime);
		// The 0.2 second wait lets the row finish opening or closing before the next lookup.
		g.Wait(0.2f);
	}

	[Fact]
	public void StoreLimitsByRankLevelsAndGems()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 2000);
			g.Tap("store");
			g.Wait(1);
			TapRow(g, Row("bb"));
			// The "bb" row opens but shows no buy button for this fresh player.
			Assert.Null(g.Button("buy"));
			TapRow(g, Row("ch"));
			// Opening "ch" closes "bb", so only one row is open at a time.
			Assert.False(Row("bb").IsOpen);
			g.Tap("buy");
			// 2000 - 400 = 1600. After that single purchase "ch" shows no price and no buy button.
			Assert.Equal(1600, Gems);
			Assert.False(Row("ch").priceText.gameObject.active);
			Assert.Null(g.Button("buy"));
			TapRow(g, Row("hs"));
			g.Tap("buy");
			g.Tap("buy");
			// Two Health buys at 500 then 1000 take 1500, leaving 1600 - 1500 = 100.
			Assert.Equal(100, Gems);
			Assert.Null(g.Button("buy"));
			// With no affordable step left, the row shows the real-money icon in place of the buy
			// button.
			Assert.True(Row("hs").buyRealIcon.active);
			// The profile keeps each item id followed by its count, comma separated.
			Assert.Equal("hs2,ch1", ProfileData.instance.GetStrData(ProfileData.eDataId.storeList1));
		}
	}

	[Fact]
	public void ARevivePaysAndTheSessionGoesOn()
	{
		using (TestGame g = new TestGame())
		{
			PlayToRevive(g, 300);
			// With 300 gems the first revive costs 200, and paying it leaves 100.
			Assert.Equal("200", ReviveScreen.instance.reviveCost.text);
			g.Tap("revive");
			Assert.Equal(100, Gems);
			Assert.False(PlayerController.instance.IsDead);
			Assert.Same(GuiManager.instance, InterfaceManager.instance.curActiveScreen);
			Assert.Equal(1, UpgradeService.instance.reviveData.ReviveIndex);
			// After one revive the index is 1 and the next would cost 500.
			Assert.Equal(500, UpgradeService.instance.reviveData.ReviveCost);

			// one revive owned: the next death ends the session
			WaitFor(g, MainEventProcessor.instance.dieMenuScreen, 60);
			// The single owned revive is used up, so the next death goes straight to the die menu
			// and no gems are taken.
			Assert.Equal(100, Gems);
		}
	}

	[Fact]
	public void AReviveNotTakenInTimeEndsTheSession()
	{
		using (TestGame g = new TestGame())
		{
			PlayToRevive(g, 100);
			// 100 gems are below the 200 cost, so the button is disabled and tapping it changes
			// nothing.
			Assert.False(g.Button("revive").EnableButton);
			g.Tap("revive");
			Assert.Same(ReviveScreen.instance, InterfaceManager.instance.curActiveScreen);
			// Left alone, the revive screen gives way to the die menu within four seconds.
			g.Wait(4);
			Assert.Same(MainEventProcessor.instance.dieMenuScreen, InterfaceManager.instance.curActiveScreen);
			Assert.Equal(100, Gems);
		}
	}

	[Fact]
	public void TheOfferIsTakenForGemsAndTapsGiveGems()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			PastLessons();
			// At rank 3 with 150 gems, play first shows the offer screen before the session
			// starts.
			ProfileData.instance.SetData(ProfileData.eDataId.playerrank, 3);
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 150);
			g.Tap("play");
			Assert.Same(OfferScreen.instance, InterfaceManager.instance.curActiveScreen);
			Assert.Equal("150", OfferScreen.instance.totalGems.text);
			g.Tap("buyOffer");
			// 150 - 100 = 50. Taking the offer makes taps give gems.
			Assert.Equal(50, Gems);
			Assert.True(PlayerController.instance.isTapGiveGem);
			Assert.Same(GuiManager.instance, InterfaceManager.instance.curActiveScreen);
			Fight(g, 6, true);
			Assert.True(GameStats.instance.SessionGems > 0);
			// Fight takes bonuses first, and every gem collected in the session is added to the 50
			// left after the offer.
			Assert.Equal(50 + GameStats.instance.SessionGems, Gems);
		}
	}

	[Fact]
	public void TheOfferIsPassedOrNotMade()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			PastLessons();
			ProfileData.instance.SetData(ProfileData.eDataId.playerrank, 3);
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 150);
			g.Tap("play");
			// "next" passes on the offer, so nothing is charged and taps give no gems.
			g.Tap("next");
			Assert.Equal(150, Gems);
			Assert.False(PlayerController.instance.isTapGiveGem);
			Assert.Same(GuiManager.instance, InterfaceManager.instance.curActiveScreen);
			g.Tap("pause");
			g.Tap("exit");
			g.Wait(1);
			// With 99 gems, against 150 above, play goes straight to the session and shows no
			// offer.
			ProfileData.instance.SetData(ProfileData.eDataId.gemsQnt, 99);
			g.Tap("play");
			Assert.Same(GuiManager.instance, InterfaceManager.instance.curActiveScreen);
		}
	}

	[Fact]
	public void ResultsShowTheSessionAndKeepTheRecord()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			PastLessons();
			g.Tap("play");
			Fight(g, 5, false);
			WaitFor(g, MainEventProcessor.instance.dieMenuScreen, 60);
			CompleteScreen results = (CompleteScreen)MainEventProcessor.instance.dieMenuScreen;
			int score = GameStats.instance.SessionScore;
			Assert.True(GameStats.instance.EnemesKillCount > 0 && score > 0);
			Assert.Equal(string.Empty + GameStats.instance.EnemesKillCount, results.textKill.text);
			Assert.Equal(Timer.TimeString(GuiManager.instance.SessionTimeInt), results.textTime.text);
			// The score counter starts at "0" and counts up, reaching the session score after two
			// seconds.
			Assert.Equal("0", results.countScore.counter.textRef.text);
			g.Wait(2);
			Assert.Equal(string.Empty + score, results.countScore.counter.textRef.text);
			Assert.Equal(string.Empty + score, results.textRecord.text);
			// The result is sent to the leaderboard named TotalScore, checked through the host
			// log.
			Assert.True(g.Logged("GCManager: set leaderboard score TotalScore = " + score));
			g.Wait(4);
			// The new-record effect is read only after four more seconds.
			Assert.True(results.objNewRecordFx.active);
			g.Tap("store");
			Assert.Same(StoreScreen.instance, InterfaceManager.instance.curActiveScreen);

			g.Start();
			g.Wait(8);
			Assert.Equal(score, ProfileData.instance.GetIntData(ProfileData.eDataId.record));
			// The record is stored both per profile and under the -1 overload of GetIntData, and
			// both hold after a restart.
			Assert.Equal(score, ProfileData.instance.GetIntData(-1, ProfileData.eDataId.record));
		}
	}

	[Fact]
	public void GemPacksStayShutInTheFreeVersion()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("store");
			g.Wait(1);
			TapRow(g, Row("hs"));
			int tried = 0;
			foreach (ScreenButton b in UnityEngine.Object.FindSceneObjectsOfType(typeof(ScreenButton)))
			{
				// Only buttons whose event parameter is "buyreal" are tried. Each tap must leave
				// the box closed and the store screen up.
				if (b.eventParam != "buyreal")
					continue;
				Vector3 p = b.refCam.WorldToScreenPoint(b.render.bounds.center);
				g.host.Tap(p.x, p.y, Engine.frameTime);
				g.Wait(0.5f);
				Assert.False(RealBuyBox.instance.gameObject.active);
				Assert.Same(StoreScreen.instance, InterfaceManager.instance.curActiveScreen);
				tried++;
			}
			// More than one real-purchase button must have been tried for the check to mean
			// anything.
			Assert.True(tried > 1);
			Assert.False(g.Logged("InappPurchase"));
			Assert.False(GameStats.IsFullVersion);
		}
	}

	[Fact]
	public void APaidFullVersionOpensTheGemPacks()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			// Makes the purchase request answer with the prompt's ok result. The finally block
			// clears it, since the setting is static and would carry into later tests.
			InappPurchase.SetAnswerForTest(PromptDialog.okResult);
			try
			{
				g.Tap("buyFullVer");
				g.Wait(1);
				Assert.True(GameStats.IsFullVersion);
				g.Tap("store");
				g.Wait(1);
				g.Tap("buyreal");
				Assert.True(RealBuyBox.instance.gameObject.active);
				g.Tap("purchase2");
				Assert.Equal("2000 gems", RealBuyBox.instance.describeText.text);
				g.Tap("buy");
				g.Wait(0.5f);
				// Pack "purchase2" is logged as request 1, and the 2000 gems it grants reach both
				// the profile and the store total.
				Assert.True(g.Logged("InappPurchase: request for buy 1"));
				Assert.Equal(2000, Gems);
				Assert.False(RealBuyBox.instance.gameObject.active);
				Assert.Equal("2000", StoreScreen.instance.totalGems.text);
			}
			finally
			{
				InappPurchase.SetAnswerForTest(null);
			}
		}
	}
}
