/*
 * A service contract for guardians: a readiness flag, a global count adjusted by addedCount, a war
 * check per empire and diplomacy descriptor updates.
 */
using Cyrotor.Unity.Framework;

public interface IGuardiansService : IService
{
	bool IsReady
	{
		get;
	}

	void UpdateGlobalGuardianCount(int addedCount);

	bool IsAtWarWithGuardians(MajorEmpire empire);

	void UpdateGuardiansDiplomacyDescriptors(MajorEmpire empire);

	void UpdatePopulationDiplomacyDescriptor(Population population, bool isAtWar);
}
