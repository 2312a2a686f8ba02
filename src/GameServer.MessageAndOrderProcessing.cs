/*
 * Handles the host side of a networked session: it reacts to messages from clients by their
 * numeric ID, and it turns posted orders into one broadcast order at a time. ProcessMessage keeps
 * GameClientConnections, keyed by Steam ID, up to date as clients connect, authenticate, change
 * state and leave. It also queues posted orders in PendingOrders and queues user save coroutines,
 * which Update runs. ProcessOrders later drains PendingOrders and sets PendingOrder to the first
 * order that passes policy and preprocessing. No further order is taken until an acknowledgment
 * from the host's own client arrives as message 2102 and clears PendingOrder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using ICSharpCode.SharpZipLib.GZip;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, System.Collections.IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Works only through side effects on the connection table, the order queues and outgoing
	/// messages. Message IDs without a case below are ignored without a log entry.
	/// </summary>
	protected override void ProcessMessage(ref Cyrotor.Unity.Messaging.IMessage message, ref SteamID steamIDRemote)
	{
		if (message == null)
		{
			LogError("GameServer.ProcessMessage(): message is null. Trying to ignore it.", new object[0]);
			return;
		}
		switch (message.ID)
		{
		case 2001:
		{
			Log("Initiate connection to server with steamIDRemote: 0x{0:x}, steamIDUser: 0x{1:x}.", new object[]
			{
				(ulong)steamIDRemote,
				(ulong)SteamIDUser
			});
			GameClientConnection gameClientConnection;
			// A new sender gets a fresh entry, but a known one is reset field by field, including
			// its acknowledged order serial, so the same connection object is kept.
			if (!GameClientConnections.TryGetValue((ulong)steamIDRemote, out gameClientConnection))
			{
				gameClientConnection = new GameClientConnection
				{
					GameClientConnectionFlags = GameClientConnectionFlags.Zero,
					GameClientConnectionState = GameClientConnectionState.ConnectedToServer,
					GameClientState = string.Empty,
					SteamIDRemote = steamIDRemote
				};
				GameClientConnections.Add((ulong)steamIDRemote, gameClientConnection);
				// The host's own client connects through its local message pipe and is marked
				// authenticated at once. If that client is missing, the break leaves the whole
				// case after the entry was added, so no response or roster update is sent.
				if (steamIDRemote == SteamIDUser)
				{
					GameClient gameClient = this.Session.GameClient as GameClient;
					if (gameClient == null)
					{
						LogError("The game client is null.", new object[0]);
						break;
					}
					MessageBox.Connect(steamIDRemote, gameClient.MessageBox.MessagePipe);
					gameClientConnection.GameClientConnectionState = GameClientConnectionState.AuthenticatedToServer;
				}
			}
			else
			{
				gameClientConnection.GameClientConnectionFlags = GameClientConnectionFlags.Zero;
				gameClientConnection.GameClientConnectionState = GameClientConnectionState.ConnectedToServer;
				gameClientConnection.GameClientState = string.Empty;
				gameClientConnection.LastAcknowledgedOrderSerial = 0uL;
			}
			// Joining a game already in progress flags the connection as pending, marks the lobby
			// as having a player in transition and posts a system chat notice. The name stays
			// empty when Steam is not running.
			if (this.GameInProgress)
			{
				Log("Client 0x{0:x} is flagged as PendingConnection.", new object[]
				{
					steamIDRemote.AccountID
				});
				gameClientConnection.GameClientConnectionFlags |= GameClientConnectionFlags.PendingConnection;
				this.Session.SetLobbyData(LobbyData.PlayerInTransition, true);
				string playerName = string.Empty;
				if (SteamAPI.IsSteamRunning)
				{
					playerName = LobbySlot.FindUsername(this.Session, steamIDRemote);
				}
				string joiningMessage = Gui.Localize("%PlayerIsJoiningChatMessage", playerName);
				this.chatClientService.Target.PostMessage(new ChatMessage(joiningMessage, ChatMessageOption.TypeSystem));
			}
			// The reply tells the client whether a game is in progress. After it, every connection
			// is broadcast as an Add to all clients, so the newcomer learns the full roster and
			// existing clients learn the newcomer.
			Cyrotor.Unity.Messaging.Message connectionResponseMessage = new GameServerInitiateConnectionResponseMessage(this.GameInProgress);
			MessageBox.SendMessage(ref connectionResponseMessage, new SteamID[]
			{
				steamIDRemote
			});
			foreach (GameClientConnection connectedClient in GameClientConnections.Values)
			{
				Cyrotor.Unity.Messaging.Message playerUpdateMessage = new GameServerPlayerUpdateMessage(connectedClient.SteamIDRemote, connectedClient.GameClientState, GameServerPlayerUpdateMessage.PlayerAction.Add);
				this.SendMessageToClients(ref playerUpdateMessage);
			}
			break;
		}
		case 2010:
		{
			GameClientAuthTicketMessage gameClientAuthTicketMessage = message as GameClientAuthTicketMessage;
			Assert(gameClientAuthTicketMessage != null, "Invalid message type. Expected GameClientAuthTicketMessage.", new object[0]);
			Log("[Auth] Received auth ticket from 0x{0:x}, with length: {1}.", new object[]
			{
				(ulong)steamIDRemote,
				gameClientAuthTicketMessage.Length
			});
			SteamGameServer steamGameServer = SteamAPI.SteamGameServer;
			byte[] ticket = gameClientAuthTicketMessage.Ticket;
			// The ticket is handed to the Steam game server for the sender's ID. The listed
			// failure results are only logged here and leave the connection state unchanged; any
			// other result throws.
			EBeginAuthSessionResult eBeginAuthSessionResult = steamGameServer.BeginAuthSession(ref ticket, gameClientAuthTicketMessage.Length, (ulong)steamIDRemote);
			switch (eBeginAuthSessionResult)
			{
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultOK:
				Log("[Auth] BeginAuthSession succeeded for member 0x{0:x}.", new object[]
				{
					(ulong)steamIDRemote
				});
				break;
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidTicket:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultDuplicateRequest:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultInvalidVersion:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultGameMismatch:
			case EBeginAuthSessionResult.k_EBeginAuthSessionResultExpiredTicket:
				LogError("[Auth]  BeginAuthSession failed with error: 0x{0:x4}, for member 0x{1:x}.", new object[]
				{
					(int)eBeginAuthSessionResult,
					(ulong)steamIDRemote
				});
				break;
			default:
				throw new ArgumentOutOfRangeException(eBeginAuthSessionResult.ToString());
			}
			break;
		}
		case 2101:
			// Posted orders are not handled here; ProcessOrders takes them later in arrival order.
			this.PendingOrders.Enqueue(message as GameClientPostOrderMessage);
			break;
		case 2102:
			// Only the host's acknowledgment completes the in-flight order, raises its ticket as
			// Processed and lets ProcessOrders pick the next one. For any known sender, the serial
			// it acknowledged is also recorded.
			if (steamIDRemote == this.SteamIDUser)
			{
				this.OnTicketRaised(this.PendingOrder.TicketNumber, PostOrderResponse.Processed, this.PendingOrder);
				this.PendingOrder = null;
			}
			GameClientConnection acknowledgingConnection;
			if (GameClientConnections.TryGetValue((ulong)steamIDRemote, out acknowledgingConnection))
			{
				GameClientPostOrderResponseMessage gameClientPostOrderResponseMessage = message as GameClientPostOrderResponseMessage;
				acknowledgingConnection.LastAcknowledgedOrderSerial = gameClientPostOrderResponseMessage.OrderSerial;
			}
			break;
		case 2301:
		{
			Log("Download game request received from 0x{0:x}.", new object[]
			{
				(ulong)steamIDRemote
			});
			GameClientDownloadGameMessage gameClientDownloadGameMessage = message as GameClientDownloadGameMessage;
			if (gameClientDownloadGameMessage == null)
			{
				break;
			}
			// Only InitialGameState and OnUserRequest do work; LastAutoSave and Victory are
			// accepted and ignored, and an unknown save type throws.
			switch (gameClientDownloadGameMessage.RequestedSaveType)
			{
			case GameClientDownloadGameMessage.SaveType.InitialGameState:
			{
				GameClientConnection downloadingConnection;
				// Both the received and acknowledged flags are set together and a response goes
				// back. A sender without a connection entry gets no reply.
				if (GameClientConnections.TryGetValue((ulong)steamIDRemote, out downloadingConnection))
				{
					downloadingConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestReceived;
					downloadingConnection.GameClientConnectionFlags |= GameClientConnectionFlags.DownloadGameRequestAcknowledged;
					Cyrotor.Unity.Messaging.Message downloadResponseMessage = new GameServerDownloadGameResponseMessage();
					MessageBox.SendMessage(ref downloadResponseMessage, new SteamID[]
					{
						steamIDRemote
					});
					Log("Download game request received from 0x{0:x}, and acknowledged.", new object[]
					{
						(ulong)steamIDRemote
					});
				}
				break;
			}
			case GameClientDownloadGameMessage.SaveType.LastAutoSave:
				break;
			case GameClientDownloadGameMessage.SaveType.OnUserRequest:
				// The save runs as a coroutine that Update advances one step per frame, behind any
				// saves already queued.
				this.saveGameCoroutineQueue.Enqueue(Coroutine.StartCoroutine(this.SaveGameOnUserDemandAsync(gameClientDownloadGameMessage.Title, steamIDRemote), null));
				break;
			case GameClientDownloadGameMessage.SaveType.Victory:
				break;
			default:
				throw new ArgumentOutOfRangeException("SaveType");
			}
			break;
		}
		case 2901:
			this.ProcessClientDiagnosticsInfoMessage(message as GameClientDiagnosticsInfoMessage, steamIDRemote);
			break;
		case 2902:
		{
			GameClientDownloadDumpResponseMessage gameClientDownloadDumpResponseMessage = message as GameClientDownloadDumpResponseMessage;
			if (gameClientDownloadDumpResponseMessage != null)
			{
				Network.Log("Dump download response received: '{0}'.", new object[]
				{
					gameClientDownloadDumpResponseMessage.Filename
				});
				this.SaveUserDump(gameClientDownloadDumpResponseMessage.Filename, gameClientDownloadDumpResponseMessage.UncompressedLength, gameClientDownloadDumpResponseMessage.Buffer);
			}
			break;
		}
		case 2903:
		{
			GameClientDownloadDumpFailureMessage gameClientDownloadDumpFailureMessage = message as GameClientDownloadDumpFailureMessage;
			if (gameClientDownloadDumpFailureMessage != null)
			{
				Network.Log("Dump download failure received: '{0}'.", new object[]
				{
					gameClientDownloadDumpFailureMessage.ID
				});
				// A failed dump still counts as one fewer outstanding file, and it is reported
				// with null so gathering can finish.
				this.dumpFilesToGather--;
				this.OnUserDumpSaved(null);
			}
			break;
		}
		case (int)GameClientMessageID.Chat:
			this.ProcessClientChatMessage(message as GameClientChatMessage, steamIDRemote);
			break;
		case 2103:
		{
			GameClientConnection stateChangedConnection;
			// Senders without a connection entry are ignored. The client state is an
			// assembly-qualified type name, stored on the connection and broadcast with the same
			// Add action used for joins.
			if (GameClientConnections.TryGetValue((ulong)steamIDRemote, out stateChangedConnection))
			{
				string assemblyQualifiedName = ((GameClientStateMessage)message).AssemblyQualifiedName;
				Assert(!string.IsNullOrEmpty(assemblyQualifiedName));
				stateChangedConnection.GameClientState = assemblyQualifiedName;
				Cyrotor.Unity.Messaging.Message stateUpdateMessage = new GameServerPlayerUpdateMessage(steamIDRemote, assemblyQualifiedName, GameServerPlayerUpdateMessage.PlayerAction.Add);
				this.SendMessageToClients(ref stateUpdateMessage);
				if (this.OnGameClientStateChange != null)
				{
					this.OnGameClientStateChange(this, new ServerGameClientStateChangeEventArgs(stateChangedConnection));
				}
			}
			break;
		}
		case 2002:
			Log("User '{0}' has left the game.", new object[]
			{
				steamIDRemote.ToString()
			});
			// A leaving client is removed with the ClientLeft reason.
			this.RemoveUserFromServer(steamIDRemote, GameDisconnectionReason.ClientLeft);
			break;
		}
	}

	protected override void ProcessOrders()
	{
		// While processing is halted, nothing runs unless a single step was requested. That
		// request is consumed so only one call proceeds.
		if (this.DebugHaltOrderProcessing)
		{
			if (!this.DebugProcessSingleOrder)
			{
				return;
			}
			this.DebugProcessSingleOrder = false;
		}
		OrderPolicy orderPolicy = OrderPolicy.Unset;
		// New orders are taken only when none awaits acknowledgment. The loop keeps dequeuing
		// until one order is accepted and broadcast, so at most one order is in flight.
		if (this.PendingOrder == null)
		{
			while (this.PendingOrders.Count > 0)
			{
				GameClientPostOrderMessage gameClientPostOrderMessage = this.PendingOrders.Dequeue();
				Cyrotor.Unity.Game.Orders.Order order = gameClientPostOrderMessage.Order;
				// A message with no order is dropped without any response.
				if (order != null)
				{
					PostOrderResponse postOrderResponse = default(PostOrderResponse);
					GameServerState gameServerState = FiniteStateMachine.CurrentState as GameServerState;
					// The policy is looked up by the order and the type name of the current server
					// state. If the service is gone or nothing resolves, the response keeps its
					// default and no policy branch runs.
					if (this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target.TryResolveOrderPolicy(order, (StaticString)gameServerState.GetType().ToString(), OrderPolicyChainType.Order, out orderPolicy))
					{
						// Continue and Log let the order through. Drop and Reject both mark it
						// Rejected with a warning. Unset logs an error but lets it through, and
						// Queue or any other value throws.
						OrderPolicy resolvedOrderPolicy = orderPolicy;
						if (resolvedOrderPolicy != OrderPolicy.Continue)
						{
							if (resolvedOrderPolicy != OrderPolicy.Drop)
							{
								if (resolvedOrderPolicy != OrderPolicy.Log)
								{
									if (resolvedOrderPolicy != OrderPolicy.Reject)
									{
										if (resolvedOrderPolicy == OrderPolicy.Unset)
										{
											Diagnostics.LogError("OrderPolicy.Unset for order '{0}' @ '{1}'.", new object[]
											{
												gameClientPostOrderMessage.Order.GetType(),
												gameServerState.GetType().ToString()
											});
										}
										else if (resolvedOrderPolicy == OrderPolicy.Queue)
										{
											throw new NotImplementedException("OrderPolicy.Queue");
										}
										else
										{
											throw new ArgumentOutOfRangeException();
										}
									}
									else
									{
										Diagnostics.LogWarning("OrderPolicy.Reject for order '{0}' @ '{1}'.", new object[]
										{
											order.GetType(),
											gameServerState.GetType().ToString()
										});
										postOrderResponse = PostOrderResponse.Rejected;
									}
								}
								else
								{
									Diagnostics.Log("[OrderPolicy.Log] Process '{0}' @ '{1}'.", new object[]
									{
										gameClientPostOrderMessage.Order.GetType(),
										gameServerState.GetType().ToString()
									});
								}
							}
							else
							{
								Diagnostics.LogWarning("OrderPolicy.Drop for order '{0}' @ '{1}'.", new object[]
								{
									order.GetType(),
									gameServerState.GetType().ToString()
								});
								postOrderResponse = PostOrderResponse.Rejected;
							}
						}
					}
					bool flag = true;
					if (flag && postOrderResponse != PostOrderResponse.Rejected)
					{
						bool preprocessSucceeded = true;
						// Orders of the Order type are preprocessed by the empire at their
						// EmpireIndex, and an exception there counts as failure. Other types use a
						// processor registered by type, and with none registered the order passes.
						if (order is Order)
						{
							Empire empire = this.Game.Empires[((Order)order).EmpireIndex];
							try
							{
								preprocessSucceeded = empire.PreprocessOrder(order);
							}
							catch (Exception ex)
							{
								Diagnostics.LogException(Diagnostics.Flags.Game, ex);
								preprocessSucceeded = false;
							}
						}
						else
						{
							OrderProcessorInfo orderProcessorInfo;
							if (this.orderProcessorInfoByType.TryGetValue(order.GetType(), out orderProcessorInfo))
							{
								preprocessSucceeded = orderProcessorInfo.Preprocess(order);
							}
						}
						if (preprocessSucceeded)
						{
							// The accepted order takes the current serial and the field advances,
							// for example serial 7 is assigned and the next order gets 8. The
							// broadcast ends the loop, and its ticket is answered only when the
							// host acknowledges it.
							this.PendingOrder = order;
							this.PendingOrder.Serial = this.nextPendingOrderSerial++;
							Cyrotor.Unity.Messaging.Message postOrderMessage = new GameServerPostOrderMessage(this.PendingOrder);
							this.SendMessageToClients(ref postOrderMessage, true);
							break;
						}
						else
						{
							postOrderResponse = PostOrderResponse.PreprocessError;
						}
					}
					else
					{
						postOrderResponse = PostOrderResponse.Rejected;
					}
					// Rejected or failed orders are answered only if they carry a nonzero ticket.
					// The response is broadcast and the ticket raised locally, and then the loop
					// moves on to the next queued order.
					if (order.TicketNumber != 0uL)
					{
						Cyrotor.Unity.Messaging.Message postOrderResponseMessage = new GameServerPostOrderResponseMessage(order, postOrderResponse);
						this.SendMessageToClients(ref postOrderResponseMessage, true);
						this.OnTicketRaised(order.TicketNumber, postOrderResponse, order);
					}
				}
			}
		}
	}
}
