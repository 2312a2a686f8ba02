    /*
     * Shuts down the Steam game server and ties the server's lifecycle to the game's. On
     * disconnect it tells clients the host is leaving, removes each remote client still connected
     * or mid-handshake, logs off Steam and clears the lobby's server link. Each frame, Update
     * advances the head of the save-game coroutine queue and ticks the end-turn and global timers.
     * GameService_GameChange attaches lobby-data and victory handlers when a game is created and
     * detaches them when it is disposed, while RegisterAncillaries publishes this server as the
     * encounter repository service.
     */
    using Cyrotor;
    using Cyrotor.Interop.Steamworks;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Session;
    using Cyrotor.Unity.Steam;
    using System;
    using System.Collections.Generic;
    using Message = Cyrotor.Unity.Messaging.Message;

    public partial class GameServer : GameInterface, IServerEncounterRepositoryService
    {
        /// <summary>
        /// Cleanly disconnects the Steam game server.
        /// </summary>
        public void Disconnect()
        {
            // With no server instance there is nothing to notify or log off, but the static
            // Shutdown still runs so the Steam server API is released.
            if (this.steamGameServer == null)
            {
                GameServer.Log("SteamGameServer is null. Forcing shutdown anyway...");
                SteamGameServer.Shutdown();
            }
            else
            {
                GameServer.Log("Disconnecting...");
                if (this.MessageBox != null)
                {
                    // The leave message is sent before the clients are removed below, so they can
                    // still receive it.
                    Message message = new GameServerLeaveMessage();
                    this.SendMessageToClients(ref message);
                    GameServer.Log("Leave message sent.");
                }

                foreach (KeyValuePair<ulong, GameClientConnection> pair in this.GameClientConnections)
                {
                    // The host's own user entry is skipped, so it is never removed as a remote
                    // client.
                    if (pair.Key == (ulong) base.SteamIDUser)
                    {
                        continue;
                    }

                    switch (pair.Value.GameClientConnectionState)
                    {
                        // Clients that have already failed, timed out or disconnected need no
                        // removal.
                        case GameClientConnectionState.ConnectionToServerHasFailed:
                        case GameClientConnectionState.ConnectionToServerHasTimedOut:
                        case GameClientConnectionState.DisconnectedFromServer:
                            break;

                        case GameClientConnectionState.ConnectedToServer:
                        case GameClientConnectionState.ConnectingToServer:
                        case GameClientConnectionState.AuthenticatingToServer:
                        case GameClientConnectionState.AuthenticatedToServer:
                        case GameClientConnectionState.AuthenticationHasFailed:
                            // A client that is still connected or at any handshake stage,
                            // including a failed authentication, is removed with HostLeft as the
                            // reason.
                            this.RemoveUserFromServer(pair.Key, GameDisconnectionReason.HostLeft);
                            break;

                        default:
                            // A connection state not listed here stops the disconnect with an
                            // exception.
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // The dictionary is cleared only after the loop, because changing a Dictionary
                // during foreach would throw.
                this.GameClientConnections.Clear();
                GameServer.Log("Logging of SteamGameServer...");
                // Heartbeats are disabled and the server logged off before the static Shutdown.
                // The field is then nulled, so a second call takes the forced-shutdown branch.
                this.steamGameServer.EnableHeartbeats(false);
                this.steamGameServer.LogOff();
                GameServer.Log("Shutting down SteamGameServer...");
                SteamGameServer.Shutdown();
                this.steamGameServer = null;
                if ((this.Session.SteamIDLobby != null) && this.Session.SteamIDLobby.IsValid)
                {
                    ISteamMatchMakingService service = Services.GetService<ISteamMatchMakingService>();
                    if ((service != null) && (service.SteamMatchMaking != null))
                    {
                        // A zero address, zero port and zero ID detach the game server from the
                        // lobby.
                        service.SteamMatchMaking.SetLobbyGameServer(this.Session.SteamIDLobby, 0, 0, SteamID.Zero);
                    }
                }
                GameServer.Log("Disconnected!");
            }
        }

        public override void Update()
        {
            base.Update();
            // Only the front coroutine runs each frame and is dequeued once finished, so queued
            // saves run one after another, with the next starting on the following frame.
            if (this.saveGameCoroutineQueue.Count > 0)
            {
                this.saveGameCoroutineQueue.Peek().Run();
                if (this.saveGameCoroutineQueue.Peek().IsFinished)
                {
                    this.saveGameCoroutineQueue.Dequeue();
                }
            }

            // Each timer is optional and is ticked only when set.
            if (this.EndTurnGameTimer != null)
            {
                this.EndTurnGameTimer.Run();
            }

            if (this.GlobalGameTimer != null)
            {
                this.GlobalGameTimer.Run();
            }
        }

        public override void SendMessageToServer(ref Message message)
        {
            if (this.MessageBox != null)
            {
                // The host's own messages go through the same message box, tagged with the host's
                // Steam ID as sender. Without a message box the message is dropped.
                this.MessageBox.PushMessage(ref message, base.SteamIDUser);
            }
        }

        internal void RegisterAncillaries(bool forceUnregister = false)
        {
            // Passing true removes any existing registration first; otherwise AddService is called
            // directly with this server.
            if (forceUnregister)
            {
                this.UnregisterAncillaries();
            }

            Services.AddService<IServerEncounterRepositoryService>(this);
        }

        internal void UnregisterAncillaries()
        {
            Services.RemoveService<IServerEncounterRepositoryService>();
        }

        protected override void GameService_GameChange(object sender, GameChangeEventArgs e)
        {
            base.GameService_GameChange(sender, e);
            switch (e.Action)
            {
                case GameChangeAction.GameCreated:
                    // Single-player sessions get no lobby-data handler.
                    if (this.Session.SessionMode != SessionMode.Single)
                    {
                        this.Session.LobbyDataChange += this.Session_LobbyDataChange;
                    }

                    // The repository and victory services are held through weak references, and
                    // both are asserted to have live targets.
                    this.playerRepositoryService = Services.GetServiceWeakRef<IPlayerRepositoryService>();
                    Assert(this.playerRepositoryService.IsAlive && (this.playerRepositoryService.Target != null));
                    this.victoryManagementService = Services.GetServiceWeakRef<IVictoryManagementService>();
                    Assert((this.victoryManagementService != null) && (this.victoryManagementService.Target != null));
                    this.victoryManagementService.Target.VictoryConditionRaised += this.IVictoryManagementService_VictoryConditionRaised;
                    break;

                case GameChangeAction.GameDisposing:
                case GameChangeAction.GameDisposed:
                    if (this.Session != null)
                    {
                        // Removing a handler that was never attached, as in single mode, does
                        // nothing for C# events, so no mode check is needed here.
                        this.Session.LobbyDataChange -= this.Session_LobbyDataChange;
                    }

                    // The victory reference is nulled after unsubscribing, so the second of
                    // GameDisposing and GameDisposed finds nothing left to detach.
                    if ((this.victoryManagementService != null) && (this.victoryManagementService.Target != null))
                    {
                        this.victoryManagementService.Target.VictoryConditionRaised -= this.IVictoryManagementService_VictoryConditionRaised;
                        this.victoryManagementService = null;
                    }
                    break;

                // The game is only allocated, or loaded: the server takes it when it is created.
                case GameChangeAction.GameAllocated:
                case GameChangeAction.LoadEnd:
                    break;

                // Any other game-change action throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
