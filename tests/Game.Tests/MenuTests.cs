/*
 * Drives the menus of a booted game through a TestGame host, which taps buttons by name or by
 * event and parameter, sends device keys, and steps time. Each test first waits eight seconds so
 * boot ends on the start screen, then checks the global singletons (MenuManager, ProfileData,
 * PromptDialog, LocService) that the taps change. The using block disposes the game at the end of
 * each test. LanguageSwitchesAndIsUsedAtTheNextStart calls g.Start() to boot again in the same
 * host, and the saved language and menu page carry over.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
	[Fact]
	public void BootShowsTheMainMenu()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			Assert.Same(StartScreen.instance, InterfaceManager.instance.curActiveScreen);
			// The title is checked as a literal here, before any language change, so it holds for
			// the default language only.
			Assert.Equal("Game Menu", MenuManager.instance.nodTitle.text);
			foreach (string b in new string[] { "play", "store", "options", "info", "boards", "buyFullVer" })
				Assert.NotNull(g.Button(b));
			// Assert.Single fails on no notification or on more than one, so boot must raise
			// exactly one, and it is the launch one.
			Assert.Equal("Launch game", Assert.Single(PluginGate.notifications).title);
		}
	}

	[Fact]
	public void ProfileIsCreatedChosenAndDeleted()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("exit");
			// The slot tapped as "2" is checked below as profile 1. It takes two taps on the same
			// empty slot before the create prompt is up.
			g.Tap(eBaseEventType.chooseProfile, "2");
			g.Tap(eBaseEventType.chooseProfile, "2");
			Assert.Equal(LocService.GetLocString("Create Profile"), PromptDialog.instance.refTitleText.text);
			g.Tap("ok");
			Assert.True(ProfileData.instance.IsHaveProfile(1));
			Assert.Equal(1, ProfileData.instance.CurProfile);
			Assert.Equal("Game Menu", MenuManager.instance.nodTitle.text);

			g.Tap("exit");
			g.Tap(eBaseEventType.deleteProfile, "2");
			// Answering "no" closes the delete prompt and the profile stays, so the second attempt
			// needs its own tap on the slot.
			g.Tap("no");
			Assert.True(ProfileData.instance.IsHaveProfile(1));
			g.Tap(eBaseEventType.deleteProfile, "2");
			g.Tap("ok");
			Assert.False(ProfileData.instance.IsHaveProfile(1));
			// A freed slot shows the localized "Empty" text in its TextMesh rather than the
			// profile's data.
			Assert.Equal(LocService.GetLocString("Empty"), ProfileManager.instance.profiles[1].GetComponent<TextMesh>().text);
		}
	}

	[Fact]
	public void PagesAndBackKeyLeadToTheQuitPrompt()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("info");
			g.Tap("about");
			Assert.Equal("About", MenuManager.instance.nodTitle.text);
			// "exit" on a sub-page goes up one level, from About back to Info. The back key does
			// the same from Info to the root.
			g.Tap("exit");
			Assert.Equal("Info", MenuManager.instance.nodTitle.text);
			g.host.Key(PluginDeviceKey.eDeviceKeyDown.kBack);
			// The 0.1 second wait lets the host handle the key before the title is read.
			g.Wait(0.1f);
			Assert.Equal("Game Menu", MenuManager.instance.nodTitle.text);

			// On the root page the back key opens the quit prompt instead of going up. A second
			// back key closes it without quitting.
			g.host.Key(PluginDeviceKey.eDeviceKeyDown.kBack);
			g.Wait(0.1f);
			Assert.NotNull(PromptDialog.instance.rootDialog);
			g.host.Key(PluginDeviceKey.eDeviceKeyDown.kBack);
			g.Wait(0.1f);
			Assert.Null(PromptDialog.instance.rootDialog);
			Assert.False(Engine.quitRequested);
			// a dialog without a title shows its message alone
			PromptDialog.Launch(null, "Saved", PromptDialog.EMode.Ok, -1, null);
			// With a null title, the title object is switched off and only the message text is
			// set.
			g.Wait(0.1f);
			Assert.False(PromptDialog.instance.refTitleText.gameObject.active);
			Assert.Equal("Saved", PromptDialog.instance.refMessageText.text);
			g.Tap("ok");
			Assert.Null(PromptDialog.instance.rootDialog);

			// Back key, then "ok" on the quit prompt, is the one path here that sets
			// quitRequested.
			g.host.Key(PluginDeviceKey.eDeviceKeyDown.kBack);
			g.Wait(0.1f);
			g.Tap("ok");
			Assert.True(Engine.quitRequested);
		}
	}

	[Fact]
	public void SoundVolumeCyclesAndIsKept()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("options");
			Assert.Equal("Loud", MenuManager.instance.btnSoundVol.textMesh.text);
			// From Loud, two taps reach Mute, stored as 2, and a third wraps to Loud, stored as 0,
			// so the cycle has three steps.
			g.Tap("sound");
			g.Tap("sound");
			Assert.Equal("Mute", MenuManager.instance.btnSoundVol.textMesh.text);
			Assert.Equal(2, ProfileData.instance.GetIntData(ProfileData.eDataId.sndvolume));
			g.Tap("sound");
			Assert.Equal("Loud", MenuManager.instance.btnSoundVol.textMesh.text);
			Assert.Equal(0, ProfileData.instance.GetIntData(ProfileData.eDataId.sndvolume));
		}
	}

	[Fact]
	public void LanguageSwitchesAndIsUsedAtTheNextStart()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("options");
			string english = MenuManager.instance.nodTitle.text;
			g.Tap("language");
			Assert.Equal("ru", LocService.curLocalId);
			Assert.NotEqual(english, MenuManager.instance.nodTitle.text);
			// The chosen language is kept in PlayerPrefs under "localsId", which is what the
			// restart below reads.
			Assert.Equal("ru", PlayerPrefs.GetString("localsId"));
			// a language package whose strings hold a comment adds them all
			LocService.instance.AddXmlAsset(new TextAsset("more", "<localization><strings><!-- more --><string id=\"More\" en=\"More\" ru=\"Ещё\"/></strings></localization>"));
			Assert.Equal("Ещё", LocService.GetLocString("More"));

			// g.Start() boots again in the same host, so PlayerPrefs and the saved menu page
			// survive.
			g.Start();
			g.Wait(8);
			Assert.Equal("ru", LocService.curLocalId);
			// the menu comes back on the page it was left at
			Assert.Equal(LocService.GetLocString("Options"), MenuManager.instance.nodTitle.text);
			Assert.NotEqual("Options", MenuManager.instance.nodTitle.text);
		}
	}

	[Fact]
	public void InfoLinksAskThePluginsAndGameCenterIsUnavailable()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("info");
			g.Tap("rateMe");
			g.Tap("logoFB");
			g.Tap("logoTwit");
			Assert.True(g.Logged("PluginRateApp: show rate prompt"));
			// Each link tap only writes to the host log, and the test reads those log lines rather
			// than any opened page.
			Assert.True(g.Logged("HttpBrowser: open https://www.facebook.com/"));
			Assert.True(g.Logged("HttpBrowser: open https://twitter.com/"));
			g.Tap("logoGC");
			// The half second lets the failed connection raise its prompt before the message is
			// read.
			g.Wait(0.5f);
			Assert.True(g.Logged("GCManager: launch board TotalScore"));
			Assert.Equal(LocService.GetLocString("UnableToConnect"), PromptDialog.instance.refMessageText.text);
		}
	}

	[Fact]
	public void FullVersionPurchaseIsRefused()
	{
		using (TestGame g = new TestGame())
		{
			g.Wait(8);
			g.Tap("buyFullVer");
			// After three seconds the purchase request is logged but refused. The flag stays off
			// and the start screen stays active.
			g.Wait(3);
			Assert.True(g.Logged("InappPurchase: request for buy"));
			Assert.False(GameStats.IsFullVersion);
			Assert.Same(StartScreen.instance, InterfaceManager.instance.curActiveScreen);
		}
	}
}
