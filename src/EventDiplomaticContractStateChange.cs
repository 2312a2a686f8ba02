using Cyrotor.Unity.Event;

/// <summary>
/// A diplomatic contract the empire takes part in changed state.
/// </summary>
public class EventDiplomaticContractStateChange : EmpireEvent
{
	public EventDiplomaticContractStateChange(Empire empire, DiplomaticContract diplomaticContract, DiplomaticContractState previousState) : base(empire)
	{
		this.DiplomaticContract = diplomaticContract;
		this.PreviousState = previousState;
	}

	public DiplomaticContract DiplomaticContract { get; private set; }

	public DiplomaticContractState PreviousState { get; private set; }
}
