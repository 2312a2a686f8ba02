using System.ComponentModel;

/// <summary>
/// A term added to, removed from or refreshed in one option of a diplomatic contract.
/// </summary>
public class DiplomaticTermChange : CollectionChangeEventArgs
{
	public DiplomaticTermChange(CollectionChangeAction action, int optionIndex, DiplomaticTerm term) : base(action, term)
	{
		this.OptionIndex = optionIndex;
	}

	public int OptionIndex { get; private set; }

	public DiplomaticTerm Term
	{
		get
		{
			return this.Element as DiplomaticTerm;
		}
	}
}
