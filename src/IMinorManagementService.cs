using Cyrotor.Unity.Framework;

/// <summary>
/// Keeps the minor empires of the game, their fleet missions and the fleets waiting to change owner.
/// </summary>
public interface IMinorManagementService : IService
{
	void RegisterMinorEmpire(MinorEmpire minorEmpire);

	void UnregisterMinorEmpire(MinorEmpire minorEmpire);

	void AddFleetPendingTransfer(MinorEmpire.FleetPendingTransfer transfer);

	MinorFleetMissionData PickMission(MinorEmpire minorEmpire);
}
