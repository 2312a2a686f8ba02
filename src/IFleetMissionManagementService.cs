/*
 * Works by GUID only. A fleet can be unassigned with or without naming the mission,
 * GetFleetMission finds its current one, and assign and unassign both return a bool.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// Assigns fleets to fleet missions.
/// </summary>
public interface IFleetMissionManagementService : IService
{
	bool AssignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID);

	FleetMission GetFleetMission(GameEntityGUID fleetGUID);

	bool UnassignFleet(GameEntityGUID fleetGUID);

	bool UnassignFleet(GameEntityGUID fleetGUID, GameEntityGUID fleetMissionGUID);
}
