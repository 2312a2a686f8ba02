using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that founded a trading company.
/// </summary>
public class EventTradingCompanyCreated : EmpireEvent
{
	public EventTradingCompanyCreated(Empire empire, TradingCompany tradingCompany)
		: base(empire)
	{
		this.TradingCompany = tradingCompany;
	}

	public TradingCompany TradingCompany { get; private set; }
}
