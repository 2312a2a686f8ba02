using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a trading company headquarters that was destroyed.
/// </summary>
public class EventTradingHeadquarterDestroyed : EmpireEvent
{
	public EventTradingHeadquarterDestroyed(TradingCompanyStructure structure)
		: base(structure.GetOwnerEmpire())
	{
		this.TradingCompanyStructure = structure;
	}

	public TradingCompanyStructure TradingCompanyStructure { get; private set; }
}
