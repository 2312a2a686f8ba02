/*
 * Event data for a diplomatic contract added to or removed from a collection, keeping the contract
 * both as the base element and as a typed property.
 */
using System.ComponentModel;

public class DiplomaticContractRepositoryChangeEventArgs : CollectionChangeEventArgs
{
	public DiplomaticContractRepositoryChangeEventArgs(CollectionChangeAction action, DiplomaticContract diplomaticContract) : base(action, diplomaticContract)
	{
		this.DiplomaticContract = diplomaticContract;
	}

	public DiplomaticContract DiplomaticContract { get; private set; }
}
