/*
 * Event data pairing a trading company with whether it was added to or removed from a collection;
 * both are fixed at construction.
 */
using System;

public class TradingCompanyCollectionChangeEventArgs : EventArgs
{
	public TradingCompanyCollectionChangeEventArgs(TradingCompanyCollectionChangeAction action, TradingCompany tradingCompany)
	{
		this.Action = action;
		this.TradingCompany = tradingCompany;
	}

	public TradingCompanyCollectionChangeAction Action { get; private set; }

	public TradingCompany TradingCompany { get; private set; }
}
