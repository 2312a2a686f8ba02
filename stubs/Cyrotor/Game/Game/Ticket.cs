// Stand-in for the framework's order ticket: follows one posted order until its response is raised.
namespace Cyrotor.Unity.Game
{
	using Cyrotor.Unity.Game.Orders;

	public class Ticket
	{
		public Ticket(Orders.Order order)
		{
			this.Order = order;
		}

		public bool IsRaised { get; private set; }

		public Orders.Order Order { get; private set; }

		public PostOrderResponse PostOrderResponse { get; private set; }

		public void Raise(PostOrderResponse postOrderResponse)
		{
			this.PostOrderResponse = postOrderResponse;
			this.IsRaised = true;
		}
	}
}
