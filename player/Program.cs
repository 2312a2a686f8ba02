using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: does the engine's part for the game. It creates the scene's object with the game's
/// Application component, found by name as the engine finds a scene's component class, and runs its
/// frames until the game quits or the frame limit is reached.
/// </summary>
public static class Program
{
	private const string ApplicationTypeName = "GameApplication, Assembly-CSharp";

	private const int DefaultFrameLimit = 100000;

	private const float FrameDeltaTime = 1f / 30f;

	public static int Main(string[] args)
	{
		// The game reads its settings (-galaxysize, -empires, -turns, -executetest) from the command line it is
		// given; the player checks them, reads its own frame limit and hands them to the game (a test
		// calls Main in its own process, whose command line is not this one).
		int frameLimit = Program.DefaultFrameLimit;
		for (int index = 0; index < args.Length; index++)
		{
			string name = args[index].TrimStart('-', '/').ToLowerInvariant();
			switch (name)
			{
			case "help":
			case "h":
			case "?":
				Program.PrintUsage();
				return 0;
			case "galaxysize":
				if (index + 1 >= args.Length)
				{
					return Program.Fail("-galaxysize needs a size name (e.g. Small).");
				}
				index++;
				break;
			case "executetest":
				if (index + 1 >= args.Length)
				{
					return Program.Fail("-executetest needs the name of a test of the game's catalog (e.g. RunQuickTest).");
				}
				index++;
				break;
			case "empires":
			case "turns":
			case "frames":
				int value;
				if (index + 1 >= args.Length || !int.TryParse(args[index + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value) || value <= 0)
				{
					return Program.Fail("-" + name + " needs a positive whole number.");
				}
				index++;
				if (name == "frames")
				{
					frameLimit = value;
				}
				break;
			}
		}
		Type applicationType = Type.GetType(Program.ApplicationTypeName, false);
		if (applicationType == null)
		{
			return Program.Fail("the game's Application component '" + Program.ApplicationTypeName + "' is not in the game's assembly (it is not in the build yet), so there is nothing to start.");
		}
		if (!typeof(MonoBehaviour).IsAssignableFrom(applicationType))
		{
			return Program.Fail("'" + applicationType.FullName + "' is not a MonoBehaviour, so the engine can't add it to an object.");
		}
		// Without settings the player starts a small galaxy of two empires and plays two turns; a
		// test plays as many turns as it says.
		System.Collections.Generic.List<string> settings = new System.Collections.Generic.List<string>(args);
		Program.AddDefault(settings, "galaxysize", "Small");
		Program.AddDefault(settings, "empires", "2");
		if (!Program.HasSetting(settings, "executetest"))
		{
			Program.AddDefault(settings, "turns", "2");
		}
		GameApplication.CommandLineArguments = new GameApplication.CommandLine(settings.ToArray());
		// The engine tells the game where its data files lie: the Data folder beside the program.
		UnityEngine.Application.streamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
		UnityEngine.Application.isPlaying = true;
		GameObject gameObject = new GameObject("Application");
		EngineLoop engineLoop = new EngineLoop(Program.FrameDeltaTime);
		engineLoop.AddRoot(gameObject);
		gameObject.AddComponent(applicationType);
		engineLoop.AwakeNewBehaviours();
		if (!engineLoop.CanStepCoroutines)
		{
			Console.WriteLine("player: the engine stand-in keeps no coroutines the loop can reach; coroutines won't run.");
		}
		while (!Cyrotor.Unity.Framework.Application.IsQuitting && engineLoop.FrameCount < frameLimit)
		{
			engineLoop.RunFrame();
		}
		UnityEngine.Application.isPlaying = false;
		if (!Cyrotor.Unity.Framework.Application.IsQuitting)
		{
			Console.WriteLine("player: stopped after {0} frames (the frame limit) before the game quit.", engineLoop.FrameCount);
			return 2;
		}
		Console.WriteLine("player: the game quit after {0} frames.", engineLoop.FrameCount);
		return 0;
	}

	private static void AddDefault(System.Collections.Generic.List<string> settings, string name, string value)
	{
		if (!Program.HasSetting(settings, name))
		{
			settings.Add("-" + name);
			settings.Add(value);
		}
	}

	private static bool HasSetting(System.Collections.Generic.List<string> settings, string name)
	{
		foreach (string setting in settings)
		{
			if (setting.TrimStart('-', '/').ToLowerInvariant() == name)
			{
				return true;
			}
		}
		return false;
	}

	private static int Fail(string message)
	{
		Console.Error.WriteLine("player: " + message);
		return 1;
	}

	private static void PrintUsage()
	{
		Console.WriteLine("usage: player [-galaxysize NAME] [-empires N] [-turns N] [-frames N] [-executetest NAME] [-continue] [-mainmenu]");
		Console.WriteLine("  -galaxysize NAME  size of the new galaxy (a galaxy size of the game's data; default Small)");
		Console.WriteLine("  -empires N        number of empires in the new game (default 2)");
		Console.WriteLine("  -turns N          turns to play before the game quits (default 2)");
		Console.WriteLine("  -frames N         most frames to run (default " + Program.DefaultFrameLimit + ")");
		Console.WriteLine("  -executetest NAME runs the test NAME of the game's catalog (e.g. RunQuickTest) and quits with its result");
		Console.WriteLine("  -continue         loads the last save through the main menu's continue entry instead of a new game");
		Console.WriteLine("  -mainmenu         the main menu waits for a user at the screen instead of starting a new game by itself");
	}
}
