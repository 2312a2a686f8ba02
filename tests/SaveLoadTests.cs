using System;
using System.IO;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;
using Path = System.IO.Path;

[Collection("Start")]
public class SaveLoadTests
{
	[Fact]
	public void AGameSavedAtItsMainPhaseLoadsAtTheSavedTurnWithTheSameEmpiresSystemsAndFleets()
	{
		string userDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		GameApplication.CommandLineArguments = new GameApplication.CommandLine(new string[] { "-empires", "2", "-galaxysize", "Small" });
		UnityEngine.Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "Data");
		UnityEngine.Application.isPlaying = true;
		GameObject gameObject = new GameObject("Application");
		EngineLoop loop = new EngineLoop(1f / 30f);
		loop.AddRoot(gameObject);
		gameObject.AddComponent<GameApplication>();
		loop.AwakeNewBehaviours();
		string saved = null;
		string loaded = null;
		IGameClient savingClient = null;
		while (loaded == null && loop.FrameCount < 5000)
		{
			loop.RunFrame();
			ISessionService sessionService = Services.GetService<ISessionService>();
			GameClient client = (sessionService != null && sessionService.Session != null) ? sessionService.Session.GameClient as GameClient : null;
			if (client == null || !(client.CurrentState is GameClientState_Turn_Main) || client.Game.Turn < 1)
			{
				continue;
			}
			IGameSerializationService service = Services.GetService<IGameSerializationService>();
			if (saved == null)
			{
				client.Game.Empires[0].GetAgency<DepartmentOfScience>().UnlockTechnology("TechnologyEngines", true, true, false, true, true, false);
				saved = SaveLoadTests.Describe(client.Game);
				savingClient = client;
				string savedPath = null;
				service.SaveGame("My game", "MyGame", GameSaveOptions.None, path => savedPath = path, exception => { throw exception; });
				Assert.Equal("My game", service.RetrieveGameSaveDescriptor("MyGame").Title);
				Assert.True(File.Exists(savedPath));
				service.LoadGame(service.RetrieveGameSaveDescriptor("MyGame"));
			}
			else if (client != savingClient)
			{
				loaded = SaveLoadTests.Describe(client.Game);
			}
		}
		Cyrotor.Unity.Framework.Application.Quit();
		UnityEngine.Object.Destroy(gameObject);
		Assert.Contains("researched TechnologyEngines", saved);
		Assert.Matches("fleets [0-9]+@[0-9]+x[0-9]+", saved);
		Assert.NotNull(loaded);
		Assert.Equal(saved, loaded);
	}

	[Fact]
	public void EachTurnsEndIsAutosavedAndTheSeriesKeepsAsManySavesAsTheOptionsAllow()
	{
		string userDirectory = Path.Combine(Path.GetTempPath(), "SaveLoadTests-" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		int exitCode;
		string text = StartTests.Run(out exitCode, "-empires", "2", "-turns", "3", "-frames", "5000");
		Assert.True(exitCode == 0, text);
		string directory = GameApplication.CurrentGameSaveDirectory;
		GameSerializationService service = new GameSerializationService();
		Assert.Equal("AutoSave 1", service.RetrieveGameSaveDescriptor("AutoSave 1").Title);
		Assert.Equal("AutoSave 2", service.RetrieveGameSaveDescriptor("AutoSave 2").Title);
		// Five autosaves at most (AutosavesMax): with six there, the seventh leaves room for itself and the four last.
		for (int number = 3; number <= 6; number++)
		{
			File.Copy(Path.Combine(directory, "AutoSave 1.sav"), Path.Combine(directory, "AutoSave " + number + ".sav"), true);
		}
		Assert.Equal(7, service.ProcessIncremental(directory, "AutoSave"));
		Assert.False(File.Exists(Path.Combine(directory, "AutoSave 2.sav")));
		Assert.True(File.Exists(Path.Combine(directory, "AutoSave 3.sav")));
		Directory.Delete(userDirectory, true);
	}

	// The turn, each empire's faction, fleets (node and ships) and researched technologies, and each star system's planets.
	private static string Describe(Game game)
	{
		string text = "turn " + game.Turn;
		foreach (Empire empire in game.Empires)
		{
			DepartmentOfDefense defense = empire.GetAgency<DepartmentOfDefense>();
			DepartmentOfScience science = empire.GetAgency<DepartmentOfScience>();
			text += "; " + empire.Name + " " + empire.Faction.Name + " fleets " + ((defense != null) ? string.Join(",", defense.Fleets.Select(fleet => fleet.GUID + "@" + fleet.NodePosition.NodeIndex + "x" + fleet.ShipsCount)) : string.Empty);
			text += " researched " + ((science != null) ? string.Join(",", Databases.GetDatabase<TechnologyDefinition>().Where(technology => science.IsResearched(technology.Name)).Select(technology => technology.Name)) : string.Empty);
		}
		foreach (GameNode gameNode in game.Galaxy.GameNodes)
		{
			StarSystemNode starSystemNode = gameNode as StarSystemNode;
			text += "; " + gameNode.GetType().Name + ((starSystemNode != null && starSystemNode.Planets != null) ? " planets " + starSystemNode.Planets.Count : string.Empty);
		}
		return text;
	}
}
