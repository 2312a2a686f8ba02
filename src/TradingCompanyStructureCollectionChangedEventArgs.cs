/*
 * Event data for a structure added to or removed from a trading company. It uses the standard
 * CollectionChangeAction, which also has Refresh, and all three values are fixed at construction.
 */
using System;
using System.ComponentModel;

public class TradingCompanyStructureCollectionChangedEventArgs : EventArgs
{
	public TradingCompanyStructureCollectionChangedEventArgs(TradingCompany tradingCompany, TradingCompanyStructure tradingCompanyStructure, CollectionChangeAction action)
	{
		this.TradingCompany = tradingCompany;
		this.TradingCompanyStructure = tradingCompanyStructure;
		this.Action = action;
	}

	public TradingCompany TradingCompany { get; private set; }

	public TradingCompanyStructure TradingCompanyStructure { get; private set; }

	public CollectionChangeAction Action { get; private set; }
}
