/*
 * A repository service for ground battles. It can be enumerated, counted, cleared of finished
 * battles, looked up by GUID or node position, and dumped. It raises one event when the repository
 * changes and another when it is cleared.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IGroundBattleRepositoryService : IService, IRepositoryService<GroundBattle>, IDumpable, IEnumerable<GroundBattle>, System.Collections.IEnumerable
{
	event EventHandler<GroundBattleRepositoryChangeEventArgs> GroundBattleRepositoryChange;

	event EventHandler<EventArgs> GroundBattleRepositoryCleared;

	int GroundBattlesCount
	{
		get;
	}

	IEnumerable<GroundBattle> GroundBattles
	{
		get;
	}

	void ClearFinishedGroundBattles();

	bool TryGetValue(GameEntityGUID guid, out GroundBattle groundBattle);

	GroundBattle GetGroundBattleOnNode(NodePosition nodePosition);
}
