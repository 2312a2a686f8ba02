using System.Reflection;
using Cyrotor.Unity.Gui;
using Xunit;

// The confirmations, the in-game menu and the main menu, played from the start through the windows the game shows.
[Collection("Start")]
public class MenuTests
{
	// The academy's sell button asks its question in the message box: Cancel keeps the hero, Ok sells it.
	[Fact]
	public void AHeroSoldFromTheAcademyScreenIsSoldOnOkAndNotOnCancel()
	{
		System.Collections.Generic.List<int> heroes = new System.Collections.Generic.List<int>();
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			heroes.Add(empire.GetAgency<DepartmentOfEducation>().ActiveHeroes.Count);
			if (turn == 1)
			{
				EconomyJobTests.PostAsThePlayer(new OrderRecruitHero(empire.Index, "HeroPilotAurora", 0));
			}
			else if (turn == 2 || turn == 3)
			{
				ControlBannerToggle toggle = System.Linq.Enumerable.First(Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles, candidate => candidate.Screen is AcademyScreen);
				toggle.Toggle.Switch();
				Assert.True(toggle.Screen.Shown);
				MenuTests.Click(toggle.Screen, "OnSellCb");
				MessageBoxNonBlockingWindow box = Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(false);
				Assert.True(box.Shown);
				MenuTests.Click(box, (turn == 2) ? "OnCancelCb" : "OnValidateCb");
				Assert.False(box.Shown);
				toggle.Toggle.Switch();
			}
		});
		// The heroes at each turn: none until recruited, kept on Cancel, sold on Ok.
		Assert.Equal(new int[] { 0, 1, 1, 0 }, heroes.GetRange(heroes.Count - 4, 4).ToArray());
	}

	// The end-turn window's game menu button opens the in-game menu: its save item saves the game, its load
	// item loads that last save, which plays on at the saved turn, and its quit item quits.
	[Fact]
	public void TheInGameMenuSavesLoadsTheLastSaveAndQuits()
	{
		GameApplication.UserDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MenuTests-" + System.Guid.NewGuid().ToString("N"));
		System.IO.TextWriter output = System.Console.Out;
		System.IO.StringWriter log = new System.IO.StringWriter();
		System.Console.SetOut(log);
		Cyrotor.Unity.Framework.Databases.Clear();
		EngineLoop loop = EconomyJobTests.StartTheGame("MenuTests", 20);
		GameClient savingClient = null;
		GameClient loadedClient = null;
		string saved = null;
		try
		{
			while (loop.FrameCount < 5000 && !Cyrotor.Unity.Framework.Application.IsQuitting)
			{
				loop.RunFrame();
				Cyrotor.Unity.Session.ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
				GameClient client = (sessionService != null && sessionService.Session != null) ? sessionService.Session.GameClient as GameClient : null;
				if (client == null || !(client.CurrentState is GameClientState_Turn_Main) || client.Game.Turn < 2 || client == loadedClient)
				{
					continue;
				}
				if (savingClient == null)
				{
					savingClient = client;
					MenuTests.OpenTheGameMenu().SaveItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
					saved = MainMenuScreen.GetLastSave().SourceFileName;
					MenuTests.OpenTheGameMenu().LoadItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
				}
				else if (client != savingClient)
				{
					loadedClient = client;
					Assert.Equal(2, client.Game.Turn);
					MenuTests.OpenTheGameMenu().QuitItem.ButtonAgeTransform.GetComponent<AgeControlButton>().Activate();
				}
			}
		}
		finally
		{
			System.Console.SetOut(output);
		}
		Assert.True(loadedClient != null, log.ToString());
		Assert.EndsWith("QuickSave.sav", saved);
		Assert.Contains("read: turn 2.", log.ToString());
		Assert.True(Cyrotor.Unity.Framework.Application.IsQuitting);
	}

	// A new process told to continue picks the main menu's continue entry, the button the menu made from its
	// data: it loads the last save, the one the previous process wrote at its first turn's end, and plays on from it.
	[Fact]
	public void ANewProcessToldToContinueLoadsTheLastSaveThroughTheMainMenuAndPlaysOn()
	{
		GameApplication.UserDirectory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MenuTests-" + System.Guid.NewGuid().ToString("N"));
		int exitCode;
		string first = StartTests.Run(out exitCode, "-turns", "2");
		Assert.True(exitCode == 0, first);
		string continued = StartTests.Run(out exitCode, "-continue", "-turns", "2");
		Assert.True(exitCode == 0, continued);
		Assert.Contains("Loading the saved game 'AutoSave 1'", continued);
		Assert.Contains("read: turn 1.", continued);
		Assert.Contains("[client] turn 2: GameClientState_Turn_Main", continued);
		Assert.Contains("2 turns played: quitting.", continued);
	}

	internal static GameMenuModalWindow OpenTheGameMenu()
	{
		EndTurnWindow endTurnWindow = Gui.GuiService.GetWindow<EndTurnWindow>(false);
		Assert.True(endTurnWindow.Shown);
		endTurnWindow.GetType().GetMethod("OnGameMenuCb", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(endTurnWindow, new object[] { endTurnWindow.GameMenuButton.gameObject });
		GameMenuModalWindow menu = Gui.GuiService.GetWindow<GameMenuModalWindow>(false);
		Assert.True(menu.Shown);
		return menu;
	}

	private static void Click(object window, string handler)
	{
		window.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { });
	}
}
