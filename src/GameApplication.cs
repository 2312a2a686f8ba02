using System;
using System.Globalization;
using System.IO;
using Path = System.IO.Path;
using Cyrotor;

/// <summary>
/// The game's application: its command line, the registry keys of its preferences and the
/// folders where saves and dumps go.
/// </summary>
public partial class GameApplication : Cyrotor.Unity.Framework.Application
{
	private static string userDirectory;

	static GameApplication()
	{
		GameApplication.CommandLineArguments = new GameApplication.CommandLine(Environment.GetCommandLineArgs());
	}

	// The engine's command line by default; a host running the game in its own process sets it.
	public static GameApplication.CommandLine CommandLineArguments { get; set; }

	/// <summary>
	/// The folder under which saves and dumps are written; the user's local application data by
	/// default.
	/// </summary>
	public static string UserDirectory
	{
		get
		{
			if (string.IsNullOrEmpty(GameApplication.userDirectory))
			{
				string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				if (string.IsNullOrEmpty(root))
				{
					root = Path.GetTempPath();
				}
				GameApplication.userDirectory = Path.Combine(root, "SpaceStrategyGame");
			}
			return GameApplication.userDirectory;
		}
		set
		{
			GameApplication.userDirectory = value;
		}
	}

	public static string CurrentGameSaveDirectory
	{
		get
		{
			return GameApplication.EnsureDirectory(Path.Combine(GameApplication.UserDirectory, "Save Files"));
		}
	}

	public static string DumpFilesDirectory
	{
		get
		{
			return GameApplication.EnsureDirectory(Path.Combine(GameApplication.UserDirectory, "Dump Files"));
		}
	}

	private static string EnsureDirectory(string path)
	{
		if (!Directory.Exists(path))
		{
			Directory.CreateDirectory(path);
		}
		return path;
	}

	/// <summary>
	/// The switches given on the command line: -nov(ideo), -disableai, -executetest NAME, -mainmenu, and the new
	/// game's settings -galaxysize NAME, -empires N, -turns N (turns to play before quitting).
	/// </summary>
	public class CommandLine
	{
		public CommandLine(string[] arguments)
		{
			if (arguments == null)
			{
				return;
			}
			for (int index = 0; index < arguments.Length; index++)
			{
				string argument = arguments[index].TrimStart('-', '/').ToLowerInvariant();
				switch (argument)
				{
				case "novideo":
				case "nov":
					this.NoVideo = true;
					break;
				case "disableai":
					this.DisableAI = true;
					break;
				case "continue":
					this.Continue = true;
					break;
				case "mainmenu":
					this.MainMenu = true;
					break;
				case "executetest":
					if (index + 1 < arguments.Length)
					{
						this.ExecuteTest = arguments[++index];
					}
					break;
				case "galaxysize":
					if (index + 1 < arguments.Length)
					{
						this.GalaxySize = arguments[++index];
					}
					break;
				case "empires":
				case "turns":
					int value;
					if (index + 1 < arguments.Length && int.TryParse(arguments[index + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
					{
						index++;
						if (argument == "empires")
						{
							this.Empires = value;
						}
						else
						{
							this.Turns = value;
						}
					}
					break;
				}
			}
		}

		public bool NoVideo { get; private set; }

		public bool DisableAI { get; private set; }

		// The main menu's continue entry is picked instead of the new game.
		public bool Continue { get; private set; }

		// Somebody sits at the screen: the main menu waits for its entries to be picked.
		public bool MainMenu { get; private set; }

		public string ExecuteTest { get; private set; }

		public string GalaxySize { get; private set; }

		// Zero when not given.
		public int Empires { get; private set; }

		// Zero when not given: play on until told to quit.
		public int Turns { get; private set; }
	}

	/// <summary>
	/// Registry keys of the game's preferences.
	/// </summary>
	public static class Registers
	{
		public static readonly StaticString ExcludedLoadingTipNumbers = new StaticString("Preferences/Gui/ExcludedLoadingTipNumbers");

		public static readonly StaticString JournalShowModdedGames = new StaticString("Preferences/Gui/JournalShowModdedGames");

		public static readonly StaticString ShowScanViewCaptions = new StaticString("Preferences/Gui/ShowScanViewCaptions");

		public static readonly StaticString ShowScanViewSystemInfos = new StaticString("Preferences/Gui/ShowScanViewSystemInfos");

		public static readonly StaticString ShowScanViewTraitorInfos = new StaticString("Preferences/Gui/ShowScanViewTraitorInfos");
	}
}
