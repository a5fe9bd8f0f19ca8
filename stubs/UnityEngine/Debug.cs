// Part of the stand-in for the Unity engine: Debug prints a line on the console and tells onLog.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static Action<string> onLog;

		public static void Log(object message)
		{
			Write(Text(message));
		}

		public static void LogWarning(object message)
		{
			Write("Warning: " + Text(message));
		}

		public static void LogError(object message)
		{
			Write("Error: " + Text(message));
		}

		static string Text(object message)
		{
			return message == null ? "Null" : message.ToString();
		}

		static void Write(string line)
		{
			Console.WriteLine(line);
			if (onLog != null)
				onLog(line);
		}
	}
}
