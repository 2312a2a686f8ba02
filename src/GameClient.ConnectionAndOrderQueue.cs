/*
 * Sends client messages to the server and drives the client's connection, authentication, teardown
 * and inbound order execution. Outgoing post-order messages and dequeued incoming orders both pass
 * through the order policy service, keyed by the current state machine state's type name, which
 * can refuse, drop, log or let them through. Connect and Authentify advance
 * GameClientConnectionState, so Authentify only acts after the state reaches ConnectedToServer.
 * ProcessOrders runs one order coroutine at a time, held in orderProcessing, and the per-frame
 * update calls it repeatedly up to a fixed tick budget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Steam;

public partial class GameClient : GameInterface, IGameClient
{
	/// <summary>
	/// Applies the outbound order policy to post-order messages, then sends anything not refused or
	/// dropped to the single server ID, and only when a server ID and message box exist.
	/// </summary>
	public override void SendMessageToServer(ref Cyrotor.Unity.Messaging.Message message)
	{
		// Messages with this ID are cast to GameClientPostOrderMessage; all other messages skip
		// the policy check entirely.
		if (message.ID == 2101)
		{
			GameClientPostOrderMessage gameClientPostOrderMessage = message as GameClientPostOrderMessage;
			// The four listed modes share one path, and any other session mode throws.
			switch (this.Session.SessionMode)
			{
			case SessionMode.Single:
			case SessionMode.Host:
			case SessionMode.Standalone:
			case SessionMode.Client:
			{
				GameClientState gameClientState = base.FiniteStateMachine.CurrentState as GameClientState;
				OrderPolicy x;
				// If the service is gone or no policy resolves, the order is sent unchanged.
				if (this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target.TryResolveOrderPolicy(gameClientPostOrderMessage.Order, gameClientState.GetType().ToString(), OrderPolicyChainType.Outbound, out x))
				{
					OrderPolicy orderPolicy = x;
					switch (orderPolicy)
					{
					case OrderPolicy.Accept:
						break;
					// Reject answers the order's ticket locally as Refused and returns before
					// anything is sent.
					case OrderPolicy.Reject:
						Diagnostics.LogWarning("OrderPolicy.Reject for order '{0}' @ '{1}'.", new object[]
						{
							gameClientPostOrderMessage.Order.GetType(),
							gameClientState.GetType().ToString()
						});
						this.OnTicketRaised(gameClientPostOrderMessage.Order.TicketNumber, PostOrderResponse.Refused, gameClientPostOrderMessage.Order);
						return;
					case OrderPolicy.Drop:
						Diagnostics.LogWarning("OrderPolicy.Drop for order '{0}' @ '{1}'.", new object[]
						{
							gameClientPostOrderMessage.Order.GetType(),
							gameClientState.GetType().ToString()
						});
						return;
					case OrderPolicy.Queue:
						throw new NotImplementedException("OrderPolicy.Queue");
					case OrderPolicy.Log:
						Diagnostics.Log("[OrderPolicy.Log] Send '{0}' @ '{1}'.", new object[]
						{
							gameClientPostOrderMessage.Order.GetType(),
							gameClientState.GetType().ToString()
						});
						break;
					// Unset only logs an error; the message still goes out, just as with Accept.
					case OrderPolicy.Unset:
						Diagnostics.LogError("OrderPolicy.Unset for order '{0}' @ '{1}'.", new object[]
						{
							gameClientPostOrderMessage.Order.GetType(),
							gameClientState.GetType().ToString()
						});
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
				}
				break;
			}
			default:
				throw new ArgumentOutOfRangeException();
			}
		}
		bool hasServerSteamID = this.SteamIDServer != null;
		if (hasServerSteamID && this.MessageBox != null)
		{
			this.MessageBox.SendMessage(ref message, new SteamID[]
			{
				this.SteamIDServer
			});
		}
	}

	public override void UpdateMessageBoxAndProcessOrders()
	{
		base.UpdateMessageBoxAndProcessOrders();
		// Caps the work per frame: with a budget of 3, the post-decrement lets i pass at 3, 2 and
		// 1 and stop at 0, so ProcessOrders runs at most three times.
		int i = MaxOrderProcessingTicksPerFrame;
		while (this.HasPendingOrders && i-- > 0)
		{
			this.ProcessOrders();
		}
	}

	/// <summary>
	/// Chooses the server ID, then acts on the connection state; a hosting client wires its message
	/// box straight to the local server's pipe.
	/// </summary>
	internal void Connect()
	{
		// Resets to SteamID.Zero first, so a session ID that is null or invalid never leaves an
		// earlier server ID in place.
		this.SteamIDServer = SteamID.Zero;
		if (this.Session.SteamIDServer != null && this.Session.SteamIDServer.IsValid)
		{
			this.SteamIDServer = this.Session.SteamIDServer;
		}
		switch (this.GameClientConnectionState)
		{
		case GameClientConnectionState.ConnectedToServer:
			break;
		// While already connecting, each call only resends the initiate message.
		case GameClientConnectionState.ConnectingToServer:
		{
			Cyrotor.Unity.Messaging.Message message = new GameClientInitiateConnectionMessage();
			this.SendMessageToServer(ref message);
			break;
		}
		case GameClientConnectionState.ConnectingToServerRetry:
		case GameClientConnectionState.DisconnectedFromServer:
		case GameClientConnectionState.ConnectionToServerHasFailed:
		case GameClientConnectionState.ConnectionToServerHasTimedOut:
		{
			// When hosting, the client's own user ID serves as the server ID.
			if (this.Session.IsHosting)
			{
				this.SteamIDServer = this.SteamIDUser;
				GameServer gameServer = this.Session.GameServer as GameServer;
				if (gameServer == null)
				{
					Diagnostics.LogError("The game server is null.");
					this.GameClientConnectionState = GameClientConnectionState.ConnectionToServerHasFailed;
					break;
				}
				if (gameServer.MessageBox == null)
				{
					// Retry is one of this block's own states, so a later Connect call repeats the
					// attempt once the local server has a message box.
					this.GameClientConnectionState = GameClientConnectionState.ConnectingToServerRetry;
					break;
				}
				this.MessageBox.Connect(this.SteamIDUser, gameServer.MessageBox.MessagePipe);
			}
			Cyrotor.Unity.Messaging.Message message2 = new GameClientInitiateConnectionMessage();
			this.SendMessageToServer(ref message2);
			this.GameClientConnectionState = GameClientConnectionState.ConnectingToServer;
			break;
		}
		default:
			throw new ArgumentOutOfRangeException(this.GameClientConnectionState.ToString());
		}
	}

	/// <summary>
	/// Valid only in ConnectedToServer: it requests a session ticket into a 1024-byte buffer and
	/// sends the buffer with the length Steam reported. It then moves the state to
	/// AuthenticatingToServer and keeps the ticket handle. States not listed here, such as
	/// ConnectingToServerRetry, throw.
	/// </summary>
	internal void Authentify()
	{
		switch (this.GameClientConnectionState)
		{
		case GameClientConnectionState.ConnectedToServer:
		{
			byte[] array = new byte[1024];
			uint nTicketLength = 0u;
			uint authSessionTicket = SteamAPI.SteamUser.GetAuthSessionTicket(ref array, (uint)array.Length, out nTicketLength);
			Diagnostics.Log("[Auth] TicketHandle={1}, TicketLength = {0}", new object[]
			{
				nTicketLength,
				authSessionTicket
			});
			Cyrotor.Unity.Messaging.Message message = new GameClientAuthTicketMessage(array, nTicketLength);
			this.SendMessageToServer(ref message);
			this.GameClientConnectionState = GameClientConnectionState.AuthenticatingToServer;
			this.authTicketHandle = authSessionTicket;
			break;
		}
		case GameClientConnectionState.ConnectingToServer:
		case GameClientConnectionState.ConnectionToServerHasFailed:
		case GameClientConnectionState.ConnectionToServerHasTimedOut:
		case GameClientConnectionState.AuthenticatingToServer:
		case GameClientConnectionState.AuthenticatedToServer:
		case GameClientConnectionState.AuthenticationHasFailed:
		case GameClientConnectionState.DisconnectedFromServer:
			// These states are logged as errors and left unchanged.
			LogError("[Auth]  Wrong state to authentify.", new object[0]);
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
	}

	protected override void Dispose(bool disposing)
	{
		// The disposed flag makes teardown run once, while base.Dispose is still called every
		// time.
		bool isNotDisposed = !this.disposed;
		if (isNotDisposed)
		{
			bool isDisposing = disposing;
			if (isDisposing)
			{
				// Disconnects first, then unhooks the P2P, end-turn and lobby handlers, so no
				// event reaches a client that is being torn down.
				this.Disconnect(GameDisconnectionReason.ClientLeft, 0, null, null);
				bool hasClientService = this.clientService != null && this.clientService.IsAlive;
				if (hasClientService)
				{
					this.clientService.Target.ClientP2PSessionRequest -= this.ISteamClientService_P2PSessionRequest;
					this.clientService.Target.ClientP2PSessionConnectFail -= this.ISteamClientService_P2PSessionConnectFail;
					this.clientService = null;
				}
				bool hasEndTurnService = this.endTurnService != null && this.endTurnService.IsAlive;
				if (hasEndTurnService)
				{
					this.endTurnService.Target.EndTurnValidated -= this.EndTurnService_EndTurnValidated;
					this.endTurnService.Target.UnregisterCanExecuteValidator(new Func<bool>(this.CanExecuteEndTurn));
					this.endTurnService = null;
				}
				bool hasSession = this.Session != null;
				if (hasSession)
				{
					this.Session.LobbyDataChange -= this.Session_LobbyDatachange;
				}
				IGameService service = Services.GetService<IGameService>();
				bool hasGameService = service != null;
				if (hasGameService)
				{
					service.ReleaseGame();
				}
				this.PayerRepository = null;
			}
			this.disposed = true;
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Each call either starts a new order, if none is running, or advances the running one. It
	/// then clears orderProcessing once the order finishes or throws.
	/// </summary>
	protected override void ProcessOrders()
	{
		if (this.orderProcessing == null)
		{
			bool hasQueuedOrder = this.orderQueue.Count > 0;
			if (hasQueuedOrder)
			{
				Cyrotor.Unity.Game.Orders.Order order = this.orderQueue.Dequeue();
				Game.AssertNotNull(order);
				Game.AssertNotNull(this);
				// Saved so the response sent after an exception can name this order's serial.
				this.lastOrderSerial = order.Serial;
				GameClientState gameClientState = base.FiniteStateMachine.CurrentState as GameClientState;
				OrderPolicy x;
				// An order dequeued when no policy resolves starts no coroutine and is not seen
				// again.
				if (this.OrderPolicyService.IsAlive && this.OrderPolicyService.Target.TryResolveOrderPolicy(order, gameClientState.GetType().ToString(), OrderPolicyChainType.Inbound, out x))
				{
					OrderPolicy orderPolicy = x;
					switch (orderPolicy)
					{
					case OrderPolicy.Accept:
						this.orderProcessing = Coroutine.StartCoroutine(this.ProcessOrder(order), null);
						break;
					case OrderPolicy.Reject:
						Diagnostics.LogWarning("OrderPolicy.Reject for order '{0}' @ '{1}'.", new object[]
						{
							order.GetType(),
							gameClientState.GetType().ToString()
						});
						this.OnTicketRaised(order.TicketNumber, PostOrderResponse.Refused, order);
						break;
					case OrderPolicy.Drop:
						break;
					case OrderPolicy.Queue:
						throw new NotImplementedException("OrderPolicy.Queue");
					// Log runs the order exactly like Accept and also writes a log line.
					case OrderPolicy.Log:
						this.orderProcessing = Coroutine.StartCoroutine(this.ProcessOrder(order), null);
						Diagnostics.Log("[OrderPolicy.Log] Process '{0}' @ '{1}'.", new object[]
						{
							order.GetType(),
							gameClientState.GetType().ToString()
						});
						break;
					case OrderPolicy.Unset:
						Diagnostics.LogError("OrderPolicy.Unset for order '{0}' @ '{1}'.", new object[]
						{
							order.GetType(),
							gameClientState.GetType().ToString()
						});
						break;
					default:
						throw new ArgumentOutOfRangeException();
					}
				}
			}
		}
		else
		{
			// Advances the running coroutine; a coroutine started by this call is first advanced
			// on a later call.
			this.orderProcessing.Run();
		}
		bool isProcessingOrder = this.orderProcessing != null;
		if (isProcessingOrder)
		{
			bool hasOrderException = this.orderProcessing.LastException != null;
			if (hasOrderException)
			{
				Diagnostics.LogError("The order processing has raised an exception. Exception: {0}.", new object[]
				{
					this.orderProcessing.LastException.ToString()
				});
				// On failure the server still receives a response carrying the order's serial, and
				// clearing orderProcessing lets the next queued order start.
				Cyrotor.Unity.Messaging.Message aknowledge = new GameClientPostOrderResponseMessage(this.lastOrderSerial);
				this.SendMessageToServer(ref aknowledge);
				this.orderProcessing = null;
			}
			else
			{
				bool isFinished = this.orderProcessing.IsFinished;
				if (isFinished)
				{
					this.orderProcessing = null;
				}
			}
		}
	}
}
