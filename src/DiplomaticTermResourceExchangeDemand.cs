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
}
