using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a trading company subsidiary it lost.
/// </summary>
public class EventTradingSubsidiaryLost : EmpireEvent
{
	public EventTradingSubsidiaryLost(TradingCompanyStructure structure)
		: base(structure.GetOwnerEmpire())
	{
		this.TradingCompanyStructure = structure;
	}

	public TradingCompanyStructure TradingCompanyStructure { get; private set; }
}
