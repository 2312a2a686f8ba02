/// <summary>
/// The term by which two empires form an alliance.
/// </summary>
public class DiplomaticTermAlliance : DiplomaticTerm
{
	public DiplomaticTermAlliance(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application) : base(empireWhichProposes, empireWhichReceives, application)
	{
	}

	/// <summary>
	/// Signing queues two orders in this order: first the relation between the two empires is set
	/// to Alliance, then an alliance holding both empires is created.
	/// </summary>
	public override void FillApplicationOrders(System.Collections.Generic.Queue<Cyrotor.Unity.Game.Orders.Order> orders)
	{
		orders.Enqueue(new OrderChangeDiplomaticRelationState(this.EmpireWhichProposes.Index, this.EmpireWhichReceives.Index, DiplomaticRelationState.Names.Major.Alliance, true));
		// The alliance order is issued by the proposing empire, which is also listed first,
		// followed by the receiver.
		OrderCreateAlliance order = new OrderCreateAlliance(this.EmpireWhichProposes.Index);
		order.EmpireIndices = new int[]
		{
			this.EmpireWhichProposes.Index,
			this.EmpireWhichReceives.Index
		};
		orders.Enqueue(order);
	}
}
