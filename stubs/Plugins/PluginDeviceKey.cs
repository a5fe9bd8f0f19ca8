// Stands in for the device's back and menu keys plug-in.
// The host presses a key with Press(); the game sees it during the next frame, and it is cleared at that frame's end.
// QuitFromApp() ends the program.
using UnityEngine;

public class PluginDeviceKey
{
	public enum eDeviceKeyDown
	{
		none,
		kBack,
		kMenu,
	}

	static private eDeviceKeyDown keyDown = eDeviceKeyDown.none;

	// host side: the key pressed for the next frame
	static public void Press(eDeviceKeyDown k)
	{
		keyDown = k;
		// Engine.Reset drops the subscribers, so subscribe for each press
		Engine.onFrameEnd -= OnFrameEnd;
		Engine.onFrameEnd += OnFrameEnd;
	}

	static private void OnFrameEnd()
	{
		keyDown = eDeviceKeyDown.none;
		Engine.onFrameEnd -= OnFrameEnd;
	}

	static public eDeviceKeyDown GetDeviceKeyDown()
	{
		return keyDown;
	}

	static public void QuitFromApp()
	{
		Debug.Log("PluginDeviceKey: quit from app");
		Engine.Quit();
	}
}
