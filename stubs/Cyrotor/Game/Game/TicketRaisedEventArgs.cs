// Stand-in for the framework's order ticket notification: the order and the response it got.
namespace Cyrotor.Unity.Game
{
	using System;
	using Cyrotor.Unity.Game.Orders;

	public class TicketRaisedEventArgs : EventArgs
	{
		public TicketRaisedEventArgs(Orders.Order order, PostOrderResponse result)
		{
			this.Order = order;
			this.Result = result;
		}

		public Orders.Order Order { get; private set; }

		public PostOrderResponse Response
		{
			get
			{
				return this.Result;
			}
		}

		public PostOrderResponse Result { get; private set; }
	}
}
