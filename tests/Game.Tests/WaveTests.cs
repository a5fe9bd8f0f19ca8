/*
 * The tests drive the scripted and tutorial waves through a TestGame: the new-profile lesson and
 * boss intro, a dialog skip, the launch conditions of each wave prefab, the charge lesson and the
 * tutorials of TutorialManager. Shows reads the text of Engine.DescribeScreen. Until advances the
 * game one frame at a time, and Fight also taps an enemy every 0.2 seconds, as a player would.
 * Each test waits 8 seconds after start before it touches the menu or the profile.
 */
using System;
using UnityEngine;
using Xunit;

public class WaveTests
{
	// A new profile's first wave is the lesson (message, dialog, tap tutorial), done once; later the boss comes
	[Fact]
	public void ScriptedWavesRunForANewProfile()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("play");
			Assert.True(Until(g, 5, delegate { return Shows("Demons are coming!"); }));
			Assert.True(Until(g, 10, delegate { return Shows("Hear me, exorcist! The demons have come for your soul.") && Shows("Tap to go on"); }));
			g.Wait(0.5f);
			g.Tap("answer");
			Assert.True(Shows("Tap them and slice them, or they will tear you apart."));
			Assert.False(Shows("Tap to go on"));
			g.Wait(0.5f);
			// a tap at a fixed screen point moves past the second text; after it the tap tutorial
			// is expected.
			g.host.Tap(512, 250, Engine.frameTime);
			Assert.True(Until(g, 10, delegate { return Shows("Tap the demon!"); }));
			// a second later the hint is still there, so it waits for the tap and does not time
			// out.
			g.Wait(1);
			Assert.True(Shows("Tap the demon!"));
			BaseEnemy pig = EnemesManager.instance.enemyRoot;
			Assert.Equal(BaseEnemy.eEnemyID.pig, pig.EnemyId);
			g.host.Tap(pig.AutoTapPos.x, pig.AutoTapPos.y, Engine.frameTime);
			g.Wait(0.5f);
			Assert.False(Shows("Tap the demon!"));
			// the pig is expected to start with at least 10 hit points, so any tap damage drops it
			// below 10.
			Assert.True(pig.hits.Hp < 10);
			Assert.True(Fight(g, 30, delegate { return WaveGenerator.instance.curWaveNum == 2; }));
			Assert.True(ProfileData.instance.WavePrefabIsCompleted("tutorSlice"));

			Assert.True(Fight(g, 60, delegate { return Shows("Nesferatu comes!"); }));
			Assert.Equal(3, WaveGenerator.instance.curWaveNum);
			Assert.True(Fight(g, 90, delegate { return Shows("Strike his sword as he attacks!"); }));
			Assert.Equal(BaseEnemy.EnemyState.attack, EnemesManager.instance.FindEnemyById(BaseEnemy.eEnemyID.nesferatu, null).State);
			// the boss lesson over, the camera no longer follows him
			LCameraModifier follow = (LCameraModifier)UnityEngine.Object.FindSceneObjectsOfType(typeof(LCameraModifier))[0];
			int mods = CameraMoveControl.instance.modifiers.Length;
			Assert.True(Fight(g, 30, delegate { return follow.curState == LLogicItem.eState.end; }));
			// once that modifier's state is end, the camera's modifier list is one shorter.
			Assert.Equal(mods - 1, CameraMoveControl.instance.modifiers.Length);

			// restart on the same prefs file: tutorSlice stays completed, so the first wave is no
			// tutor wave and the wave builder runs.
			g.Start();
			g.Wait(8);
			g.Tap("play");
			Assert.True(Until(g, 5, delegate { return WaveGenerator.instance.State == WaveGenerator.eWaveState.ready; }));
			Assert.False(WaveGenerator.instance.IsTutorWave);
			Assert.Equal("WaveBuilder", ((LWaveBuilder)UnityEngine.Object.FindSceneObjectsOfType(typeof(LWaveBuilder))[0]).name);
		}
	}

	// a skip while a text shows ends the dialog there: no next text, the pig comes
	[Fact]
	public void SkippedDialogEndsAtOnce()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("play");
			Assert.True(Until(g, 15, delegate { return Shows("Hear me, exorcist! The demons have come for your soul."); }));
			// the state is set directly instead of through a button; one frame is enough for the
			// dialog to close.
			DialogGui.instance.State = DialogGui.EState.skip;
			g.host.Wait(Engine.frameTime);
			Assert.False(Shows("Tap them and slice them, or they will tear you apart."));
			Assert.Equal(DialogGui.EState.inactive, DialogGui.instance.State);
			Assert.True(Until(g, 10, delegate { return Shows("Tap the demon!"); }));
		}
	}

	// each scripted wave waits for its conditions: enemy level, the waves done before, the upgrade; none comes twice
	[Fact]
	public void LaunchConditionsPickTheScriptedWave()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			// Launchable lists ids in wavePrefabs order. Completing tutorSlice empties the list.
			// An enemy level of 2 after a new session frees bossIntro. Owning the "ch" upgrade
			// adds tutorCharge. Completing bossIntro drops it. Un-completing tutorSlice brings it
			// back alone.
			Assert.Equal("tutorSlice", Launchable());
			ProfileData.instance.WavePrefabComplete("tutorSlice", true);
			Assert.Equal("", Launchable());
			WaveGenerator.instance.enemyLevelByRank = new float[] { 2 };
			WaveGenerator.instance.StartSession();
			Assert.Equal("bossIntro", Launchable());
			UpgradeService.instance.FindItem("ch").quantity = 1;
			Assert.Equal("bossIntro tutorCharge", Launchable());
			ProfileData.instance.WavePrefabComplete("bossIntro", true);
			Assert.Equal("tutorCharge", Launchable());
			ProfileData.instance.WavePrefabComplete("tutorSlice", false);
			Assert.Equal("tutorSlice", Launchable());
		}
	}

	// the charge lesson (LTutorRepeater): plain hits do nothing, the wave ends with a charged kill
	[Fact]
	public void ChargeLessonEndsWithAChargedKill()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			ProfileData.instance.WavePrefabComplete("tutorSlice", true);
			ProfileData.instance.WavePrefabComplete("bossIntro", true);
			UpgradeService.instance.FindItem("ch").quantity = 1;
			g.Tap("play");
			Assert.True(Fight(g, 60, delegate { return Shows("Slice in a zigzag to charge the blade!"); }));
			Assert.Equal(2, WaveGenerator.instance.curWaveNum);
			BaseEnemy pig = EnemesManager.instance.enemyRoot;
			Assert.True(Until(g, 5, delegate { return pig.State == BaseEnemy.EnemyState.coming; }));
			g.host.Tap(pig.AutoTapPos.x, pig.AutoTapPos.y, Engine.frameTime);
			g.Wait(0.5f);
			// before the charge, a plain tap leaves the pig at 10 hit points.
			Assert.Equal(10, pig.hits.Hp);

			// one stroke zigzags right with y alternating by 35, then swings through the pig at x
			// plus and minus 100; a single Draw call makes both the charge and the kill.
			Vector2 p = pig.AutoTapPos;
			Vector2[] zigzag = new Vector2[]
			{
				p + new Vector2(-330, 35), p + new Vector2(-270, 35), p + new Vector2(-210, -35), p + new Vector2(-150, 35),
				p + new Vector2(-90, -35), p + new Vector2(-30, 35), p + new Vector2(30, -35), p + new Vector2(-100, 0),
				p + new Vector2(100, 0), p + new Vector2(-100, 0), p + new Vector2(100, 0)
			};
			g.host.Draw(zigzag, Engine.frameTime);
			Assert.Equal(1, GameStats.instance.ChargeSliceKill);
			Assert.True(Until(g, 5, delegate { return WaveGenerator.instance.curWaveNum == 3; }));
			Assert.False(Shows("Slice in a zigzag to charge the blade!"));
			Assert.True(ProfileData.instance.WavePrefabIsCompleted("tutorCharge"));
		}
	}

	// TutorialManager: the fatality tap and break tutorials until a fatality is done; the portal one from rank 7, once
	[Fact]
	public void TutorialManagerShowsItsTutorialsWhenDue()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			ProfileData.instance.WavePrefabComplete("tutorSlice", true);
			UpgradeService.instance.FindItem("fh").quantity = 1;
			g.Tap("play");
			// a chance of 100 makes the fatal marker show on the next enemy it can mark.
			EnemesManager.instance.fatalMarker.fatalChance = 100;
			Assert.True(Fight(g, 30, delegate { return Shows("Tap the marked demon!"); }));
			// the screen description also lists object names, so the tutorial hand clone can be
			// found by text.
			Assert.True(Shows("tutorHand(Clone)"));
			Vector3 marker = Camera.main.WorldToScreenPoint(EnemesManager.instance.fatalMarker.markerRender.transform.position);
			g.host.Tap(marker.x, marker.y, Engine.frameTime);
			Assert.True(Until(g, 2, delegate { return Shows("Spread two fingers to tear it apart!"); }));
			Assert.False(Shows("Tap the marked demon!"));
			g.host.Spread(marker.x, marker.y);
			Assert.Equal(1, ProfileData.instance.GetIntData(ProfileData.eDataId.fatalityTutor));
			Assert.False(TutorialManager.instance.IsNeedFatalityTapTutor);

			// automatic waves off and everything released, so only the portals spawned below are
			// on the field.
			WaveGenerator.instance.automaticWave = false;
			WaveGenerator.instance.ReleaseAllWaves();
			EnemesManager.instance.ReleaseAllEnemes();
			UpgradeService.instance.FindItem("cb").quantity = 1;
			// rank 6 shows no portal tutorial and rank 7 does, with the "cb" upgrade owned.
			ProfileData.instance.SetData(ProfileData.eDataId.playerrank, 6);
			Assert.False(PortalShowsTutorial(g));
			ProfileData.instance.SetData(ProfileData.eDataId.playerrank, 7);
			Assert.True(PortalShowsTutorial(g));
			// two diagonal swipes, (300,600) to (700,200) and (700,600) to (300,200), cross to
			// make the gesture.
			g.host.Swipe(300, 600, 700, 200, 0.2f);
			g.Wait(0.1f);
			g.host.Swipe(700, 600, 300, 200, 0.2f);
			g.Wait(0.5f);
			Assert.False(Shows("Draw a cross to close the portal!"));
			Assert.Equal(1, ProfileData.instance.GetIntData(ProfileData.eDataId.portalCloseTutor));
			// with portalCloseTutor at 1, a new portal no longer shows the text.
			Assert.False(PortalShowsTutorial(g));
		}
	}

	/// <summary>
	/// clears the field, spawns one portal at depth 1200 and reports whether its tutorial text
	/// shows after half a second.
	/// </summary>
	static bool PortalShowsTutorial(TestGame g)
	{
		EnemesManager.instance.ReleaseAllEnemes();
		g.Wait(0.5f);
		EnemesManager.instance.SpawnMonster(BaseEnemy.eEnemyID.portal, new Vector3(0, 0, 1200), (BaseEnemy.SpecialParam[])null);
		g.Wait(0.5f);
		return Shows("Draw a cross to close the portal!");
	}

	static string Launchable()
	{
		string ids = "";
		foreach (WavePrefabSet set in WaveGenerator.instance.wavePrefabs)
		{
			if (set.CanLaunch())
				ids += (ids.Length > 0 ? " " : "") + set.prefabId;
		}
		return ids;
	}

	static bool Shows(string text)
	{
		return Engine.DescribeScreen().Contains(text);
	}

	// frames until the condition holds, at most the given seconds
	static bool Until(TestGame g, float seconds, Func<bool> done)
	{
		// checks before each frame, then once more when time is up, so a condition met on the last
		// frame still counts.
		for (float t = 0; t < seconds; t += Engine.frameTime)
		{
			if (done())
				return true;
			g.host.Wait(Engine.frameTime);
		}
		return done();
	}

	// plays as a user would: taps the demons (bats first, they come fast) until the condition holds
	static bool Fight(TestGame g, float seconds, Func<bool> done)
	{
		// Each round picks a target and taps it, then runs Until for 0.2 s. Enemies still born or
		// init are skipped. Once a bat is chosen it is kept, so the first bat in the list wins,
		// else the last eligible enemy. With pig, bat, imp the bat is tapped.
		for (float t = 0; t < seconds; t += 0.2f)
		{
			if (done())
				return true;
			BaseEnemy target = null;
			for (BaseEnemy e = EnemesManager.instance.enemyRoot; e != null; e = e.next)
			{
				if (e.IsAlive() && e.State != BaseEnemy.EnemyState.born && e.State != BaseEnemy.EnemyState.init
					&& (target == null || target.EnemyId != BaseEnemy.eEnemyID.bat))
				{
					target = e;
				}
			}
			if (target != null)
				g.host.Tap(target.AutoTapPos.x, target.AutoTapPos.y, Engine.frameTime);
			if (Until(g, 0.2f, done))
				return true;
		}
		return done();
	}
}
