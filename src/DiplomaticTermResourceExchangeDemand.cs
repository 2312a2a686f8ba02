using Cyrotor;

/// <summary>
/// The term by which an empire demands an amount of a resource from the other empire.
/// </summary>
public class DiplomaticTermResourceExchangeDemand : DiplomaticTerm
{
	public DiplomaticTermResourceExchangeDemand(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application, StaticString resourceName, float amount) : base(empireWhichProposes, empireWhichReceives, application)
	{
		this.ResourceName = resourceName;
		this.Amount = amount;
	}

	public StaticString ResourceName { get; private set; }

	public float Amount { get; set; }

	// The receiving empire gives when the term asks (receiver only); otherwise the proposing one gives.
	public override void FillApplicationOrders(System.Collections.Generic.Queue<Cyrotor.Unity.Game.Orders.Order> orders)
	{
		Empire giver = (this.Application == DiplomaticTerm.ApplicationMethod.ReceiverOnly) ? this.EmpireWhichReceives : this.EmpireWhichProposes;
		Empire taker = (giver == this.EmpireWhichProposes) ? this.EmpireWhichReceives : this.EmpireWhichProposes;
		orders.Enqueue(new OrderTransferResource(giver.Index, this.ResourceName, -this.Amount));
		orders.Enqueue(new OrderTransferResource(taker.Index, this.ResourceName, this.Amount));
	}
}
