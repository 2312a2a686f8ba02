using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

/// <summary>
/// The start of a new single player game: the application's services, then a hosting session with
/// the game server and the game client in this process, their message boxes joined in memory.
/// </summary>
public partial class GameApplication
{
	// The local player's ID when Steam does not run.
	private const ulong LocalSteamID = 1uL;

	private SessionService sessionService;

	private EndTurnService endTurnService;

	private GameServer gameServer;

	private GameClient gameClient;

	// The turns the server has ended since the game began.
	private int turnsPlayed;

	protected override IEnumerator Start()
	{
		// The framework's managers are components of this object; each registers its services
		// when it starts.
		this.gameObject.AddComponent<SteamManager>();
		this.gameObject.AddComponent<SteamNetworkingManager>();
		this.gameObject.AddComponent<EventManager>();
		this.gameObject.AddComponent<GuiManager>();
		this.gameObject.AddComponent<GuiWrapperProvider>();
		this.gameObject.AddComponent<InputOptionsManager>();
		Services.AddService<Cyrotor.Unity.Runtime.IRuntimeService>(new Cyrotor.Unity.Runtime.RuntimeService());
		Services.AddService<Cyrotor.Unity.Localization.ILocalizationService>(new Cyrotor.Unity.Localization.LocalizationService());
		Services.AddService<Cyrotor.Unity.View.ICursorService>(new Cyrotor.Unity.View.CursorService());
		Services.AddService<Cyrotor.Unity.Audio.IAudioService>(new Cyrotor.Unity.Audio.AudioService());
		this.sessionService = new SessionService();
		this.endTurnService = new EndTurnService();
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
		IEnumerator binding = base.Start();
		while (binding.MoveNext())
		{
			yield return binding.Current;
		}
		yield return this.BindService<ISteamNetworkingService>();
		yield return this.BindService<ISteamServerService>();
		yield return this.BindService<IEventService>();
		this.StartSession();
	}

	protected virtual void Update()
	{
		if (this.gameServer == null || this.gameClient == null)
		{
			return;
		}
		this.gameServer.Update();
		this.gameClient.Update();
		// Nobody sits at the screen: the turn is ended as soon as the client may end it.
		if (this.gameClient.CurrentState is GameClientState_Turn_Main && this.endTurnService.CanEndTurn())
		{
			this.endTurnService.TryToEndTurn();
		}
		int turnsToPlay = GameApplication.CommandLineArguments.Turns;
		if (turnsToPlay > 0 && this.turnsPlayed >= turnsToPlay && !Cyrotor.Unity.Framework.Application.IsQuitting)
		{
			Diagnostics.Log("{0} turns played: quitting.", turnsToPlay);
			Cyrotor.Unity.Framework.Application.Quit();
		}
	}

	private void StartSession()
	{
		GameApplication.CommandLine settings = GameApplication.CommandLineArguments;
		Session session = new Session(SessionMode.Single, true);
		session.SteamIDUser = new SteamID(GameApplication.LocalSteamID);
		session.SteamIDServer = session.SteamIDUser;
		if (!string.IsNullOrEmpty(settings.GalaxySize))
		{
			session.SetLobbyData(LobbyData.WorldSettings.GalaxySize, settings.GalaxySize);
		}
		// One slot an empire: the first is the local player, the others are played by the AI.
		int empires = Math.Max(1, settings.Empires);
		for (int index = 0; index < empires; index++)
		{
			LobbySlot slot = session.AddSlot();
			slot.IsHuman = index == 0;
			slot.ColorIndex = index;
			if (slot.IsHuman)
			{
				slot.SteamIDMember = session.SteamIDUser;
			}
		}
		this.sessionService.ChangeSession(SessionChangeAction.Create, session);
		GameLauncher.Parent = this.transform;
		this.gameServer = new GameServer(session);
		session.GameServer = this.gameServer;
		this.gameServer.GlobalGameTimer.Initialize();
		this.gameServer.EndTurnGameTimer.Initialize();
		this.gameServer.StateChange += this.GameInterface_StateChange;
		this.gameClient = new GameClient(session);
		session.GameClient = this.gameClient;
		this.gameClient.StateChange += this.endTurnService.GameClient_StateChange;
		this.gameClient.StateChange += this.GameInterface_StateChange;
		this.sessionService.ChangeSession(SessionChangeAction.CreateSucceeded, session);
		Diagnostics.Log("New game: {0} empire(s), galaxy size '{1}', {2}.", empires, settings.GalaxySize ?? "default", (settings.Turns > 0) ? (settings.Turns + " turn(s) to play") : "no turn limit");
		this.gameClient.Connect();
	}

	private void GameInterface_StateChange(object sender, FiniteStateChangeEventArgs e)
	{
		if (e.Action != FiniteStateChangeAction.EnterState || e.State == null)
		{
			return;
		}
		GameInterface gameInterface = (GameInterface)sender;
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
