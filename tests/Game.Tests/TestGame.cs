/*
 * Each test gets its own host on a fresh temporary PlayerPrefs file, and every log line is
 * collected for later checks. Buttons are found among the active scene objects by their event
 * parameter and tapped at their on-screen centre. Start can be called again to restart the program
 * on the same file, so saved profile data carries over. Dispose detaches the log hook and deletes
 * the file. Parallel runs are off because Debug.onLog is one static hook that every game would
 * overwrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One game for a test: the scene of src/Scene on its own PlayerPrefs file, driven through the player's host.
/// </summary>
public class TestGame : IDisposable
{
	/// <summary>
	/// a new name for every game, so no test sees another's saved profile.
	/// </summary>
	public readonly string prefsFile = Path.Combine(Path.GetTempPath(), "demons-" + Guid.NewGuid().ToString("N") + ".prefs");
	public readonly List<string> log = new List<string>();
	public Host host;

	public TestGame()
	{
		Start();
	}

	// a new start of the program on the same PlayerPrefs file
	public void Start()
	{
		host = new Host(prefsFile);
		// each start replaces the hook, but the log list is kept, so lines from before a restart
		// still count in Logged.
		Debug.onLog = log.Add;
	}

	public void Wait(float seconds)
	{
		host.Wait(seconds);
	}

	/// <summary>
	/// first active button whose eventParam matches, or null; Tap then fails its assert with the
	/// parameter in the message.
	/// </summary>
	public ScreenButton Button(string param)
	{
		foreach (ScreenButton b in UnityEngine.Object.FindSceneObjectsOfType(typeof(ScreenButton)))
		{
			if (b.eventParam == param && b.gameObject.active)
				return b;
		}
		return null;
	}

	public ScreenButton Button(eBaseEventType type, string param)
	{
		foreach (ScreenButton b in UnityEngine.Object.FindSceneObjectsOfType(typeof(ScreenButton)))
		{
			if (b.eventType == type && b.eventParam == param && b.gameObject.active)
				return b;
		}
		return null;
	}

	public void Tap(string buttonParam)
	{
		Tap(Button(buttonParam), buttonParam);
	}

	public void Tap(eBaseEventType type, string buttonParam)
	{
		Tap(Button(type, buttonParam), buttonParam);
	}

	void Tap(ScreenButton b, string buttonParam)
	{
		Assert.True(b != null, "no button " + buttonParam + " on the screen");
		// aims at the button's own renderer, else its text mesh's renderer, else only its
		// transform position.
		Renderer r = b.render != null ? (Renderer)b.render : (b.textMesh != null ? b.textMesh.renderer : null);
		// the bounds centre is projected through the button's refCam, because that camera may not
		// be the main one.
		Vector3 p = b.refCam.WorldToScreenPoint(r != null ? r.bounds.center : b.transform.position);
		host.Tap(p.x, p.y, Engine.frameTime);
		// a tenth of a second so the tap is handled before the test checks the screen.
		host.Wait(0.1f);
	}

	public bool Logged(string part)
	{
		foreach (string line in log)
		{
			if (line.Contains(part))
				return true;
		}
		return false;
	}

	public void Dispose()
	{
		Debug.onLog = null;
		File.Delete(prefsFile);
	}
}
