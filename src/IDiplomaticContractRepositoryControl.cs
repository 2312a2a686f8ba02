/// <summary>
/// The writing side of the diplomatic contract repository, used by the order processors.
/// </summary>
public interface IDiplomaticContractRepositoryControl
{
	void Register(DiplomaticContract diplomaticContract);

	void SetDiplomaticContractState(DiplomaticContract diplomaticContract, DiplomaticContractState newState, int optionIndex);
}
