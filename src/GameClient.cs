/*
 * Declares the client side of a networked game session. It holds a catalogue of order types, each
 * paired with a name through OrderProcessor attributes, plus the connection and order-queue
 * fields, a constructor that wires the client into its state machine and services, and static
 * logging helpers. The constructor sets up the client timers, registers each client state with the
 * inherited finite state machine, and posts the initial one. It also registers the server message
 * types with the Steam networking service and subscribes to end-turn and lobby events. The logging
 * helpers share one diagnostics flag and record the caller's stack frames, and the one order
 * handler shown forwards an AI client state to the AI service.
 */
using Cyrotor.Unity.AI;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

// Each OrderProcessor attribute pairs one order class with a string name. Attributes are metadata
// that take effect only when something reads them through reflection, so a new order type needs
// its own line here to appear in this catalogue.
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
[OrderProcessor(typeof(OrderApplySimplifiedEncounter), "ApplySimplifiedEncounter")]
[OrderProcessor(typeof(OrderApplyStarSystemDefinition), "ApplyStarSystemDefinition")]
[OrderProcessor(typeof(OrderBeginQuest), "BeginQuest")]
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
[OrderProcessor(typeof(OrderCleanupQuest), "CleanupQuest")]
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
[OrderProcessor(typeof(OrderRefreshGameNodesVisibility), "RefreshGameNodesVisibility")]
[OrderProcessor(typeof(OrderRegisterLesserName), "RegisterLesserName")]
[OrderProcessor(typeof(OrderRemoveAnomaly), "RemoveAnomaly")]
[OrderProcessor(typeof(OrderRemoveCoordinationRequest), "RemoveCoordinationRequest")]
[OrderProcessor(typeof(OrderRemoveCuriosity), "RemoveCuriosity")]
[OrderProcessor(typeof(OrderRemoveNodeEffect), "RemoveNodeEffect")]
[OrderProcessor(typeof(OrderRemoveQuestEffect), "RemoveQuestEffect")]
[OrderProcessor(typeof(OrderRemoveQuestMarkers), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRemoveQuestMarkersByTarget), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRenounceAlliance), "RenounceAlliance")]
[OrderProcessor(typeof(OrderReplayGroundBattle), "ReplayGroundBattle")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderReportValidatedEncounter), "ReportValidatedEncounter")]
[OrderProcessor(typeof(OrderResolveEncounterPlayStatuses), "ResolveEncounterPlayStatuses")]
[OrderProcessor(typeof(OrderRespondToContextualDiplomaticExchange), "RespondToContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderRetrofitPirateFleet), "RetrofitPirateFleet")]
[OrderProcessor(typeof(OrderRevealAround), "RevealAround")]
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
[OrderProcessor(typeof(OrderSetMarketplaceOwner), "SetMarketplaceOwner")]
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
[OrderProcessor(typeof(OrderTriggerPopulationEvent), "TriggerPopulationEvent")]
[OrderProcessor(typeof(OrderUpdateAutoImprovements), "UpdateAutoImprovements")]
[OrderProcessor(typeof(OrderUpdateCoordinationRequest), "UpdateCoordinationRequest")]
[OrderProcessor(typeof(OrderUpdateAIDiplomacyTermFeedback), "UpdateAIDiplomacyTermFeedback")]
[OrderProcessor(typeof(OrderUpdateDustInflation), "UpdateDustInflation")]
[OrderProcessor(typeof(OrderUpdateEffectZone), "UpdateEffectZone")]
[OrderProcessor(typeof(OrderUpdateGroundBattleReplayEmpire), "UpdateGroundBattleReplayEmpire")]
[OrderProcessor(typeof(OrderUpdatePiratePhantomGarrison), "UpdatePiratePhantomGarrison")]
[OrderProcessor(typeof(OrderUpdateQuests), "UpdateQuests")]
[OrderProcessor(typeof(OrderUpdateVisibility), "UpdateVisibility")]
[OrderProcessor(typeof(OrderWarnQuestCompetitors), "WarnQuestCompetitors")]
[OrderProcessor(typeof(OrderStandByServerGroundBattle), "StandByServerGroundBattle")]
public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	// The end-turn service is kept behind a Cyrotor.WeakReference and reached through Target. It
	// is filled in the constructor, which immediately subscribes to EndTurnValidated and registers
	// CanExecuteEndTurn as a validator on it.
	private Cyrotor.WeakReference<IEndTurnService> endTurnService;

	// A newly built client reports itself as disconnected from the server until other code assigns
	// a different connection state.
	private GameClientConnectionState connectionState = global::GameClientConnectionState.DisconnectedFromServer;

	// Holds orders first in, first out. It is created by a field initializer, so it exists before
	// the base constructor and the constructor body run.
	private Queue<Cyrotor.Unity.Game.Orders.Order> orderQueue = new Queue<Cyrotor.Unity.Game.Orders.Order>();

	// The last order serial starts at the largest ulong value rather than zero, so a received
	// serial of 0 never matches this initial value.
	private ulong lastOrderSerial = ulong.MaxValue;

	// Log, LogError, LogWarning and LogException all pass this same flag, so every message from
	// these helpers is tagged ProfilingLog.
	private const Cyrotor.Diagnostics.Flags DiagnosticsFlags = Cyrotor.Diagnostics.Flags.ProfilingLog;

	private bool disposed;

	private SteamNetworkingProxy steamNetworkingProxy;

	private uint authTicketHandle;

	private Cyrotor.WeakReference<ISteamClientService> clientService;

	private Cyrotor.WeakReference<IPlayerRepositoryService> playerRepository;

	private Cyrotor.Coroutine orderProcessing;

	private const int MaxOrderProcessingTicksPerFrame = 20;

	// The full list of orders is kept privately, while callers see it only through the read-only
	// wrapper built in the constructor.
	private List<Cyrotor.Unity.Game.Orders.Order> ordersHistory;

	// The base GameInterface is built from the session first, so base.FiniteStateMachine and
	// Services are available to every step below.
	public GameClient(Session session) : base(session)
	{
		// Client-specific timer types are installed for the global game clock and the end-turn
		// countdown.
		this.GlobalGameTimer = new GlobalClientGameTimer();
		this.EndTurnTimer = new EndTurnClientGameTimer();
		// Registers the waiting-for-server state as the initial state before any other state is
		// added. The remaining registrations list the connection, download, launch, turn-phase,
		// election, game-ending and dump states the machine can move between.
		base.FiniteStateMachine.RegisterInitialState(new GameClientState_WaitingForServer(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_ConnectingToServer(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_ConnectedToServer(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Authentication(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_AuthenticationFailed(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_DisconnectedFromServer(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_DownloadGame(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Release(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_LaunchGame(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_GameLaunched(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_GameLaunchedAndReady(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_BeginEventDispatch(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_BeginEventDispatched(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_Begin(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Introduction(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_Main(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_Finished(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_FinishedAndLocked(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_Elections(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_ElectionsFinished(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_PreResourceCollection(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_PreResourceCollectionEnded(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_End(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_Ended(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_DealWithGameEndingConditions(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_DealtWithGameEndingConditions(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_ClearEntityActions(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_Dump(this));
		base.FiniteStateMachine.RegisterState(new GameClientState_Turn_Dump_Finished(this));
		// A transition is posted only when an initial state type is known. The empty object array
		// means the initial state receives no arguments. The change is posted rather than entered
		// directly within this call.
		if (base.FiniteStateMachine.InitialStateType != null)
		{
			base.FiniteStateMachine.PostStateChange(base.FiniteStateMachine.InitialStateType, new object[0]);
		}
		// Registers each server-to-client message type this client handles with the Steam
		// networking service. These cover the connection and auth-ticket responses, leaving, game
		// download and dump requests, player updates, the AI execution mode, both timers and chat.
		ISteamNetworkingService service = Services.GetService<ISteamNetworkingService>();
		service.RegisterMessageClass<GameServerInitiateConnectionResponseMessage>();
		service.RegisterMessageClass<GameServerAuthTicketResponseMessage>();
		service.RegisterMessageClass<GameServerLeaveMessage>();
		service.RegisterMessageClass<GameServerDownloadGameResponseMessage>();
		service.RegisterMessageClass<GameServerDownloadGameFailureMessage>();
		service.RegisterMessageClass<GameServerDownloadDumpRequestMessage>();
		service.RegisterMessageClass<GameServerPlayerUpdateMessage>();
		service.RegisterMessageClass<GameServerAIExecutionModeMessage>();
		service.RegisterMessageClass<GameServerUpdateGlobalTimerMessage>();
		service.RegisterMessageClass<GameServerUpdateEndTurnTimerMessage>();
		service.RegisterMessageClass<GameServerChatMessage>();
		// The list must exist before AsReadOnly is called on it, since calling that method on a
		// null list would throw. The wrapper returned by AsReadOnly is a view over the same list,
		// so orders added to ordersHistory later show up in ReadOnlyOrderHistory without
		// rebuilding it.
		this.ordersHistory = new List<Cyrotor.Unity.Game.Orders.Order>();
		this.ReadOnlyOrderHistory = this.ordersHistory.AsReadOnly();
		this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		// Subscribing with an instance method makes the end-turn service's event hold a reference
		// to this client until the handler is removed. Registering CanExecuteEndTurn lets this
		// client take part in deciding whether an end turn may execute.
		this.endTurnService.Target.EndTurnValidated += EndTurnService_EndTurnValidated;
		this.endTurnService.Target.RegisterCanExecuteValidator(CanExecuteEndTurn);
		// This is fetched as a weak reference like the end-turn service but is not dereferenced
		// here, so no method of the order policy service is called during construction.
		this.OrderPolicyService = Services.GetServiceWeakRef<IOrderPolicyService>();
		// Lobby data changes on the session are routed to Session_LobbyDatachange. Like the
		// end-turn subscription, this event then keeps a reference to the client.
		this.Session.LobbyDataChange += this.Session_LobbyDatachange;
	}

	public static void Assert(bool condition)
	{
		if (!condition)
		{
			StackTrace stackTrace = new StackTrace(1, fNeedFileInfo: true);
		}
	}

	public static void Assert(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, fNeedFileInfo: true);
	}

	public static void Assert(bool condition, string format, params object[] args)
	{
		if (!condition)
		{
			StackTrace stackTrace = new StackTrace(1, fNeedFileInfo: true);
		}
	}

	public static void AssertNotNull(object objectReference)
	{
		if (objectReference == null)
		{
			StackTrace stackTrace = new StackTrace(1, fNeedFileInfo: true);
		}
	}

	public static void Log(string format, params object[] args)
	{
		// Skipping one frame drops Log itself, so the captured frames begin at the caller.
		// Requesting file info asks for file names and line numbers where the runtime can supply
		// them.
		StackTrace stackTrace = new StackTrace(1, fNeedFileInfo: true);
		// string.Format throws a FormatException if the format names an argument index beyond args
		// or holds an unmatched brace. For example, Log("{0} of {1}", 3) fails before anything is
		// logged.
		Cyrotor.Diagnostics.LogInternal(LogType.Log, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
	}

	public static void LogError(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, fNeedFileInfo: true);
		// This uses the same pattern as Log but with the Error log type, so errors carry the same
		// caller frames and flag.
		Cyrotor.Diagnostics.LogInternal(LogType.Error, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
	}

	public static void LogException(Exception exception)
	{
		// No stack trace is captured here, since the exception object carries its own. Only the
		// shared flag is added.
		Cyrotor.Diagnostics.LogException(DiagnosticsFlags, exception);
	}

	public static void LogWarning(string format, params object[] args)
	{
		StackTrace stackTrace = new StackTrace(1, fNeedFileInfo: true);
		// This matches Log except that the entry is marked as a Warning.
		Cyrotor.Diagnostics.LogInternal(LogType.Warning, DiagnosticsFlags, string.Format(format, args), stackTrace.GetFrames());
	}

	public static void LogDebug(string format, params object[] args)
	{
	}

	// Because this is an iterator, none of its body runs when it is called. The service lookup and
	// the state change happen only when the returned enumerator is first advanced, and yield break
	// then ends the enumeration with no values produced.
	private IEnumerator AIClientStateChangeProcessor(OrderAIClientStateChange order)
	{
		IAIService service = Services.GetService<IAIService>();
		global::Game.AssertNotNull(service);
		// The AI client state carried by the order is passed straight to the AI service, with no
		// check or conversion in between.
		service.ChangeAIClientState(order.AIClientState);
		yield break;
	}
}
