using System;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;
using Xunit;
using Path = System.IO.Path;

// The game keeps its services and databases in statics: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Start", DisableParallelization = true)]
public class StartCollection
{
}

[Collection("Start")]
public class StartTests
{
	[Fact]
	public void TheGameStartsPlaysTwoTurnsAndQuits()
	{
		int exitCode;
		string text = StartTests.Run(out exitCode, "-empires", "2", "-turns", "2", "-frames", "5000");
		Assert.True(exitCode == 0, text);
		Assert.Contains("[server] turn 0: GameServerState_Turn_Ended", text);
		Assert.Contains("[server] turn 1: GameServerState_Turn_Ended", text);
		Assert.Contains("empire Empire#1", text);
		// The game was launched from the main menu's single player lobby, shown on the new-game screen.
		MainMenuScreen mainMenuScreen = Gui.GuiService.GetWindow<MainMenuScreen>(false);
		NewGameScreen newGameScreen = Gui.GuiService.GetWindow<NewGameScreen>(false);
		Session session = Services.GetService<ISessionService>().Session;
		Assert.True(mainMenuScreen.AutoStart);
		Assert.Equal(SessionMode.Single, session.SessionMode);
		Assert.Same(session, newGameScreen.Session);
		Assert.True(session.LocalPlayerReady);
		Assert.Equal(2, session.Count);
		Assert.True(session[0].IsHuman && !session[1].IsHuman);
		Assert.Equal("Small", session.GetLobbyData(LobbyData.WorldSettings.GalaxySize));
	}

	[Fact]
	public void AnUnknownTestIsReportedAsAnErrorAndTheGameQuits()
	{
		int exitCode;
		string text = StartTests.Run(out exitCode, "-executetest", "NoSuchTest", "-frames", "100");
		Assert.True(exitCode == 0, text);
		Assert.Contains("Can't retrieve test method: NoSuchTest", text);
		Assert.Contains("TestResult=Error", text);
		Assert.DoesNotContain("New game:", text);
		Assert.DoesNotContain("Exception", text);
	}

	[Fact]
	public void TheQuickTestOpensTheTechnologyScreenThroughTheGuiService()
	{
		int exitCode;
		string text;
		try
		{
			text = StartTests.Run(out exitCode, "-executetest", "RunQuickTest", "-frames", "30000");
		}
		finally
		{
			// The test's game settings (its slots' factions) stay out of the other tests' games.
			Cyrotor.Unity.Framework.Application.Registry.Clear();
		}

		Assert.True(exitCode == 0, text);
		Assert.Contains("Checking in game screens", text);
		// The scenario ran to its end: only the framerate, a figure of the machine, may fail it.
		Assert.DoesNotContain("Too many garbage collections", text);
		Assert.True(text.Contains("TestResult=Success") || text.Contains("Framerate is too low"), text);
		Assert.DoesNotContain("The window TechnologyScreen failed", text);
		TechnologyScreen technologyScreen = Gui.GuiService.GetWindow<TechnologyScreen>(false);
		Assert.True(technologyScreen.Loaded);
		Assert.NotNull(technologyScreen.InspectedEmpire);
		Assert.Same(Gui.PlayerEmpire, technologyScreen.InspectedEmpire);
	}

	public static string Run(out int exitCode, params string[] args)
	{
		TextWriter output = Console.Out;
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		// The game's data is read afresh, not left over from the other tests' tables.
		Databases.Clear();
		if (!GameApplication.UserDirectory.StartsWith(Path.GetTempPath()))
		{
			GameApplication.UserDirectory = Path.Combine(Path.GetTempPath(), "StartTests");
		}
		try
		{
			Console.SetOut(log);
			Console.SetError(log);
			exitCode = Program.Main(args);
		}
		finally
		{
			Console.SetOut(output);
			Console.SetError(error);
		}
		return log.ToString();
	}
}
