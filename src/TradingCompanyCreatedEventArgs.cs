/*
 * Event data carrying the trading company that was just created.
 */
using System;

public class TradingCompanyCreatedEventArgs : EventArgs
{
	public TradingCompanyCreatedEventArgs(TradingCompany tradingCompany)
	{
		this.TradingCompany = tradingCompany;
	}

	public TradingCompany TradingCompany { get; private set; }
}
