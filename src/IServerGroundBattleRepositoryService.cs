/*
 * Declares a service that stores ground battles keyed by entity GUID and lets callers enumerate
 * and count them. It can also find the battle for a given star system and drop the finished ones.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public interface IServerGroundBattleRepositoryService : IService, IRepositoryService<ServerGroundBattle>, IEnumerable<ServerGroundBattle>, IEnumerable
{
	int ServerGroundBattlesCount { get; }

	bool TryGetValue(GameEntityGUID guid, out ServerGroundBattle serverGroundBattle);

	ServerGroundBattle GetServerGroundBattleBySystemGUID(GameEntityGUID systemGUID);

	void ClearFinishedServerGroundBattles();
}
