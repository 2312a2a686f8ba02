using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a trading company subsidiary that was destroyed.
/// </summary>
public class EventTradingSubsidiaryDestroyed : EmpireEvent
{
	public EventTradingSubsidiaryDestroyed(TradingCompanyStructure structure)
		: base(structure.GetOwnerEmpire())
	{
		this.TradingCompanyStructure = structure;
	}

	public TradingCompanyStructure TradingCompanyStructure { get; private set; }
}
