/*
 * Runs the host side of a game session. The constructor sets up the server timers, registers the
 * turn-cycle states on the finite state machine and posts the initial state, registers the client
 * message types with the Steam networking service, and creates the pending-order and save-game
 * queues. Static helpers route server messages to the shared diagnostics log under the server
 * flag. DownloadDumps asks every listed client and the host itself for a turn dump and prepares a
 * report folder. RefreshSynchronizationState compares each graphical player's diagnostics with the
 * host's, folds the results into SyncState, LastSyncState and CoolingOffPeriod, and reports them
 * to the synchronization service when one is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Path = System.IO.Path;
using System.Linq;
using Cyrotor.Unity.AI;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Simulation;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;

// Each attribute pairs an order type with the name it is registered under for this server class.
[OrderProcessor(typeof(OrderAIClientStateChange), "AIClientStateChange")]
[OrderProcessor(typeof(OrderAchieveVictory), "AchieveVictory")]
[OrderProcessor(typeof(OrderAddDiplomaticPressure), "AddDiplomaticPressure")]
[OrderProcessor(typeof(OrderAddExperienceToFleets), "AddExperienceToFleets")]
[OrderProcessor(typeof(OrderAddLevelsToHeroes), "AddLevelsToHeroes")]
[OrderProcessor(typeof(OrderAddQuestMarkers), "AddQuestMarkers")]
[OrderProcessor(typeof(OrderAddTradableQuantity), "AddTradableQuantity")]
[OrderProcessor(typeof(OrderAnswerForceTruce), "AnswerForceTruce")]
[OrderProcessor(typeof(OrderApplyDescriptor), "ApplyDescriptor")]
[OrderProcessor(typeof(OrderApplyNodeEffect), "ApplyNodeEffect")]
[OrderProcessor(typeof(OrderApplyQuestEffect), "ApplyQuestEffect")]
[OrderProcessor(typeof(OrderApplyStarSystemDefinition), "ApplyStarSystemDefinition")]
[OrderProcessor(typeof(OrderBuildMinigameTeam), "BuildMinigameTeam")]
[OrderProcessor(typeof(OrderCancelAttackSystemPirateDiplomaticAction), "CancelAttackSystemPirateDiplomaticAction")]
[OrderProcessor(typeof(OrderCancelFleetMission), "CancelFleetMission")]
[OrderProcessor(typeof(OrderCancelHackingOperation), "CancelHackingOperation")]
[OrderProcessor(typeof(OrderCancelHackingProgram), "CancelHackingProgram")]
[OrderProcessor(typeof(OrderChangeAllianceName), "ChangeAllianceName")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractOptionCount), "ChangeDiplomaticContractOptionCount")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderCheckIfMinorQuestAvailable), "CheckIfMinorQuestAvailable")]
[OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest")]
[OrderProcessor(typeof(OrderCreateAlliance), "CreateAlliance")]
[OrderProcessor(typeof(OrderCreateAndInitEncounter), "CreateAndInitEncounter")]
[OrderProcessor(typeof(OrderCreateCoordinationRequest), "CreateCoordinationRequest")]
[OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract")]
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderCreateFleetMission), "CreateFleetMission")]
[OrderProcessor(typeof(OrderCreateGroundBattle), "CreateGroundBattle")]
[OrderProcessor(typeof(OrderCreateHackingBeacon), "CreateHackingBeacon")]
[OrderProcessor(typeof(OrderCreateTeam), "CreateTeam")]
[OrderProcessor(typeof(OrderCreateWarInstance), "CreateWarInstance")]
[OrderProcessor(typeof(OrderDestroyEncounter), "DestroyEncounter")]
[OrderProcessor(typeof(OrderDestroyHackingBeacon), "DestroyHackingBeacon")]
[OrderProcessor(typeof(OrderDestroyHackingOperationBackdoor), "DestroyHackingOperationBackdoor")]
[OrderProcessor(typeof(OrderDestroyWarInstance), "DestroyWarInstance")]
[OrderProcessor(typeof(OrderDiplomaticContractAIEvaluation), "DiplomaticContractAIEvaluation")]
[OrderProcessor(typeof(OrderDiscoverCuriosity), "DiscoverCuriosity")]
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderEliminatePirateEmpire), "EliminatePirateEmpire")]
[OrderProcessor(typeof(OrderFakeHackingOperationTurnEnd), "FakeHackingOperationTurnEnd")]
[OrderProcessor(typeof(OrderFinalizeEncounter), "FinalizeEncounter")]
[OrderProcessor(typeof(OrderFinishGroundBattle), "FinishGroundBattle")]
[OrderProcessor(typeof(OrderForceQuestCompletion), "ForceQuestCompletion")]
[OrderProcessor(typeof(OrderGroundBattleReport), "GroundBattleReport")]
[OrderProcessor(typeof(OrderGroundBattleSelectAttackerStrategy), "GroundBattleSelectAttackerStrategy")]
[OrderProcessor(typeof(OrderGroundBattleSelectDefenderStrategy), "GroundBattleSelectDefenderStrategy")]
[OrderProcessor(typeof(OrderGroundBattleSetup), "GroundBattleSetup")]
[OrderProcessor(typeof(OrderHealFleets), "HealFleets")]
[OrderProcessor(typeof(OrderInformEmpires), "InformEmpires")]
[OrderProcessor(typeof(OrderJoinAlliance), "JoinAlliance")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderJoinWarInstance), "JoinWarInstance")]
[OrderProcessor(typeof(OrderLeaveAlliance), "LeaveAlliance")]
[OrderProcessor(typeof(OrderMarkEmpireForElimination), "MarkEmpireForElimination")]
[OrderProcessor(typeof(OrderPlaceHackingViewer), "PlaceHackingViewer")]
[OrderProcessor(typeof(OrderProposeForceTruce), "ProposeForceTruce")]
[OrderProcessor(typeof(OrderPutHeroOnMarket), "PutHeroOnMarket")]
[OrderProcessor(typeof(OrderPutResourceOnMarket), "PutResourceOnMarket")]
[OrderProcessor(typeof(OrderPutShipOnMarket), "PutShipOnMarket")]
[OrderProcessor(typeof(OrderRegisterLesserName), "RegisterLesserName")]
[OrderProcessor(typeof(OrderRemoveAnomaly), "RemoveAnomaly")]
[OrderProcessor(typeof(OrderRemoveCoordinationRequest), "RemoveCoordinationRequest")]
[OrderProcessor(typeof(OrderRemoveCuriosity), "RemoveCuriosity")]
[OrderProcessor(typeof(OrderRemoveNodeEffect), "RemoveNodeEffect")]
[OrderProcessor(typeof(OrderRemoveQuestEffect), "RemoveQuestEffect")]
[OrderProcessor(typeof(OrderRemoveQuestMarkers), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRemoveQuestMarkersByTarget), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRenounceAlliance), "RenounceAlliance")]
[OrderProcessor(typeof(OrderReplayEncounter), "ReplayEncounter")]
[OrderProcessor(typeof(OrderReplayGroundBattle), "ReplayGroundBattle")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderReportValidatedEncounter), "ReportValidatedEncounter")]
[OrderProcessor(typeof(OrderResolveEncounterPlayStatuses), "ResolveEncounterPlayStatuses")]
[OrderProcessor(typeof(OrderRespondToContextualDiplomaticExchange), "RespondToContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderRetrofitPirateFleet), "RetrofitPirateFleet")]
[OrderProcessor(typeof(OrderRevealEntities), "RevealEntities")]
[OrderProcessor(typeof(OrderScaleEncounterSpeed), "ScaleEncounterSpeed")]
[OrderProcessor(typeof(OrderSelectHackingOperationOutcome), "SelectHackingOperationOutcome")]
[OrderProcessor(typeof(OrderSendEncounterPhaseReport), "SendEncounterPhaseReport")]
[OrderProcessor(typeof(OrderSetEmpirePlanningEncounter), "SetEmpirePlanningEncounter")]
[OrderProcessor(typeof(OrderSetEncounterContendersMode), "SetEncounterContendersMode")]
[OrderProcessor(typeof(OrderSetEncounterContendersState), "SetEncounterContendersState")]
[OrderProcessor(typeof(OrderSetEncounterPhasesDuration), "SetEncounterPhasesDuration")]
[OrderProcessor(typeof(OrderSetEncounterState), "SetEncounterState")]
[OrderProcessor(typeof(OrderSetFleetMinigameTeam), "SetFleetMinigameTeam")]
[OrderProcessor(typeof(OrderSetInvisibility), "SetInvisibility")]
[OrderProcessor(typeof(OrderSetMarketplaceTaxRate), "SetMarketplaceTaxRate")]
[OrderProcessor(typeof(OrderSetOwnership), "SetOwnership")]
[OrderProcessor(typeof(OrderSetRootsOwner), "SetRootsOwner")]
[OrderProcessor(typeof(OrderSetSimulationProperty), "SetSimulationProperty")]
[OrderProcessor(typeof(OrderSpawnAnomaly), "SpawnAnomaly")]
[OrderProcessor(typeof(OrderSpawnHackingOperationBackdoor), "SpawnHackingOperationBackdoor")]
[OrderProcessor(typeof(OrderSpawnPirateFleetForAttack), "SpawnPirateFleetForAttack")]
[OrderProcessor(typeof(OrderSpawnPirateFleets), "SpawnPirateFleets")]
[OrderProcessor(typeof(OrderSpawnPirateLair), "SpawnPirateLair")]
[OrderProcessor(typeof(OrderSpawnRemains), "SpawnRemains")]
[OrderProcessor(typeof(OrderStandByServerGroundBattle), "StandByServerGroundBattle")]
[OrderProcessor(typeof(OrderStartContextualDiplomaticExchange), "StartContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderStartHackingOperation), "StartHackingOperation")]
[OrderProcessor(typeof(OrderStartHackingProgram), "StartHackingProgram")]
[OrderProcessor(typeof(OrderStartMarketplaceEvent), "StartMarketplaceEvent")]
[OrderProcessor(typeof(OrderStartMinigame), "StartMinigame")]
[OrderProcessor(typeof(OrderSubmitEncounterGroupSetup), "SubmitEncounterGroupSetup")]
[OrderProcessor(typeof(OrderSwitchFaction), "SwitchFaction")]
[OrderProcessor(typeof(OrderTerminateHackingOperation), "TerminateHackingOperation")]
[OrderProcessor(typeof(OrderTransferLocalManpower), "TransferLocalManpower")]
[OrderProcessor(typeof(OrderTransferWarPoints), "TransferWarPoints")]
[OrderProcessor(typeof(OrderTransferWarExhaust), "TransferWarExhaust")]
[OrderProcessor(typeof(OrderTriggerEmpireRebellion), "TriggerEmpireRebellion")]
[OrderProcessor(typeof(OrderTriggerPopulationEvent), "TriggerPopulationEvent")]
[OrderProcessor(typeof(OrderUpdateAIDiplomacyTermFeedback), "UpdateAIDiplomacyTermFeedback")]
[OrderProcessor(typeof(OrderUpdateAutoImprovements), "UpdateAutoImprovements")]
[OrderProcessor(typeof(OrderUpdateCoordinationRequest), "UpdateCoordinationRequest")]
[OrderProcessor(typeof(OrderUpdateDustInflation), "UpdateDustInflation")]
[OrderProcessor(typeof(OrderUpdateEffectZone), "UpdateEffectZone")]
[OrderProcessor(typeof(OrderUpdateGroundBattleReplayEmpire), "UpdateGroundBattleReplayEmpire")]
[OrderProcessor(typeof(OrderUpdatePiratePhantomGarrison), "UpdatePiratePhantomGarrison")]
[OrderProcessor(typeof(OrderUpdateVisibility), "UpdateVisibility")]
[OrderProcessor(typeof(OrderWarnQuestCompetitors), "WarnQuestCompetitors")]
public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable
{
	// Server-side encounters keyed by their entity GUID.
	private Dictionary<GameEntityGUID, ServerEncounter> serverEncountersByGUID = new Dictionary<GameEntityGUID, ServerEncounter>();

	// Every logging helper below tags its entries with this flag so they are filed as server
	// diagnostics.
	private const Diagnostics.Flags DiagnosticsFlags = Diagnostics.Flags.Server;

	// Overall synchronization state, written only by RefreshSynchronizationState. In
	// multiplayer-style modes it is the highest SynchronizationState value found among graphical
	// players, possibly replaced by the cooling-off value.
	public SynchronizationState SyncState
	{
		get;
		private set;
	}

	// The SyncState value from before the latest refresh, so listeners can compare old and new
	// states. In single mode both values are set to Synchronized together.
	public SynchronizationState LastSyncState
	{
		get;
		private set;
	}

	// Number of refreshes that may still report a checksum mismatch as the cooling-off state. It
	// is reset to GameManager.DumpingCoolingOffPeriod on every synchronized refresh and lowered by
	// one on each checksum-mismatch refresh. It starts at 0, so a mismatch before any synchronized
	// refresh drops it to -1 at once.
	public int CoolingOffPeriod
	{
		get;
		private set;
	}

	public bool DebugHaltOrderProcessing;

	public bool DebugProcessSingleOrder;

	public EventHandler<ServerGameClientStateChangeEventArgs> OnGameClientStateChange;

	private bool disposed;

	private int lastDesyncNotifTurn = -1;

	private SteamNetworkingProxy steamNetworkingProxy;

	// Serial counter for pending orders.
	private ulong nextPendingOrderSerial;

	private bool gameInProgress;

	// The service dependencies are held as weak references and read through Target. Only the
	// order-policy and chat services are checked in the constructor.
	private Cyrotor.WeakReference<ISynchronizationService> synchronizationService;

	private Cyrotor.WeakReference<ISteamServerService> steamServerService;

	private Cyrotor.WeakReference<IPlayerRepositoryService> playerRepositoryService;

	private Cyrotor.WeakReference<IChatClientService> chatClientService;

	private Cyrotor.WeakReference<IAIService> aiService;

	private Cyrotor.WeakReference<IVictoryManagementService> victoryManagementService;

	private SteamGameServer steamGameServer;

	// Identifies the folder created by the latest DownloadDumps call.
	private Guid dumpGuid;

	// Number of dumps expected for the current download: one per requested client plus one for the
	// host.
	private int dumpFilesToGather;

	// Created in the constructor, whereas the client message queue is created by its field
	// initializer.
	private Queue<Cyrotor.Coroutine> saveGameCoroutineQueue;

	private Queue<QueuedMessageToClients> messageToClientsQueue = new Queue<QueuedMessageToClients>();

	// Builds the server around the session. The states are registered before the initial state is
	// posted, so the state machine already knows every state when the first change is requested.
	// The post is skipped if no initial state type was registered.
	public GameServer(Session session)
		: base(session)
	{
		GlobalGameTimer = new GlobalServerGameTimer(this);
		EndTurnGameTimer = new EndTurnServerGameTimer(this);
		base.FiniteStateMachine.RegisterInitialState(new GameServerState_InitializeServer(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_LaunchGame(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_GameLaunchedAndReady(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_Begin(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_AI_Begin(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_Main(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_AI_PrepareSync(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_AI_Sync(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_Finished(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_FinishedAndLocked(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_Elections(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_End(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_Bailiff(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_Ended(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_CheckForGameEndingConditions(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_DealWithGameEndingConditions(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Turn_Dump(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Autosave(this));
		base.FiniteStateMachine.RegisterState(new GameServerState_Transition(this));
		if (base.FiniteStateMachine.InitialStateType != null)
		{
			base.FiniteStateMachine.PostStateChange(base.FiniteStateMachine.InitialStateType);
		}
		// Registers the message classes that clients send to the server, such as the connection,
		// download, auth ticket, leave, diagnostics, dump reply and chat messages, with the
		// networking service.
		ISteamNetworkingService service = Cyrotor.Unity.Framework.Services.GetService<ISteamNetworkingService>();
		service.RegisterMessageClass<GameClientInitiateConnectionMessage>();
		service.RegisterMessageClass<GameClientDownloadGameMessage>();
		service.RegisterMessageClass<GameClientAuthTicketMessage>();
		service.RegisterMessageClass<GameClientLeaveMessage>();
		service.RegisterMessageClass<GameClientDiagnosticsInfoMessage>();
		service.RegisterMessageClass<GameClientDownloadDumpResponseMessage>();
		service.RegisterMessageClass<GameClientDownloadDumpFailureMessage>();
		service.RegisterMessageClass<GameClientChatMessage>();
		// Client connections are keyed by a 64-bit id. Pending orders start empty, with no order
		// in progress.
		this.GameClientConnections = new Dictionary<ulong, GameClientConnection>();
		this.saveGameCoroutineQueue = new Queue<Cyrotor.Coroutine>();
		this.PendingOrders = new Queue<GameClientPostOrderMessage>();
		this.PendingOrder = null;
		this.OrderPolicyService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IOrderPolicyService>();
		// The server requires both of these services, so each weak reference is checked to be
		// alive and to have a target right after it is resolved.
		GameServer.Assert(this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target != null);
		this.chatClientService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IChatClientService>();
		GameServer.Assert(this.chatClientService.IsAlive && this.chatClientService.Target != null);
	}

	// Captures the caller's stack trace, skipping this method's own frame, only when the condition
	// is false.
	public static void Assert(bool condition)
	{
		if (!condition)
		{
			StackTrace diag = new StackTrace(1, true);
		}
	}

	// This overload has no condition and captures the caller's stack trace on every call.
	public static void Assert(string format, params object[] args)
	{
		StackTrace diag = new StackTrace(1, true);
	}

	public static void Assert(bool condition, string format, params object[] args)
	{
		if (!condition)
		{
			StackTrace diag = new StackTrace(1, true);
		}
	}

	// Captures the caller's stack trace only when the reference is null.
	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			StackTrace diag = new StackTrace(1, true);
		}
	}

	// Formats the message with string.Format and logs it at Log level along with the caller's
	// stack frames. Skipping one frame keeps this helper out of the trace, and the same pattern is
	// used by LogError and LogWarning. A format string whose placeholders do not match the
	// arguments throws FormatException.
	public static void Log(string format, params object[] args)
	{
		StackTrace diag = new StackTrace(1, true);
		Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args), diag.GetFrames());
	}

	public static void LogError(string format, params object[] args)
	{
		StackTrace diag = new StackTrace(1, true);
		Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args), diag.GetFrames());
	}

	// Exceptions are passed through with only the server flag added, without a separate stack
	// capture.
	public static void LogException(Exception exception)
	{
		Diagnostics.LogException(DiagnosticsFlags, exception);
	}

	public static void LogWarning(string format, params object[] args)
	{
		StackTrace diag = new StackTrace(1, true);
		Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args), diag.GetFrames());
	}

	public static void LogDebug(string format, params object[] args)
	{
	}

	// Starts a desync report for the current turn. The same request message goes to the listed
	// clients and then to the host's own SteamID, which is why the expected count is the number of
	// clients plus one. For example, three clients give four expected dumps. An empty array still
	// expects one dump, the host's.
	public void DownloadDumps(SteamID[] steamIDUsers)
	{
		this.dumpFilesToGather = steamIDUsers.Length + 1;
		Gui.GuiService.GetWindow<GameOverlayWindow>(true).DownloadDumpsOverlayPanel.Show();
		// The overlay panel is shown first and then given 1 and the expected total.
		Gui.GuiService.GetWindow<GameOverlayWindow>(true).DownloadDumpsOverlayPanel.SetProperties(1, this.dumpFilesToGather);
		Message msg = new GameServerDownloadDumpRequestMessage(this.Game.Turn, "TurnEnded");
		base.SendMessage(ref msg, steamIDUsers);
		base.SendMessage(ref msg, new SteamID[]
		{
			this.SteamIDUser
		});
		this.dumpGuid = Guid.NewGuid();
		// The folder name holds the turn padded to three digits plus the new GUID. For example,
		// turn 7 gives DesyncReport.007 followed by the GUID, so repeated reports for one turn
		// never share a folder.
		string directory = Path.Combine(GameApplication.DumpFilesDirectory, string.Format("DesyncReport.{0:D3}.{1}", this.Game.Turn, this.dumpGuid.ToString()));
		Directory.CreateDirectory(directory);
		if (NetworkDebug.Instance.OpenDesyncReport)
		{
			// Hands the folder path to the operating system shell so the report directory opens,
			// but only when the network debug option asks for it.
			Process.Start(directory);
		}
	}

	// Recomputes per-player and overall synchronization and notifies the synchronization service
	// if there is one. Session modes other than the four handled cases throw
	// ArgumentOutOfRangeException.
	internal void RefreshSynchronizationState()
	{
		switch (this.Session.SessionMode)
		{
		// A single-player session has nothing to compare against, so it is always Synchronized,
		// and the notification omits the previous state and the cooling-off count.
		case SessionMode.Single:
			this.LastSyncState = (this.SyncState = SynchronizationState.Synchronized);
			if (this.synchronizationService != null)
			{
				this.synchronizationService.Target.NotifySynchronizationStateChanged(this, new SynchronizationStateChangedArgs(this.SyncState, 0, null));
			}
			break;
		case SessionMode.Multi:
		case SessionMode.ReconnectSave:
		case SessionMode.Load:
		{
			// The host's own diagnostics are the reference every graphical player is measured
			// against, the host included if it is listed as graphical.
			GameDiagnosticsInfo hostInfo = this.playerRepositoryService.Target.GetPlayerBySteamID(this.SteamIDUser).GameDiagnosticsInfo;
			foreach (Player clientPlayer in from p in this.playerRepositoryService.Target
			where p.Type == PlayerType.Graphical
			select p)
			{
				SynchronizationState playerSyncState;
				// The checks run in order: dumping method, then turn, then checksum. Each player
				// gets only the first mismatch found, and checksums are compared only when the
				// method and turn already agree.
				if (clientPlayer.GameDiagnosticsInfo.DumpingMethod != hostInfo.DumpingMethod)
				{
					playerSyncState = SynchronizationState.MethodMismatch;
				}
				else if (clientPlayer.GameDiagnosticsInfo.Turn != hostInfo.Turn)
				{
					playerSyncState = SynchronizationState.TurnMismatch;
				}
				else if (clientPlayer.GameDiagnosticsInfo.Checksum != hostInfo.Checksum)
				{
					playerSyncState = SynchronizationState.ChecksumMismatch;
				}
				else
				{
					playerSyncState = SynchronizationState.Synchronized;
				}
				clientPlayer.SynchronizationState = playerSyncState;
			}
			// The previous overall state is saved before it is recomputed so both can be sent in
			// the notification.
			this.LastSyncState = this.SyncState;
			// The highest enum value among graphical players becomes the overall state, so the
			// declared order of SynchronizationState values decides which player's mismatch takes
			// precedence.
			this.SyncState = (from p in this.playerRepositoryService.Target
			where p.Type == PlayerType.Graphical
			select p).Max((Player p) => p.SynchronizationState);
			SynchronizationState syncState = this.SyncState;
			if (syncState != SynchronizationState.Synchronized)
			{
				// Only a checksum mismatch gets a grace period. Method and turn mismatches are
				// reported unchanged and leave CoolingOffPeriod as it was.
				if (syncState == SynchronizationState.ChecksumMismatch)
				{
					int l;
					// The counter is lowered on every mismatch refresh, and the new value decides
					// the reported state. If the reset value is 2, the next two mismatches leave 1
					// and then 0 and report ChecksumMismatchCoolingOffPeriod. The third leaves -1
					// and reports ChecksumMismatch.
					this.CoolingOffPeriod = (l = this.CoolingOffPeriod - 1);
					if (l >= 0)
					{
						this.SyncState = SynchronizationState.ChecksumMismatchCoolingOffPeriod;
					}
				}
			}
			else
			{
				// A synchronized refresh restores the full grace period for the next run of
				// checksum mismatches.
				this.CoolingOffPeriod = GameManager.DumpingCoolingOffPeriod;
			}
			if (this.synchronizationService != null)
			{
				// Unlike the single-player call, this notification carries the previous state and
				// the remaining cooling-off count.
				this.synchronizationService.Target.NotifySynchronizationStateChanged(this, new SynchronizationStateChangedArgs(this.SyncState, this.LastSyncState, this.CoolingOffPeriod, null));
			}
			break;
		}
		default:
			throw new ArgumentOutOfRangeException();
		}
	}
}
