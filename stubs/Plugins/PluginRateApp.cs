// Stands in for the app store's rating prompt plug-in.
// There is no store here: the request is logged and no rating prompt stays open.
using UnityEngine;

public class PluginRateApp
{
	static public void ShowRatePromt()
	{
		Debug.Log("PluginRateApp: show rate prompt");
	}

	static public bool IsRateProcess()
	{
		return false;
	}
}
