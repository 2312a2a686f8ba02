/*
 * Shared base for a game endpoint. It owns the message box, the state machine and the table of
 * pending order tickets, and it subscribes to the session and game services when they exist. Each
 * Update drains the queued messages through ProcessMessage, runs ProcessOrders, and then advances
 * the state machine, so state code sees that frame's messages. PostOrder numbers an order, files
 * its ticket and sends the order through SendMessageToServer; OnTicketRaised later settles the
 * ticket by its number. Dispose unhooks the events and clears the machine and the tickets, and
 * only its first call does anything.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Interop.Steamworks;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;

/// <summary>
/// What the game client and the game server share: the session, the message box, the state
/// machine, the game, and the tickets of the orders posted through it.
/// </summary>
public abstract class GameInterface : IGameInterface
{
	protected Dictionary<Type, OrderProcessorInfo> orderProcessorInfoByType;

	/// <summary>
	/// Pending orders keyed by ticket number, each paired with its ticket and the optional handler
	/// that OnTicketRaised calls.
	/// </summary>
	private readonly Dictionary<ulong, KeyValuePair<Ticket, EventHandler<TicketRaisedEventArgs>>> pendingTickets = new Dictionary<ulong, KeyValuePair<Ticket, EventHandler<TicketRaisedEventArgs>>>();

	/// <summary>
	/// Numbering starts at 1 and only goes up, so 0 is never issued.
	/// </summary>
	private ulong nextTicketNumber = 1uL;

	private ISessionService sessionService;

	private IGameService gameService;

	private bool disposed;

	protected GameInterface(Cyrotor.Unity.Session.Session session)
	{
		this.Session = session;
		// Without a session, the user id is the default SteamID.
		this.SteamIDUser = (session != null) ? session.SteamIDUser : default(SteamID);
		this.MessageBox = new MessageBox(null);
		this.MessageBox.LocalSteamID = this.SteamIDUser;
		this.FiniteStateMachine = new FiniteStateMachine();
		this.FiniteStateMachine.StateChange += this.FiniteStateMachine_StateChange;
		this.orderProcessorInfoByType = OrderProcessorInfo.Collect(this);
		this.sessionService = Services.GetService<ISessionService>();
		if (this.sessionService != null)
		{
			this.sessionService.SessionChange += this.Session_SessionChange;
		}
		this.gameService = Services.GetService<IGameService>();
		if (this.gameService != null)
		{
			this.gameService.GameChange += this.GameService_GameChange;
		}
	}

	public event EventHandler<FiniteStateChangeEventArgs> StateChange;

	public Cyrotor.Unity.Session.Session Session { get; private set; }

	public SteamID SteamIDUser { get; protected set; }

	public MessageBox MessageBox { get; protected set; }

	public FiniteStateMachine FiniteStateMachine { get; private set; }

	public FiniteState CurrentState
	{
		get
		{
			return this.FiniteStateMachine.CurrentState;
		}
	}

	public Game Game { get; set; }

	public void PostStateChange(Type stateType, params object[] parameters)
	{
		this.FiniteStateMachine.PostStateChange(stateType, parameters);
	}

	// One frame: messages and orders first, then the state machine.
	public virtual void Update()
	{
		this.UpdateMessageBoxAndProcessOrders();
		this.FiniteStateMachine.Update();
	}

	public virtual void UpdateMessageBoxAndProcessOrders()
	{
		IMessage message;
		SteamID sender;
		// Pops messages until the box is empty, so every message queued for this frame is handled
		// before ProcessOrders runs.
		while (this.MessageBox.TryPopMessage(out message, out sender))
		{
			this.ProcessMessage(ref message, ref sender);
		}
		this.ProcessOrders();
	}

	/// <summary>
	/// Empty here; endpoints that talk to a server override it to deliver posted orders.
	/// </summary>
	public virtual void SendMessageToServer(ref Message message)
	{
	}

	public void SendMessage(ref Message message, SteamID[] recipients)
	{
		this.MessageBox.SendMessage(ref message, recipients);
	}

	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		Ticket ticket;
		this.PostOrder(order, out ticket, null);
	}

	// The ticket is raised, and the handler called, when the order comes back processed or refused.
	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler)
	{
		ticket = new Ticket(order);
		// Example: with the counter at 1, this order gets 1 and the next gets 2. The ticket is
		// filed before the message is sent.
		order.TicketNumber = this.nextTicketNumber++;
		this.pendingTickets[order.TicketNumber] = new KeyValuePair<Ticket, EventHandler<TicketRaisedEventArgs>>(ticket, ticketRaisedEventHandler);
		Message message = new GameClientPostOrderMessage(order);
		this.SendMessageToServer(ref message);
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected void AssertNotNull(object value)
	{
		Cyrotor.Unity.Game.Game.AssertNotNull(value);
	}

	protected void AssertNotNull<T>(T value) where T : class
	{
		Cyrotor.Unity.Game.Game.AssertNotNull(value);
	}

	protected void LogWarning(string format, params object[] args)
	{
		Cyrotor.Unity.Game.Game.LogWarning(format, args);
	}

	protected void OnTicketRaised(ulong ticketNumber, PostOrderResponse response, Cyrotor.Unity.Game.Orders.Order order)
	{
		KeyValuePair<Ticket, EventHandler<TicketRaisedEventArgs>> pending;
		// An unknown or already settled number is ignored.
		if (!this.pendingTickets.TryGetValue(ticketNumber, out pending))
		{
			return;
		}
		// The entry is removed before raising, so each ticket and its handler fire at most once,
		// even if the same number comes back.
		this.pendingTickets.Remove(ticketNumber);
		pending.Key.Raise(response);
		if (pending.Value != null)
		{
			pending.Value(this, new TicketRaisedEventArgs(order, response));
		}
	}

	protected virtual void ProcessMessage(ref IMessage message, ref SteamID steamIDRemote)
	{
	}

	protected virtual void ProcessOrders()
	{
	}

	protected virtual void Session_SessionChange(object sender, SessionChangeEventArgs e)
	{
	}

	protected virtual void GameService_GameChange(object sender, GameChangeEventArgs e)
	{
	}

	protected virtual void FiniteStateMachine_StateChange(object sender, FiniteStateChangeEventArgs eventArgs)
	{
		if (this.StateChange != null)
		{
			this.StateChange(this, eventArgs);
		}
	}

	protected virtual void Dispose(bool disposing)
	{
		// Calls after the first return at once.
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			this.FiniteStateMachine.StateChange -= this.FiniteStateMachine_StateChange;
			this.FiniteStateMachine.Clear();
			if (this.sessionService != null)
			{
				this.sessionService.SessionChange -= this.Session_SessionChange;
				this.sessionService = null;
			}
			if (this.gameService != null)
			{
				this.gameService.GameChange -= this.GameService_GameChange;
				this.gameService = null;
			}
			// Tickets still pending are dropped unraised, and their handlers are never called.
			this.pendingTickets.Clear();
		}
		this.disposed = true;
	}
}
