/*
 * Applies player roster updates pushed by the game server to the local player repository and
 * empires. It also reacts to turn validation, Steam P2P session requests and failures, and lobby
 * data changes, and it offers editor-only order notifications and a coroutine that puts a ground
 * battle on standby. Player departures and arrivals swap the Player bound to a MajorEmpire: a
 * departure puts a headless AI player in its place, and an arrival puts a remote graphical player
 * there. Both keep the old player's TeamIndex. The file also declares a per-connection record and
 * the event args for connection state changes.
 */
#region Using Directives

#define ENABLE_STEAM_AUTH
#define ENABLE_VAC_AUTH
#define TRACE_NET
#define TRACE_NET_DEEP

using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

#endregion Using Directives

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
    public delegate void ProcessingOrderEventHandler(object sender, object order, int? empireIndex);

    public delegate void SendingMessageToServerEventHandler(object sender, object order, int? empireIndex);

    private static readonly StaticString MetaplotEndQuestName = "MetaplotQuest-TeamPlay-Chapter2";

    //
    // Handling of service update messages.
    //

    private void ProcessPlayerUpdateMessage(GameServerPlayerUpdateMessage message)
    {
        Assert(this.PayerRepository.IsAlive);

        IPlayerRepositoryService payerRepository = this.PayerRepository.Target;

        switch (message.Action)
        {
            case GameServerPlayerUpdateMessage.PlayerAction.StateUpdate:
            {
                Player player = payerRepository.GetPlayerBySteamID(message.SteamIDUser);

                if (player != null)
                {
                    // The client state is the text before the first comma of the
                    // assembly-qualified name, which is the full type name, e.g. "Ns.StateX, Asm,
                    // Version=..." becomes "Ns.StateX".
                    player.GameClientState = message.AssemblyQualifiedName.Split(',')[0];

                    if (string.IsNullOrEmpty(message.Name) == false)
                    {
                        player.LocalizedName = message.Name;
                    }

                    // Listeners are notified only when the player was found; updates for unknown
                    // Steam IDs are dropped silently.
                    payerRepository.NotifyChange(PlayerRepositoryChangeAction.Change, player);
                }

                break;
            }
            case GameServerPlayerUpdateMessage.PlayerAction.Left:
            {
                Player player = payerRepository.GetPlayerBySteamID(message.SteamIDUser);

                if (player != null)
                {
                    MajorEmpire majorEmpire = player.Empire as MajorEmpire;

                    if (majorEmpire != null)
                    {
                        majorEmpire.UnbindPlayer(player);

                        // The empire is handed to the AI, and a headless player keeps it bound.
                        // Location is Local when this process hosts the game server
                        // (Session.GameServer is non-null) and Remote otherwise.
                        majorEmpire.IsControlledByAI = true;
                        Player player1 = new Player(majorEmpire)
                                         {
                                             Type = PlayerType.Headless,
                                             Location = this.Session.GameServer != null ? PlayerLocation.Local : PlayerLocation.Remote,
                                             LocalizedName = Gui.Localize("%AIPlayerName"),
                                             TeamIndex = player.TeamIndex
                                         };
                        majorEmpire.BindPlayer(player1);
                    }
                }

                break;
            }
            case GameServerPlayerUpdateMessage.PlayerAction.Joined:
            {
                // Our own join is already reflected locally, so rebinding here would replace the
                // local player with a remote copy.
                if (message.SteamIDUser == SteamIDUser)
                {
                    // Discard the message, we're the one that joined.
                    return;
                }

                // An invalid index is only logged, and the message is then ignored rather than
                // thrown on.
                if (message.EmpireIndex < 0 || message.EmpireIndex >= this.Game.Empires.Length)
                {
                    Diagnostics.LogError("[GameClient] ProcessPlayerUpdateMessage: EmpireIndex {0} is out of range.", message.EmpireIndex);
                    break;
                }

                MajorEmpire majorEmpire = this.Game.Empires[message.EmpireIndex] as MajorEmpire;
                AssertNotNull(majorEmpire);

                // A duplicate registration is only logged; the empire is still rebound below.
                if (payerRepository.GetPlayerBySteamID(message.SteamIDUser) != null)
                {
                    GameClient.Log("[Net] Player 0x{0:x8} is already registered in this game. This warning can be ignored.", message.SteamIDUser.AccountID);
                }

                // Name fallback order: the name in the message, then the Steam lobby username when
                // Steam is running, and otherwise the default-name localization key.
                string playerName = "%DefaultPlayerName";

                if (!string.IsNullOrEmpty(message.Name))
                {
                    playerName = message.Name;
                }
                else if (SteamAPI.IsSteamRunning)
                {
                    playerName = LobbySlot.FindUsername(Session, message.SteamIDUser);
                }

                // The current player is captured before unbinding so that its TeamIndex can be
                // copied onto the new remote player.
                Player currentPlayer = majorEmpire.Player;
                majorEmpire.UnbindPlayer(majorEmpire.Player);

                Player player = new Player(majorEmpire)
                                {
                                    Type = PlayerType.Graphical,
                                    Location = PlayerLocation.Remote,
                                    LocalizedName = playerName,
                                    SteamID = message.SteamIDUser,
                                    TeamIndex = currentPlayer.TeamIndex
                                };
                majorEmpire.BindPlayer(player);
            }
                break;
            case GameServerPlayerUpdateMessage.PlayerAction.None:
                Diagnostics.LogError("[GameClient] ProcessPlayerUpdateMessage: PlayerAction is unset.");
                break;
            default:
                // Any action value outside the handled enum members throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    private void EndTurnService_EndTurnValidated(object sender, EventArgs e)
    {
        // Once the end-turn service validates the turn, the state machine is asked to move to the
        // turn-finished state.
        this.PostStateChange(typeof(GameClientState_Turn_Finished));
    }

    private void ISteamClientService_P2PSessionRequest(object sender, P2PSessionRequestEventArgs e)
    {
        // Requests are accepted only while a state machine exists and is not in the disconnected
        // state. Otherwise the request is left unanswered.
        if (this.FiniteStateMachine != null && this.FiniteStateMachine.CurrentState.GetType() != typeof(GameClientState_DisconnectedFromServer))
        {
            GameClient.Log("Accepting P2P connection request from 0x{0:x}.", e.Message.m_steamIDRemote);

            SteamAPI.SteamNetworking.AcceptP2PSessionWithUser(e.Message.m_steamIDRemote);
        }
    }

    private void ISteamClientService_P2PSessionConnectFail(object sender, P2PSessionConnectFailEventArgs e)
    {
        GameClient.Log("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", e.Message.m_steamIDRemote, e.Message.m_eP2PSessionError);

        // Handling depends on how far the connection got. While connecting, a failure from the
        // server only logs a warning and the attempt carries on. Once connected or authenticating,
        // a failure from the server disconnects with P2PFailure and the Steam error code. Failures
        // from other peers are only logged, and terminal states ignore them.
        switch (this.GameClientConnectionState)
        {
            case GameClientConnectionState.ConnectingToServer:
            {
                GameClient.Log("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", e.Message.m_steamIDRemote, e.Message.m_eP2PSessionError);

                if (e.Message.m_steamIDRemote == (ulong)SteamIDServer)
                {
                    GameClient.LogWarning("Not disconnecting just yet, giving it another chance...");
                }

                break;
            }
            case GameClientConnectionState.ConnectedToServer:
            case GameClientConnectionState.AuthenticatingToServer:
            case GameClientConnectionState.AuthenticatedToServer:
            {
                GameClient.Log("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", e.Message.m_steamIDRemote, e.Message.m_eP2PSessionError);

                if (e.Message.m_steamIDRemote == (ulong)SteamIDServer)
                {
                    this.Disconnect(GameDisconnectionReason.P2PFailure, e.Message.m_eP2PSessionError);
                }

                break;
            }
            case GameClientConnectionState.ConnectionToServerHasFailed:
            case GameClientConnectionState.ConnectionToServerHasTimedOut:
            case GameClientConnectionState.AuthenticationHasFailed:
            case GameClientConnectionState.DisconnectedFromServer:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void Session_LobbyDatachange(object sender, LobbyDataChangeEventArgs e)
    {
        // Only the two synchronization keys are handled here. Both values are read back together,
        // with defaults of Unset and false when absent.
        if (e.Key == LobbyData.GameSyncState || e.Key == LobbyData.PlayerInTransition)
        {
            SynchronizationState state = this.Session.GetLobbyData(LobbyData.GameSyncState, SynchronizationState.Unset);
            bool player = this.Session.GetLobbyData(LobbyData.PlayerInTransition, false);

            // Rematch disconnects with Desync, yet the synchronization service below is still
            // notified with the same state.
            if (state == SynchronizationState.Rematch)
            {
                this.Disconnect(GameDisconnectionReason.Desync);
            }

            GameClient.Log("SynchronizationState = {0}", state);
            GameClient.Log("PlayerInTransition = {0}", player);

            ISynchronizationService synchronizationService = Services.GetService<ISynchronizationService>();
            synchronizationService.NotifySynchronizationStateChanged(this, new SynchronizationStateChangedArgs(state, 0, player));
        }

        // The game receives every lobby data change, whatever its key.
        if (this.Game != null)
        {
            this.Game.SessionLobbyDataChanged(e);
        }
    }

    /// <summary>
    /// Calls to this method are compiled only when UNITY_EDITOR is defined. The empire index stays
    /// null unless the order is an Order.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void NotifyProcessingOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        if (this.OnProcessingOrder != null)
        {
            int? empireIndex = default(int?);

            if (order is Order)
            {
                empireIndex = (int?)(order as Order).EmpireIndex;
            }

            this.OnProcessingOrder(this, order, empireIndex);
        }
    }

    /// <summary>
    /// Mirrors NotifyProcessingOrder for outgoing orders and is likewise compiled only in the
    /// editor.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    private void NotifySendingOrder(Cyrotor.Unity.Game.Orders.Order order)
    {
        if (this.OnSendingMessageToServer != null)
        {
            int? empireIndex = default(int?);

            if (order is Order)
            {
                empireIndex = (int?)(order as Order).EmpireIndex;
            }

            this.OnSendingMessageToServer(this, order, empireIndex);
        }
    }

    /// <summary>
    /// Runs as a coroutine. It stops after logging if the GUID is invalid or no ground battle is
    /// registered under it, and otherwise puts that battle on standby.
    /// </summary>
    private IEnumerator StandByServerGroundBattleProcessor(OrderStandByServerGroundBattle order)
    {
        if (!order.ServerGroundBattleGUID.IsValid)
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The serverGroundBattle GUID is not valid");
            yield break;
        }
        IGroundBattleRepositoryService service = Services.GetService<IGroundBattleRepositoryService>();
        global::Game.AssertNotNull(service);
        GroundBattle serverGroundBattle = null;
        if (!service.TryGetValue(order.ServerGroundBattleGUID, out serverGroundBattle))
        {
            Diagnostics.LogError((Diagnostics.Flags)128, "The groundBattle with GUID {0} is not registered", order.ServerGroundBattleGUID);
            yield break;
        }
        serverGroundBattle.StandBy();
    }
}

/// <summary>
/// Per-peer connection record holding flags, connection state, client state name, remote Steam ID
/// and the last acknowledged order serial. It converts implicitly to its SteamIDRemote, so it can
/// be passed where a SteamID is expected.
/// </summary>
public class GameClientConnection
{
    public GameClientConnectionFlags GameClientConnectionFlags { get; set; }

    public GameClientConnectionState GameClientConnectionState { get; set; }

    public string GameClientState { get; set; }

    public SteamID SteamIDRemote { get; set; }

    public ulong LastAcknowledgedOrderSerial { get; set; }

    public static implicit operator SteamID(GameClientConnection x)
    {
        return x.SteamIDRemote;
    }
}

/// <summary>
/// Carries the new connection state; the value is set only by the constructor.
/// </summary>
public class GameClientConnectionStateChangeEventArgs : EventArgs
{
    public GameClientConnectionStateChangeEventArgs(GameClientConnectionState gameClientConnectionState)
    {
        this.GameClientConnectionState = gameClientConnectionState;
    }

    public GameClientConnectionState GameClientConnectionState { get; private set; }
}
