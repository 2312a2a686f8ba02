/*
 * Part of the game server that hooks the Steam server, synchronization and AI services once the
 * Steam game server exists, broadcasts messages to connected clients, and runs order
 * preprocessors. The send methods do nothing until OnSteamGameServerCreated has built the
 * MessageBox. The overload that takes ignorePendingConnection first checks posted orders against
 * the order policy service for the current state machine state, and may drop, reject or queue
 * them. Each preprocessor validates an order or fills it with server-side data such as GUIDs or
 * totals, and returns false when the order should not proceed.
 */
using Cyrotor.Unity.AI;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    /// <summary>
    /// Diagnostics category used for the warning raised when the pirate service cannot produce
    /// spawn data.
    /// </summary>
    private const Diagnostics.Flags PiratesDiagnosticsFlags = (Diagnostics.Flags)128;

    #region Properties

    public EndTurnServerGameTimer EndTurnGameTimer { get; set; }

    public GlobalServerGameTimer GlobalGameTimer { get; set; }

    /// <summary>
    /// True while orders wait in the queue or a single order is held as the current pending one;
    /// both must be empty for false.
    /// </summary>
    public bool HasPendingOrders
    {
        get
        {
            if (PendingOrders.Count > 0)
                return true;

            if (PendingOrder != null)
                return true;

            return false;
        }
    }

    public bool IsPublic
    {
        get
        {
            // Protected sessions count as public too; every other session mode yields false.
            return Session.SessionMode == SessionMode.Public ||
                   Session.SessionMode == SessionMode.Protected;
        }
    }

    public bool GameInProgress
    {
        get
        {
            return this.gameInProgress;
        }
        // Each assignment also writes the value to the session lobby data, so the lobby reflects
        // it; the getter reads only the local field.
        set
        {
            this.gameInProgress = value;
            Session.SetLobbyData(Cyrotor.Unity.Session.LobbyData.GameInProgress, value);
        }
    }

    /// <summary>
    /// Keyed by a ulong; both send methods size their recipient array from this dictionary's count.
    /// </summary>
    public Dictionary<ulong, GameClientConnection> GameClientConnections
    {
        get;
        private set;
    }

    private Queue<GameClientPostOrderMessage> PendingOrders
    {
        get;
        set;
    }

    private Cyrotor.Unity.Game.Orders.Order PendingOrder
    {
        get;
        set;
    }

    private Cyrotor.WeakReference<IOrderPolicyService> OrderPolicyService { get; set; }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Creates the MessageBox over a Steam networking proxy and subscribes to Steam server,
    /// synchronization and AI events. Both game timer properties must already be assigned, because
    /// Initialize is called on them here. Each service is asserted to be alive before its events
    /// are subscribed.
    /// </summary>
    public void OnSteamGameServerCreated()
    {
        this.steamGameServer = SteamAPI.SteamGameServer;
        this.steamNetworkingProxy = new SteamNetworkingProxy(SteamAPI.SteamGameServerNetworking, true);
        this.MessageBox = new MessageBox(this.steamNetworkingProxy);
        this.steamServerService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<ISteamServerService>();
        Assert(steamServerService.IsAlive && steamServerService.Target != null);
        this.steamServerService.Target.ServerP2PSessionRequest += ISteamServersService_P2PSessionRequest;
        this.steamServerService.Target.ServerP2PSessionConnectFail += ISteamServersService_P2PSessionConnectFail;
        this.steamServerService.Target.ValidateAuthTicketResponse += ISteamServersService_ValidateAuthTicketResponse;
        this.steamServerService.Target.ServerSteamServerConnectFailure += ISteamServersService_SteamServerConnectFailure;
        this.synchronizationService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<ISynchronizationService>();
        Assert(synchronizationService.IsAlive && synchronizationService.Target != null);
        this.synchronizationService.Target.SynchronizationStateChanged += this.ISynchronizationService_SynchronizationStateChanged;
        this.GlobalGameTimer.Initialize();
        this.EndTurnGameTimer.Initialize();

        aiService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IAIService>();
        Assert(aiService.IsAlive && aiService.Target != null);
        aiService.Target.AIPlayerExecutionModeChanged += AIService_AIPlayerExecutionModeChanged;
    }

    /// <summary>
    /// Broadcasts a message to connected clients, optionally skipping clients still flagged as
    /// pending connection.
    /// </summary>
    public void SendMessageToClients(ref Message message, bool ignorePendingConnection)
    {
        if (MessageBox != null)
        {
            // Get all steam Ids.
            var steamIds = new SteamID[GameClientConnections.Count];

            // Messages with this ID are handled as GameServerPostOrderMessage and checked against
            // the send-chain order policy before anything goes out.
            if (message.ID == 1101)
            {
                var gameServerPostOrderMessage = message as GameServerPostOrderMessage;
                var gameServerState = this.FiniteStateMachine.CurrentState as GameServerState;

                OrderPolicy orderPolicy = default(OrderPolicy);
                // The policy is looked up by order and by the current state's type name. If the
                // service is gone or no policy resolves, the message is sent without any check.
                if (this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target.TryResolveOrderPolicy(gameServerPostOrderMessage.Order, (StaticString)gameServerState.GetType().ToString(), OrderPolicyChainType.Send, out orderPolicy))
                {
                    switch (orderPolicy)
                    {
                        // Unset only logs an error and then falls through to sending, like Accept
                        // and Log.
                        case OrderPolicy.Unset:
                            Diagnostics.LogError("OrderPolicy.Unset for order '{0}' @ '{1}'.", gameServerPostOrderMessage.Order.GetType(), gameServerState.GetType().ToString());
                            break;
                        case OrderPolicy.Accept:
                            // Nothing special to do.
                            break;
                        case OrderPolicy.Log:
                            Diagnostics.Log("[OrderPolicy.Log] Send '{0}' @ '{1}'.", gameServerPostOrderMessage.Order.GetType(), gameServerState.GetType().ToString());
                            break;
                        case OrderPolicy.Reject:
                            Diagnostics.LogWarning("OrderPolicy.Reject for order '{0}' @ '{1}'.", gameServerPostOrderMessage.Order.GetType(), gameServerState.GetType().ToString());
                            // A rejected order is answered through its ticket with InvalidState
                            // and is never sent.
                            this.OnTicketRaised(gameServerPostOrderMessage.Order.TicketNumber, PostOrderResponse.InvalidState, gameServerPostOrderMessage.Order);
                            return;
                        case OrderPolicy.Ignore:
                            return;
                        case OrderPolicy.Queue:
                            // The message and its ignorePendingConnection flag are stored together
                            // in messageToClientsQueue; nothing is sent on this call.
                            this.messageToClientsQueue.Enqueue(new QueuedMessageToClients(message, ignorePendingConnection));
                            return;
                        default:
                            // Any policy value not listed above throws.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }

            // The array keeps the full connection count. With three connections and one
            // disconnected, it holds two IDs followed by one default SteamID.
            int iSteamIds = 0;

            foreach (var clientConnection in this.GameClientConnections)
            {
                if (clientConnection.Value.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
                {
                    continue;
                }

                // Clients in PendingConnection are skipped only when the caller asks for it;
                // otherwise they receive the message.
                if (ignorePendingConnection && ((clientConnection.Value.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) != 0))
                {
                    continue;
                }

                steamIds[iSteamIds++] = clientConnection.Value.SteamIDRemote;
            }

            this.MessageBox.SendMessage(ref message, steamIds);
        }
    }

    /// <summary>
    /// Only forwards to PostStateChange with the same type and parameters.
    /// </summary>
    public void RequestStateChange(Type type, params object[] parameters)
    {
        this.PostStateChange(type, parameters);
    }

    /// <summary>
    /// Sends to every connection that is not disconnected, pending ones included, and applies no
    /// order policy check, even to posted orders.
    /// </summary>
    public void SendMessageToClients(ref Message message)
    {
        if (MessageBox != null)
        {
            // Get all steam Ids.
            var steamIds = new SteamID[GameClientConnections.Count];

            int iSteamIds = 0;
            foreach (var clientConnection in this.GameClientConnections)
            {
                if (clientConnection.Value.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
                {
                    continue;
                }
                steamIds[iSteamIds++] = clientConnection.Value.SteamIDRemote;
            }

            this.MessageBox.SendMessage(ref message, steamIds);
        }
    }
    #endregion Methods

    #region Order processors
    /// <summary>
    /// Sums NetEmpireMoney over major empires only, skipping other entries in Game.Empires. Two
    /// major empires at 12 and -3 give 9. Always succeeds.
    /// </summary>
    private bool UpdateDustInflationPreprocessor(OrderUpdateDustInflation order)
    {
        float totalDustInflow = 0f;
        for (int index = 0; index < Game.Empires.Length; index++)
        {
            var empire = Game.Empires[index] as MajorEmpire;
            if (empire == null)
            {
                continue;
            }

            float dustInflow = empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
            totalDustInflow += dustInflow;
        }
        order.DustGlobalProduction = totalDustInflow;
        return true;
    }

    private bool UpdateEffectZonePreprocessor(OrderUpdateEffectZone order)
    {
        // Orders with no effect-zone operations are refused.
        if (order.Operations == null || order.Operations.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Resolves which empire may replay a ground battle. It fails only when the battle GUID is
    /// unknown.
    /// </summary>
    private bool UpdateGroundBattleReplayEmpirePreprocessor(OrderUpdateGroundBattleReplayEmpire order)
    {
        IServerGroundBattleRepositoryService service = Services.GetService<IServerGroundBattleRepositoryService>();
        global::Game.AssertNotNull(service);

        ServerGroundBattle serverGroundBattle;
        if (!service.TryGetValue(order.GroundBattleGUID, out serverGroundBattle))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve game entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.GroundBattleGUID
            });
            return false;
        }

        Empire empire = null;
        if (serverGroundBattle.DefenderNode.RollbackTimeBubble != null)
        {
            // A replay empire is chosen only when the defender node's rollback time bubble belongs
            // to one of the two combatants. Otherwise ReplayEmpireGUID is left untouched and the
            // battle is marked not replayable, but the order still succeeds.
            if (serverGroundBattle.DefenderNode.RollbackTimeBubble.Empire == serverGroundBattle.DefenderEmpire || serverGroundBattle.DefenderNode.RollbackTimeBubble.Empire == serverGroundBattle.AttackerEmpire)
            {
                order.ReplayEmpireGUID = serverGroundBattle.DefenderNode.RollbackTimeBubble.Empire.GUID;
                empire = serverGroundBattle.DefenderNode.RollbackTimeBubble.Empire;
            }
        }
        serverGroundBattle.CanBeReplayed = (empire != null);

        return true;
    }

    /// <summary>
    /// Fills the phantom garrison order from the pirate service's estimated spawn for its
    /// reinforcement stock.
    /// </summary>
    private bool UpdatePiratePhantomGarrisonPreprocessor(OrderUpdatePiratePhantomGarrison order)
    {
        var piratesManagementService = Services.GetService<IPiratesManagementService>();
        global::Game.AssertNotNull(piratesManagementService);

        Dictionary<StaticString, int> dictionary;
        StaticString[] descriptorNames;
        int fleetShipCount;
        if (!piratesManagementService.TryGetEstimatedSpawn(piratesManagementService.PirateReinforcementsStock, out dictionary, out descriptorNames, out fleetShipCount))
        {
            Diagnostics.LogWarning(PiratesDiagnosticsFlags, "The Pirate service failed to generate fleet spawn data.", new object[0]);
            return false;
        }

        // These fields are set before the GUID work, so a later failure returns false with them
        // already filled.
        order.ShipAmountsByName = dictionary;
        order.DescriptorNames = descriptorNames;

        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(gameEntityRepositoryService);

        var phantomGarrison = piratesManagementService.PiratePhantomGarrison;
        if (phantomGarrison != null)
        {
            order.FleetGUID = phantomGarrison.GUID;
            // Existing ships keep their GUIDs and missing slots get new ones. A garrison of 2
            // ships with fleetShipCount 5 gives 2 existing GUIDs and 3 generated ones. Ships
            // beyond fleetShipCount are left out.
            order.ShipGUIDs = new GameEntityGUID[fleetShipCount];

            for (int i = 0; i < fleetShipCount; i++)
            {
                if (i < phantomGarrison.Ships.Count)
                {
                    order.ShipGUIDs[i] = phantomGarrison.Ships[i].GUID;
                }
                else
                {
                    order.ShipGUIDs[i] = gameEntityRepositoryService.GenerateGUID();
                    // Any invalid generated GUID aborts the whole order.
                    if (!order.ShipGUIDs[i].IsValid)
                    {
                        Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed",
                            GetType(), order.GetType());
                        return false;
                    }
                }
            }
        }
        else
        {
            // With no garrison, both the fleet GUID and all ship GUIDs are freshly generated, the
            // ships in one batch call.
            order.FleetGUID = gameEntityRepositoryService.GenerateGUID();
            order.ShipGUIDs = gameEntityRepositoryService.GenerateGUID(fleetShipCount);
        }

        return true;
    }

    private bool UpdateVisibilityPreprocessor(OrderUpdateVisibility order)
    {
        // Orders with no visibility operations are refused.
        if (order.Operations == null || order.Operations.Count == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks run in this order: quest service available, quest instance exists, at least one
    /// empire index, game service available, and every index within range. The first failure logs a
    /// warning and returns false.
    /// </summary>
    private bool WarnQuestCompetitorsPreprocessor(OrderWarnQuestCompetitors order)
    {
        IQuestRepositoryService service = Services.GetService<IQuestRepositoryService>();
        if (service == null)
        {
            global::Game.LogWarning("Order preprocessor failed because the IQuestRepositoryService is not accessible.", new object[0]);
            return false;
        }
        if (service.GetQuestExecutable(order.QuestInstanceId) == null)
        {
            global::Game.LogWarning("Order preprocessor failed because QuestExecutable with quest instance id {0} does not exist.", new object[]
            {
                order.QuestInstanceId
            });
            return false;
        }
        if (order.EmpireIndexes == null || order.EmpireIndexes.Length == 0)
        {
            global::Game.LogWarning("Order preprocessor failed because there are no empire indexes", new object[0]);
            return false;
        }
        IGameService service2 = Services.GetService<IGameService>();
        if (service2 == null)
        {
            global::Game.LogWarning("Order preprocessor failed because the game service is not available", new object[0]);
            return false;
        }
        Game game = service2.Game as Game;
        global::Game.AssertNotNull(game);
        for (int i = 0; i < order.EmpireIndexes.Length; i++)
        {
            // Valid indexes run from 0 to EmpiresCount minus 1. With 4 empires, index 4 or -1
            // fails the order.
            if (order.EmpireIndexes[i] < 0 || order.EmpireIndexes[i] >= game.EmpiresCount)
            {
                global::Game.LogWarning("Order preprocessor failed because an empire index is invalid", new object[0]);
                return false;
            }
        }
        return true;
    }
    #endregion
}
