/*
 * Service holding trading companies and raising an event when the repository changes. It counts
 * the subsidiaries still available to an empire and yields the next company definition name for an
 * empire index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ITradingCompanyRepositoryService : IService, IRepositoryService<TradingCompany>, IEnumerable<TradingCompany>, IEnumerable
{
	event EventHandler<TradingCompanyRepositoryChangeEventArgs> TradingCompanyRepositoryChange;

	int GetAvailableNumberOfTradingCompanySubsidiaries(Empire empire);

	bool TryGetNextTradingCompanyDefinitionName(int empireIndex, out StaticString tradingCompanyDefinition);
}
