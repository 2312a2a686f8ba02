/// <summary>
/// The term by which the proposing empire declares war on the receiving one.
/// </summary>
public class DiplomaticTermDeclareWar : DiplomaticTerm
{
	public DiplomaticTermDeclareWar(Empire empireWhichProposes, Empire empireWhichReceives, DiplomaticTerm.ApplicationMethod application) : base(empireWhichProposes, empireWhichReceives, application)
	{
		this.PropositionMethod = DiplomaticContract.PropositionMethod.Declaration;
	}

	public override void FillApplicationOrders(System.Collections.Generic.Queue<Cyrotor.Unity.Game.Orders.Order> orders)
	{
		orders.Enqueue(new OrderChangeDiplomaticRelationState(this.EmpireWhichProposes.Index, this.EmpireWhichReceives.Index, DiplomaticRelationState.Names.Major.War, true));
	}
}
