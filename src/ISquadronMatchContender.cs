/// <summary>
/// An encounter entity that counts its targeters and reports its delay before becoming available,
/// measured from a given time.
/// </summary>
public interface ISquadronMatchContender : IBattleSimulationEntity, IEncounterEntity, IEncounterEntityGroup
{
	double GetDelayBeforeBeingAvailable(double currentTime);

	void AddTargeters(int targetersCount);

	void RemoveTargeters(int targetersCount);
}
