/*
 * Reads command lines from standard input and runs each one through a Host built on a prefs path;
 * a null result or a quit request ends the loop.
 */
using System;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string prefs = Environment.GetEnvironmentVariable("DEMONS_PREFS");
		Host host = new Host(string.IsNullOrEmpty(prefs) ? "player.prefs" : prefs);
		Console.WriteLine(Host.usage);
		string line;
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
		{
			string output = host.Execute(line);
			if (output == null)
				break;
			if (output.Length > 0)
				Console.WriteLine(output);
		}
		return 0;
	}
}
