// Stands in for the device's web browser plug-in: the request to open a page is logged.
using UnityEngine;

public class HttpBrowser
{
	static public void OpenBrowser(string url)
	{
		Debug.Log("HttpBrowser: open " + url);
	}
}
