using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The fleet missions of the game, by GUID.
/// </summary>
public interface IFleetMissionRepositoryService : IService, IRepositoryService<FleetMission>, IEnumerable<FleetMission>
{
	FleetMission this[GameEntityGUID guid] { get; }

	void Unregister(GameEntityGUID guid);
}
