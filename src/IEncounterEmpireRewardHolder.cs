/// <summary>
/// Collects encounter rewards, then applies them for an encounter separately on client and on
/// server.
/// </summary>
public interface IEncounterEmpireRewardHolder
{
	void AddReward(EncounterEmpireReward reward);

	void ClientApplyRewards(Encounter encounter);

	void ServerApplyRewards(Encounter encounter);
}
