using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

/// <summary>
/// Keeps the tributes empires pay each other after a forced truce, and how long each truce status lasts.
/// </summary>
public interface IDiplomaticTributeService : IService
{
	event CollectionChangeEventHandler OnTributeCollectionChange;

	void StartNewDiplomaticTribute(DiplomaticTribute diplomaticTribute);

	int GetCurrentStatusDuration(Empire empire, Empire otherEmpire);

	IEnumerable<DiplomaticTribute> EnumerateDiplomaticTributes(Func<DiplomaticTribute, bool> match);

	void ClientEndTurn();
}
