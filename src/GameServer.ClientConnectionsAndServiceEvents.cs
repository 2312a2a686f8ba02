/*
 * Handles the server side of client connections and forwards service events to clients. Steam
 * networking callbacks move each GameClientConnection through its states: session requests are
 * accepted, auth ticket results either authenticate clients or remove them, and P2P failures
 * remove them. Every removal goes through RemoveUserFromServer, which ends the auth and P2P
 * sessions and tells the other clients. Messages for clients wait in messageToClientsQueue and are
 * flushed whenever the state machine enters a state. A coroutine saves the game to a temp file for
 * a requesting user and answers with the save or a failure message.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.AI;

using UnityEngine;

using Object = UnityEngine.Object;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService
{
    #region IService Members

    /// <summary>
    /// Cleanup runs only once, guarded by the disposed flag, and managed teardown happens only when
    /// disposing is true, yet base.Dispose is called on every call.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if(!this.disposed)
        {
            if(disposing)
            {
                // Encounters are cleared and the server disconnected first, while the timers and
                // services below are still referenced.
                ClearServerEncounters();

                Disconnect();

                if(this.EndTurnGameTimer != null)
                {
                    this.EndTurnGameTimer.Release();
                    this.EndTurnGameTimer = null;
	            }
	            if(this.GlobalGameTimer != null)
	            {
                    this.GlobalGameTimer.Release();
                    this.GlobalGameTimer = null;
	            }
	            if(this.steamServerService != null && this.steamServerService.Target != null)
                {
                    // Each Steam callback handler is unhooked before the reference is dropped, so
                    // the service no longer calls into this disposed server.
                    this.steamServerService.Target.ServerP2PSessionRequest -= this.ISteamServersService_P2PSessionRequest;
                    this.steamServerService.Target.ServerP2PSessionConnectFail -= this.ISteamServersService_P2PSessionConnectFail;
                    this.steamServerService.Target.ValidateAuthTicketResponse -= this.ISteamServersService_ValidateAuthTicketResponse;
                    this.steamServerService.Target.ServerSteamServerConnectFailure -= this.ISteamServersService_SteamServerConnectFailure;
                    this.steamServerService = null;
	            }
	            if(this.playerRepositoryService != null && this.playerRepositoryService.Target != null)
                {
                    // The player repository is only dereferenced; no handlers are unhooked from it
                    // here.
                    this.playerRepositoryService = null;
	            }
                this.chatClientService = null;
	            if(this.synchronizationService != null && this.synchronizationService.Target != null)
                {
                    this.synchronizationService.Target.SynchronizationStateChanged -= this.ISynchronizationService_SynchronizationStateChanged;
                    this.synchronizationService = null;
	            }
	            if(this.aiService != null && this.aiService.Target != null)
	            {
                    this.aiService.Target.AIPlayerExecutionModeChanged -= this.AIService_AIPlayerExecutionModeChanged;
                    this.aiService = null;
                }
	            // Pending orders are dropped so none survive disposal.
	            this.PendingOrders.Clear();
	            this.PendingOrder = null;
                UnregisterAncillaries();

            }

            disposed = true;
        }
        base.Dispose(disposing);
    }

    protected override void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs eventArgs)
    {
        if(eventArgs.Action == FiniteStateChangeAction.EnterState)
        {
            // The count is read once, so this pass dequeues only messages queued before the loop
            // starts; anything enqueued while sending waits for the next state entry.
            int count = messageToClientsQueue.Count;
            if(count > 0)
            {
                // Only a backlog above 100 logs a warning; with 150 queued, the warning is logged
                // and all 150 are still sent.
                if(count > 100)
                {
                    Diagnostics.LogWarning("There is {0} messages queued (to send to clients).", count);
                }
                for(int index = 0; index < count; ++index)
                {
                    QueuedMessageToClients queuedMessageToClients = messageToClientsQueue.Dequeue();
                    // Each message is sent with the IgnorePendingConnection flag it was queued
                    // with.
                    this.SendMessageToClients(ref queuedMessageToClients.Message, queuedMessageToClients.IgnorePendingConnection);
                }
            }
        }
        // The queue is flushed before the base handler runs.
        base.FiniteStateMachine_StateChange(sender, eventArgs);
    }
    /// <summary>
    /// Coroutine that saves the current game to a per-user temp file, named TempSave- then the
    /// SteamID's string form then .sav. It answers that user with either a download response
    /// carrying the save descriptor or a failure message, and clears IsSaving on both paths.
    /// </summary>
    private IEnumerator SaveGameOnUserDemandAsync(string title, SteamID steamIDUser)
    {
        IGameSerializationService service = Services.GetService<IGameSerializationService>();
        bool saveDone = false;
        Exception exceptionRaised = null;
        string tmpFile = string.Format("{0}-{1}{2}", "TempSave", steamIDUser, ".sav");
        // The callbacks only set locals; the loop below polls them once per frame.
        service.SaveGame(title, tmpFile, GameSaveOptions.SaveInTempFolder, (Action<string>)delegate
        {
            saveDone = true;
        }, delegate (Exception e)
        {
            exceptionRaised = e;
        });
        // Waits one frame at a time until the success callback fires. The error is checked after
        // each yield, so a failure ends the coroutine even though saveDone stays false. If neither
        // callback fires, the loop keeps waiting.
        while(!saveDone)
        {
            yield return null;
            if(exceptionRaised != null)
            {
                global::Game.LogError("An exception was raised when saving a game.");
                global::Game.LogException(exceptionRaised);

                Gui.GuiService.ShowErrorMessageWithG2GButton(
                    Gui.Localize("%WarningSaveTestFailedDescription") + "\n\n\n" + exceptionRaised.Message, true
                    );
                Gui.GuiGameWindowService.IsSaving = false;


                Message message = new GameServerDownloadGameFailureMessage();
                this.SendMessage(ref message, new SteamID[] { steamIDUser });
                yield break;
            }
        }
        // Reached only on success; the response is tagged as an Auto save with the given title.
        Message message1 = new GameServerDownloadGameResponseMessage(service.GameSaveDescriptor, GameClientDownloadGameMessage.SaveType.Auto, title);
        this.SendMessage(ref message1, new SteamID[] { steamIDUser });

        Gui.GuiGameWindowService.IsSaving = false;

        Diagnostics.Log("[Net] Download Game Request from {0} has been responded to (queued-mode).", new object[] { steamIDUser });


        yield break;
    }
    #endregion
    #region Server methods
    /// <summary>
    /// Overload taking a raw 64-bit id; it wraps the id and delegates.
    /// </summary>
    private void RemoveUserFromServer(UInt64 steamIDUser, GameDisconnectionReason reason = GameDisconnectionReason.Default)
    {
        RemoveUserFromServer(new SteamID(steamIDUser), reason);
    }
    /// <summary>
    /// Removes a user: ends the Steam auth session when the state calls for it, closes the P2P
    /// session, marks the connection disconnected and, once the game is initialized, tells clients
    /// and posts a chat notice. The entry is not removed from GameClientConnections here.
    /// </summary>
    private void RemoveUserFromServer(SteamID steamIDUser, GameDisconnectionReason reason = GameDisconnectionReason.Default)
    {
        GameClientConnection gameClientConnection;
        if(!this.GameClientConnections.TryGetValue((ulong)steamIDUser, out gameClientConnection))
        {
            LogWarning("Cannot remove user 0x{0:x} from server. It has no connection.", new object[]
            {
                steamIDUser
            });
            return;
        }
        // A second call for an already-disconnected user returns here, so repeated removal does
        // nothing.
        if(gameClientConnection.GameClientConnectionState == GameClientConnectionState.DisconnectedFromServer)
        {
            return;
        }
        Log("Removing user 0x{0:x} from server (reason={1})...", new object[]
        {
            steamIDUser,
            reason
        });
        // Only these two states end the auth session; a connection marked AuthenticationHasFailed
        // or ConnectedToServer by the ticket handler skips it. The P2P failure handler sets
        // ConnectionToServerHasFailed first, so its removals do end the session.
        if(gameClientConnection.GameClientConnectionState == GameClientConnectionState.AuthenticatedToServer ||
           gameClientConnection.GameClientConnectionState == GameClientConnectionState.ConnectionToServerHasFailed)
        {
            Log("[Auth] Ending auth session for user 0x{0:x}...", new object[] { steamIDUser });
            SteamAPI.SteamGameServer.EndAuthSession((ulong)steamIDUser);
        }

        Log("Closing P2P session for user 0x{0:x}...", new object[] { steamIDUser });
        this.steamNetworkingProxy.CloseP2PSessionWithUser(steamIDUser);



        // Set before the client notifications below.
        gameClientConnection.GameClientConnectionState = GameClientConnectionState.DisconnectedFromServer;


        if((gameClientConnection.GameClientConnectionFlags & GameClientConnectionFlags.PendingConnection) == GameClientConnectionFlags.PendingConnection)
        {
            // XOR clears the flag here only because the check above guarantees it is set; on an
            // unset flag XOR would set it instead.
            gameClientConnection.GameClientConnectionFlags ^= GameClientConnectionFlags.PendingConnection;
        }
        // Clients are told and chat is posted only once the game exists and is initialized;
        // earlier removals send nothing.
        if(this.Game != null && this.Game.HasBeenInitialized)
        {
            Message message = new GameServerPlayerUpdateMessage(
                steamIDUser, typeof(GameClientState_DisconnectedFromServer).AssemblyQualifiedName, GameServerPlayerUpdateMessage.PlayerAction.DisconnectedFromServerState);
            this.SendMessageToClients(ref message);
            Player playerBySteamID = this.playerRepositoryService.Target.GetPlayerBySteamID(steamIDUser);
            // The chat notice is skipped when the player is not found or the chat service is no
            // longer alive.
            if(playerBySteamID != null && this.chatClientService.IsAlive)
            {
                string text = Gui.Localize("%PlayerLeftChatMessage", playerBySteamID.LocalizedName);
                this.chatClientService.Target.PostMessage(new ChatMessage(text, ChatMessageOption.TypeSystem));
            }
        }
        Log("User 0x{0:x} removed from server.", new object[]
        {
            steamIDUser,
            reason
        });
    }
    #endregion

    #region GameClientConnection handling
    private void ISteamServersService_P2PSessionRequest(object sender, P2PSessionRequestEventArgs e)
    {
        Log("Accepting P2P session request from 0x{0:x}.", new object[] { e.Message.m_steamIDRemote });
        // Every incoming session request is accepted; authentication happens separately through
        // the ticket callbacks.
        SteamAPI.SteamGameServerNetworking.AcceptP2PSessionWithUser(e.Message.m_steamIDRemote);
    }
    private void ISteamServersService_P2PSessionConnectFail(object sender, P2PSessionConnectFailEventArgs e)
    {
        LogWarning("P2P connection failure to 0x{0:x} (error=0x{1:x4}).", new object[]
        {
            e.Message.m_steamIDRemote,
            e.Message.m_eP2PSessionError
        });
        GameClientConnection gameClientConnection;
        if(!this.GameClientConnections.TryGetValue(e.Message.m_steamIDRemote, out gameClientConnection))
        {
            LogWarning("GameClient 0x{0:x} has no connection.", new object[]
            {
                e.Message.m_steamIDRemote
            });
            return;
        }
        // Connections already disconnected are left alone. Others are marked failed first, which
        // makes RemoveUserFromServer also end their auth session.
        if(gameClientConnection.GameClientConnectionState != GameClientConnectionState.DisconnectedFromServer)
        {
            gameClientConnection.GameClientConnectionState = GameClientConnectionState.ConnectionToServerHasFailed;
            this.RemoveUserFromServer(e.Message.m_steamIDRemote, GameDisconnectionReason.P2PFailure);
        }
    }

    private void ISteamServersService_SteamServerConnectFailure(object sender, SteamServerConnectFailureEventArgs e)
    {
        // Losing the Steam server connection tears down both the local game client, passing it the
        // result code, and this server.
        Log("ISteamServersService_SteamSererConnectFailure 0x{0:x4}", new object[] { (int)e.Message.m_eResult });


        ((GameClient)this.Session.GameClient).Disconnect(GameDisconnectionReason.SteamServerFailure, (int)e.Message.m_eResult, null, null);
        this.Disconnect();
    }

    /// <summary>
    /// Applies the result of a Steam auth ticket check to the client's connection, then sends the
    /// result back to that client.
    /// </summary>
    private void ISteamServersService_ValidateAuthTicketResponse(object sender, ValidateAuthTicketResponseEventArgs e)
    {
        GameClientConnection gameClientConnection;
        if(!this.GameClientConnections.TryGetValue(e.Message.m_SteamID, out gameClientConnection))
        {
            LogError("[Auth] GameClient 0x{0:x16} has no connection.", new object[]
            {
                e.Message.m_SteamID
            });
            return;
        }
        switch(e.Message.m_eAuthSessionResponse)
        {
            case EAuthSessionResponse.k_EAuthSessionResponseOK:
                Log("[Auth] ValidateAuthTicketResponse OK for member 0x{1:x16}", new object[]
                {
                    (int)e.Message.m_eAuthSessionResponse,
                    e.Message.m_SteamID
                });
                // OK promotes the connection to authenticated.
                gameClientConnection.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
                break;
            case EAuthSessionResponse.k_EAuthSessionResponseUserNotConnectedToSteam:
            case EAuthSessionResponse.k_EAuthSessionResponseNoLicenseOrExpired:
            case EAuthSessionResponse.k_EAuthSessionResponseVACBanned:
            case EAuthSessionResponse.k_EAuthSessionResponseLoggedInElseWhere:
            case EAuthSessionResponse.k_EAuthSessionResponseVACCheckTimedOut:
            case EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalidAlreadyUsed:
            case EAuthSessionResponse.k_EAuthSessionResponseAuthTicketInvalid:
                Log("[Auth] ValidateAuthTicketResponse Error 0x{0:x4} for member 0x{1:x16}", new object[]
                {
                    (int)e.Message.m_eAuthSessionResponse,
                    e.Message.m_SteamID
                });
                // Failures are marked AuthenticationHasFailed before removal, so
                // RemoveUserFromServer does not call EndAuthSession for them.
                gameClientConnection.GameClientConnectionState = GameClientConnectionState.AuthenticationHasFailed;


                this.RemoveUserFromServer(e.Message.m_SteamID, GameDisconnectionReason.AuthFailure);
                break;
            case EAuthSessionResponse.k_EAuthSessionResponseAuthTicketCanceled:
                Log("[Auth] ValidateAuthTicketResponse Canceled for member 0x{1:x16}", new object[] { (int)e.Message.m_eAuthSessionResponse, e.Message.m_SteamID });
                // A canceled ticket is treated as the client leaving; resetting the state to
                // ConnectedToServer means removal also skips EndAuthSession.
                gameClientConnection.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
                RemoveUserFromServer(e.Message.m_SteamID, GameDisconnectionReason.ClientLeft);
            break;
            default:
                // Any other response value throws, so no response message is sent for it.
                throw new ArgumentOutOfRangeException();
        }
        // Sent for every handled case, including failures where the user was just removed.
        Message message = new GameServerAuthTicketResponseMessage(this.Session.SteamIDServer, e.Message.m_eAuthSessionResponse);
        this.SendMessage(ref message, new SteamID[] { new SteamID(e.Message.m_SteamID) });
    }


    #endregion

    /// <summary>
    /// Empty handler; lobby data changes cause no action.
    /// </summary>
    private void Session_LobbyDataChange(object sender, LobbyDataChangeEventArgs e)
    {
    }

    private void AIService_AIPlayerExecutionModeChanged(object sender, AIPlayerExecutionModeChangedEventArgs e)
    {
        // Broadcasts each AI execution mode change, with the empire index, to all clients.
        Message message = new GameServerAIExecutionModeMessage(e.PlayerEmpireIndex, e.NewExecutionMode);
        this.SendMessageToClients(ref message);
    }

    private void IVictoryManagementService_VictoryConditionRaised(object sender, VictoryConditionRaisedEventArgs e)
    {
        if (this.Session != null)
        {
            // Flags the lobby as finished when a victory condition is raised; without a session
            // nothing happens.
            this.Session.SetLobbyData(LobbyData.GameHasEnded, true);
        }
    }

    /// <summary>
    /// Queue entry pairing a message with its IgnorePendingConnection flag, held in
    /// messageToClientsQueue until the state machine next enters a state.
    /// </summary>
    private struct QueuedMessageToClients
    {
        public QueuedMessageToClients(Message message, bool ignorePendingConnection)
        {
            this.Message = message;
            this.IgnorePendingConnection = ignorePendingConnection;
        }
        public Message Message;
        public bool IgnorePendingConnection;
    }

}
