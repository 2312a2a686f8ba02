/// <summary>
/// The changes orders make to a diplomatic contract's options and terms.
/// </summary>
public interface IDiplomaticContractManagement
{
	void ChangeOptionCount(int optionCount);

	void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange);
}
