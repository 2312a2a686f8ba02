using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

/// <summary>
/// The start: the application's services, then the main menu. With nobody at the screen, the main
/// menu opens a single player lobby that starts by itself; once the local player is ready the
/// hosting session's game server and game client are made in this process, their message boxes
/// joined in memory, and the game is launched.
/// </summary>
public partial class GameApplication
{
	private SessionService sessionService;

	private EndTurnService endTurnService;

	// The turns the server has ended since the game began.
	private int turnsPlayed;

	// The client has left the game: its session is closed at the next frame.
	private bool sessionClosing;

	// The turn whose end was last validated (by the user or by the automatic end), so that it is ended once.
	private int turnEnded = -1;

	protected override IEnumerator Start()
	{
		// The framework's managers are components of this object; each registers its services
		// when it starts.
		this.gameObject.AddComponent<SteamManager>();
		this.gameObject.AddComponent<SteamNetworkingManager>();
		this.gameObject.AddComponent<EventManager>();
		this.gameObject.AddComponent<AIManager>();
		this.gameObject.AddComponent<AchievementManager>();
		GameSettingManager gameSettingManager = this.gameObject.AddComponent<GameSettingManager>();
		RuntimeService runtimeService = new RuntimeService();
		Services.AddService<IRuntimeService>(runtimeService);
		this.gameObject.AddComponent<GuiManager>();
		this.gameObject.AddComponent<ViewManager>();
		this.gameObject.AddComponent<TestAutomationManager>();
		this.gameObject.AddComponent<GuiWrapperProvider>();
		this.gameObject.AddComponent<InputOptionsManager>();
		this.gameObject.AddComponent<GameplayOptionsManager>();
		this.gameObject.AddComponent<GuiNotificationOptionsManager>();
		Cyrotor.Unity.Framework.Application.PreferencesFilePath = System.IO.Path.Combine(GameApplication.UserDirectory, "Preferences.xml");
		Cyrotor.Unity.Framework.Application.LoadPreferences();
		Services.AddService<Cyrotor.Unity.Localization.ILocalizationService>(new Cyrotor.Unity.Localization.LocalizationService());
		Services.AddService<Cyrotor.Unity.View.ICursorService>(new Cyrotor.Unity.View.CursorService { Parent = this.transform });
		Cyrotor.Unity.Audio.AudioService audioService = new Cyrotor.Unity.Audio.AudioService();
		Services.AddService<Cyrotor.Unity.Audio.IAudioService>(audioService);
		Services.AddService<Cyrotor.Unity.Audio.IAudioModulesService>(audioService);
		this.sessionService = new SessionService();
		this.endTurnService = new EndTurnService();
		this.endTurnService.EndTurnValidated += (sender, e) => this.turnEnded = this.endTurnService.Turn;
		Services.AddService<ISessionService>(this.sessionService);
		Services.AddService<IGameService>(new GameService());
		Services.AddService<IEndTurnService>(this.endTurnService);
		// The server logs each order it processes, so the user can follow the orders of the turn.
		OrderPolicyService orderPolicyService = new OrderPolicyService();
		orderPolicyService.SetOrderPolicy(OrderPolicyChainType.Order, OrderPolicy.Log);
		// The clients process the orders the server sends them (an inbound order with no policy is dropped).
		orderPolicyService.SetOrderPolicy(OrderPolicyChainType.Inbound, OrderPolicy.Accept);
		Services.AddService<IOrderPolicyService>(orderPolicyService);
		Services.AddService<IChatClientService>(new ChatClientService());
		Services.AddService<ISynchronizationService>(new SynchronizationService());
		Services.AddService<IDownloadableContentService>(new DownloadableContentService());
		Services.AddService<ITutorialManagementService>(new TutorialManager());
		Services.AddService<IGameSerializationService>(new GameSerializationService());
		Services.AddService<IUriService>(new UriService());
		Services.AddService<IPrismGameService>(new PrismGameService());
		IEnumerator binding = base.Start();
		while (binding.MoveNext())
		{
			yield return binding.Current;
		}
		yield return this.BindService<ISteamNetworkingService>();
		yield return this.BindService<ISteamServerService>();
		yield return this.BindService<IEventService>();
		while (!gameSettingManager.IsBound)
		{
			yield return null;
		}
		GameLauncher.StartRuntime(runtimeService);
		yield return this.BindService<IGuiService>();
		this.sessionService.SessionChange += this.SessionService_SessionChange;
		this.OpenMainMenu();
	}

	protected virtual void Update()
	{
		Session session = (this.sessionService != null) ? this.sessionService.Session : null;
		GameServer gameServer = (session != null) ? session.GameServer as GameServer : null;
		GameClient gameClient = (session != null) ? session.GameClient as GameClient : null;
		if (gameServer == null || gameClient == null)
		{
			return;
		}
		if (this.sessionClosing)
		{
			this.CloseSession(session, gameServer, gameClient);
			return;
		}
		// Nobody sits at the screen to go through the election window: its step is validated as it stands.
		ElectionModalWindow electionModalWindow = Gui.GuiService.GetWindow<ElectionModalWindow>(false);
		if (electionModalWindow != null && electionModalWindow.Shown)
		{
			electionModalWindow.NextStepButton.Activate();
		}
		gameServer.Update();
		gameClient.Update();
		// Nobody sits at the screen: unless a test plays, the turn is ended as soon as the client may end it.
		if (string.IsNullOrEmpty(GameApplication.CommandLineArguments.ExecuteTest) && gameClient.CurrentState is GameClientState_Turn_Main && this.turnEnded != this.endTurnService.Turn && this.endTurnService.CanEndTurn())
		{
			this.endTurnService.TryToEndTurn();
		}
		// Nobody sits at the screen to leave a game that has ended: the game quits.
		IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
		if (gameClient.CurrentState is GameClientState_Turn_Main && victoryManagementService != null && victoryManagementService.HasAlreadyWon && string.IsNullOrEmpty(GameApplication.CommandLineArguments.ExecuteTest) && !Cyrotor.Unity.Framework.Application.IsQuitting)
		{
			Diagnostics.Log("The game has ended: quitting.");
			Cyrotor.Unity.Framework.Application.Quit();
		}
		int turnsToPlay = GameApplication.CommandLineArguments.Turns;
		if (turnsToPlay > 0 && this.turnsPlayed >= turnsToPlay && !Cyrotor.Unity.Framework.Application.IsQuitting)
		{
			Diagnostics.Log("{0} turns played: quitting.", turnsToPlay);
			Cyrotor.Unity.Framework.Application.Quit();
		}
	}

	/// <summary>
	/// Shows the main menu. The command line's new game settings are the user's settings; with
	/// nobody at the screen (no -mainmenu) and no test to play, the menu opens a single player lobby that starts
	/// by itself, or its continue entry loads the last save when the command line says so.
	/// </summary>
	private void OpenMainMenu()
	{
		GameApplication.CommandLine settings = GameApplication.CommandLineArguments;
		if (!string.IsNullOrEmpty(settings.GalaxySize))
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue(NewGameScreen.GalaxySizeRegistryPath, settings.GalaxySize);
		}
		if (settings.Empires > 0)
		{
			Cyrotor.Unity.Framework.Application.Registry.SetValue(NewGameScreen.CompetitorCountRegistryPath, settings.Empires);
		}
		MainMenuScreen mainMenuScreen = Gui.GuiService.GetWindow<MainMenuScreen>(true);
		Gui.GuiService.ShowWindow(mainMenuScreen);
		if (string.IsNullOrEmpty(settings.ExecuteTest) && settings.Continue)
		{
			mainMenuScreen.GetEntryButton(MainMenuScreen.ContinueEntry).Activate();
		}
		else if (string.IsNullOrEmpty(settings.ExecuteTest) && !settings.MainMenu)
		{
			mainMenuScreen.OpenLobbyAndWatchSessionOpening(SessionMode.Single, true);
		}
	}

	private void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		if (e.Action == SessionChangeAction.CreateSucceeded)
		{
			e.Session.LobbyDataChange += this.Session_LobbyDataChange;
		}
	}

	// A hosting lobby is launched once it is ready.
	private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
	{
		Session session = (Session)sender;
		if (e.Key == LobbyData.Ready && session.IsHosting && session.GameServer == null && session.GetLobbyData<bool>(LobbyData.Ready, false))
		{
			this.LaunchGame(session);
		}
	}

	private void LaunchGame(Session session)
	{
		// The lobby's screens give way to the game.
		Gui.GuiService.HideWindow(Gui.GuiService.GetWindow<NewGameScreen>(true));
		Gui.GuiService.HideWindow(Gui.GuiService.GetWindow<MainMenuScreen>(true));
		GameLauncher.Parent = this.transform;
		GameServer gameServer = new GameServer(session);
		session.GameServer = gameServer;
		gameServer.GlobalGameTimer.Initialize();
		gameServer.EndTurnGameTimer.Initialize();
		gameServer.StateChange += this.GameInterface_StateChange;
		GameClient gameClient = new GameClient(session);
		session.GameClient = gameClient;
		gameClient.StateChange += this.endTurnService.GameClient_StateChange;
		this.turnEnded = -1;
		gameClient.StateChange += this.GameInterface_StateChange;
		GameApplication.CommandLine settings = GameApplication.CommandLineArguments;
		Diagnostics.Log("New game: {0} empire(s), galaxy size '{1}', {2}.", session.Count, session.GetLobbyData(LobbyData.WorldSettings.GalaxySize) ?? "default", (settings.Turns > 0) ? (settings.Turns + " turn(s) to play") : "no turn limit");
		gameClient.Connect();
	}

	/// <summary>
	/// The game is over for this process: the client and the server are released with the game,
	/// the session is left and the main menu shows again; a save waiting to be loaded opens then.
	/// </summary>
	private void CloseSession(Session session, GameServer gameServer, GameClient gameClient)
	{
		this.sessionClosing = false;
		session.GameClient = null;
		session.GameServer = null;
		// The server leaves first: it hears no more of the game, which the client releases.
		gameServer.Dispose();
		gameClient.Dispose();
		// The game's AI goes with it: the next game loads its own.
		Services.GetService<Cyrotor.Unity.AI.IAILoaderService>().UnloadCurrentAI();
		UnityEngine.Transform gameObjectTransform = this.transform.Find("Game");
		if (gameObjectTransform != null)
		{
			// The game's ancillaries let go of the services they bound and the events they hear.
			foreach (GameAncillary ancillary in gameObjectTransform.GetComponents<GameAncillary>())
			{
				ancillary.PreRelease();
				ancillary.UnbindServices(Services.ServiceContainer);
				ancillary.Release();
			}
			UnityEngine.Object.Destroy(gameObjectTransform.gameObject);
		}
		this.sessionService.CloseSession();
		this.turnsPlayed = 0;
		Diagnostics.Log("The game session is closed.");
		Gui.GuiService.HideWindow(Gui.GuiService.GetWindow<NewGameScreen>(true));
		Gui.GuiService.ShowWindow(Gui.GuiService.GetWindow<MainMenuScreen>(true));
		GameSerializationService gameSerializationService = Services.GetService<IGameSerializationService>() as GameSerializationService;
		if (gameSerializationService != null)
		{
			gameSerializationService.OpenPendingSave();
		}
	}

	private void GameInterface_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		if (e.Action != FiniteStateChangeAction.EnterState || e.State == null)
		{
			return;
		}
		GameInterface gameInterface = (GameInterface)sender;
		if (gameInterface is GameClient && e.State is GameClientState_DisconnectedFromServer)
		{
			this.sessionClosing = true;
		}
		Game game = gameInterface.Game;
		string side = (gameInterface is GameServer) ? "server" : "client";
		if (game == null)
		{
			Diagnostics.Log("[{0}] {1}", side, e.State.GetType().Name);
			return;
		}
		Diagnostics.Log("[{0}] turn {1}: {2}", side, game.Turn, e.State.GetType().Name);
		if (e.State is GameServerState_Turn_Ended)
		{
			this.turnsPlayed++;
		}
		if (gameInterface is GameServer && e.State is GameServerState_Turn_Begin && game.Empires != null)
		{
			foreach (Empire empire in game.Empires)
			{
				if (empire != null)
				{
					Diagnostics.Log("  empire {0} ({1})", empire.Name, empire.Faction != null ? empire.Faction.Name.ToString() : "no faction");
				}
			}
		}
	}
}
