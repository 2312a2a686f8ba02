/*
 * Carries the action (add or remove) and the affected trading company to
 * TradingCompanyRepositoryChange handlers; both values are set only by the constructor.
 */
using System;

public class TradingCompanyRepositoryChangeEventArgs : EventArgs
{
	public TradingCompanyRepositoryChangeEventArgs(TradingCompanyRepositoryChangeAction action, TradingCompany tradingCompany)
	{
		this.Action = action;
		this.TradingCompany = tradingCompany;
	}

	public TradingCompanyRepositoryChangeAction Action { get; private set; }

	public TradingCompany TradingCompany { get; private set; }
}
