using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a trading company headquarters it lost.
/// </summary>
public class EventTradingHeadquarterLost : EmpireEvent
{
	public EventTradingHeadquarterLost(TradingCompanyStructure structure)
		: base(structure.GetOwnerEmpire())
	{
		this.TradingCompanyStructure = structure;
	}

	public TradingCompanyStructure TradingCompanyStructure { get; private set; }
}
