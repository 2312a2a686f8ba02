/*
 * Event data carrying the trading company that was destroyed, set once at construction.
 */
using System;

public class TradingCompanyDestroyedEventArgs : EventArgs
{
	public TradingCompanyDestroyedEventArgs(TradingCompany tradingCompany)
	{
		this.TradingCompany = tradingCompany;
	}

	public TradingCompany TradingCompany { get; private set; }
}
