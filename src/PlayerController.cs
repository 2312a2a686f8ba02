using System;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Who posts orders for an empire: the local player, the server or the AI. Orders go through the
/// game interface the controller is bound to.
/// </summary>
public class PlayerController
{
	public PlayerController(string id, Empire empire)
	{
		this.Id = id;
		this.Empire = empire;
	}

	public string Id { get; private set; }

	public Empire Empire { get; private set; }

	public GameInterface GameInterface { get; private set; }

	public void Bind(GameInterface gameInterface)
	{
		this.GameInterface = gameInterface;
	}

	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		Ticket ticket;
		this.PostOrder(order, out ticket, null);
	}

	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler)
	{
		Ticket ticket;
		this.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	// Without a game interface the order cannot leave: its ticket is raised at once as refused.
	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, out Ticket ticket, EventHandler<TicketRaisedEventArgs> ticketRaisedEventHandler)
	{
		if (this.GameInterface == null)
		{
			ticket = new Ticket(order);
			ticket.Raise(PostOrderResponse.Refused);
			if (ticketRaisedEventHandler != null)
			{
				ticketRaisedEventHandler(this, new TicketRaisedEventArgs(order, PostOrderResponse.Refused));
			}
			return;
		}
		this.GameInterface.PostOrder(order, out ticket, ticketRaisedEventHandler);
	}

	public override string ToString()
	{
		return string.Format("{0} ({1})", this.Id, (this.Empire != null) ? this.Empire.ToString() : "no empire");
	}
}
