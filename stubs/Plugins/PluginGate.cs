// Stands in for the device's local notifications plug-in.
// Keeps (and logs) the scheduled notifications in a list that can be read; nothing is shown.
using UnityEngine;
using System.Collections.Generic;

public class PluginGate
{
	public class Notification
	{
		public string title;
		public string text;
		public int delaySeconds;
	}

	static public List<Notification> notifications = new List<Notification>();

	static public void DeleteAllNotifications()
	{
		notifications.Clear();
		Debug.Log("PluginGate: delete all notifications");
	}

	static public void AddNotification(string title, string text, int delaySeconds)
	{
		Notification n = new Notification();
		n.title = title;
		n.text = text;
		n.delaySeconds = delaySeconds;
		notifications.Add(n);
		Debug.Log("PluginGate: add notification \"" + title + "\" in " + delaySeconds + " s: " + text);
	}
}
