using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's host: builds the scene and feeds it the commands of a user, one a line.
/// </summary>
public class Host
{
	/// <summary>
	/// Every command ends with its fingers lifted, so each command starts from an idle touch state.
	/// </summary>
	public const string usage = "commands: wait S | tap X Y [S] | swipe X1 Y1 X2 Y2 [S] | draw X1 Y1 X2 Y2 ... | spread X Y | key back|menu | screen | quit";

	public Host(string prefsFile)
	{
		Engine.Reset();
		PlayerPrefs.UseFile(prefsFile);
		GameScene.Build();
	}

	public void Wait(float seconds)
	{
		Engine.Run(seconds);
	}

	public void Tap(float x, float y, float seconds)
	{
		Vector2 pos = new Vector2(x, y);
		// At least one frame. For example, 0.1 s at a frame time of 0.02 s is 5 frames: Began,
		// then 4 Stationary.
		int frames = Frames(seconds);
		Touch(new Touch(0, pos, TouchPhase.Began));
		for (int i = 1; i < frames; i++)
			Touch(new Touch(0, pos, TouchPhase.Stationary));
		// A frame with no touches lifts the finger. Without it, the next command would start on a
		// held touch.
		Touch();
	}

	public void Swipe(float x1, float y1, float x2, float y2, float seconds)
	{
		Draw(new Vector2[] { new Vector2(x1, y1), new Vector2(x2, y2) }, seconds);
	}

	// one finger along the points, each stretch over the same time, then up
	public void Draw(Vector2[] points, float secondsPerStretch)
	{
		// Needs at least one point. Execute only passes two or more.
		Touch(new Touch(0, points[0], TouchPhase.Began));
		for (int p = 1; p < points.Length; p++)
		{
			int frames = Frames(secondsPerStretch);
			// i runs up to frames, so every stretch ends exactly on its point before the next
			// stretch starts.
			for (int i = 1; i <= frames; i++)
				Touch(new Touch(0, Vector2.Lerp(points[p - 1], points[p], (float)i / frames), TouchPhase.Moved));
		}
		Touch();
	}

	// two fingers at x,y moving apart
	public void Spread(float x, float y)
	{
		Vector2 c = new Vector2(x, y);
		Touch(new Touch(0, c - new Vector2(10, 0), TouchPhase.Began), new Touch(1, c + new Vector2(10, 0), TouchPhase.Began));
		int frames = Frames(0.3f);
		for (int i = 1; i <= frames; i++)
		{
			// The half gap grows from 10 to 200, so the fingers go from 20 to 400 apart over 0.3
			// s.
			Vector2 d = new Vector2(10 + 190f * i / frames, 0);
			Touch(new Touch(0, c - d, TouchPhase.Moved), new Touch(1, c + d, TouchPhase.Moved));
		}
		Touch();
	}

	public void Key(PluginDeviceKey.eDeviceKeyDown key)
	{
		PluginDeviceKey.Press(key);
		Engine.Step();
	}

	public string Screen()
	{
		return Engine.DescribeScreen();
	}

	/// <summary>
	/// Runs one command line; answers what it prints, or null to quit.
	/// </summary>
	public string Execute(string line)
	{
		string[] words = line.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return "";
		try
		{
			switch (words[0])
			{
			case "wait":
				Wait(Number(words, 1));
				return "";
			case "tap":
				// With no seconds given, the tap lasts one frame.
				Tap(Number(words, 1), Number(words, 2), words.Length > 3 ? Number(words, 3) : Engine.frameTime);
				return "";
			case "swipe":
				Swipe(Number(words, 1), Number(words, 2), Number(words, 3), Number(words, 4), words.Length > 5 ? Number(words, 5) : 0.2f);
				return "";
			case "draw":
				// The command word plus x,y pairs makes an odd count. At least 5 words means at
				// least two points.
				if (words.Length < 5 || words.Length % 2 == 0)
					break;
				Vector2[] points = new Vector2[(words.Length - 1) / 2];
				for (int i = 0; i < points.Length; i++)
					points[i] = new Vector2(Number(words, 1 + 2 * i), Number(words, 2 + 2 * i));
				Draw(points, 0.1f);
				return "";
			case "spread":
				Spread(Number(words, 1), Number(words, 2));
				return "";
			case "key":
				if (words.Length > 1 && (words[1] == "back" || words[1] == "menu"))
				{
					Key(words[1] == "back" ? PluginDeviceKey.eDeviceKeyDown.kBack : PluginDeviceKey.eDeviceKeyDown.kMenu);
					return "";
				}
				break;
			case "screen":
				return Screen();
			case "quit":
				return null;
			}
		}
		catch (FormatException)
		{
		}
		catch (IndexOutOfRangeException)
		{
		}
		// Unknown commands, bad or missing numbers and a bad key name all answer the usage line.
		return usage;
	}

	void Touch(params Touch[] touches)
	{
		Engine.SetTouches(touches);
		Engine.Step();
	}

	static int Frames(float seconds)
	{
		// Rounded to whole frames and never below 1, so zero or negative times still step once.
		return Math.Max(1, (int)Math.Round(seconds / Engine.frameTime));
	}

	static float Number(string[] words, int i)
	{
		return float.Parse(words[i], CultureInfo.InvariantCulture);
	}
}
