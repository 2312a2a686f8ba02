/// <summary>
/// Selects which empires' events a decorator listens to. With AllEmpires,
/// QuestExecutionTreeDecorator_EmpireEvent passes on events from any empire. None, the default
/// value 0, limits it to the quest's participants.
/// </summary>
public enum QuestInitiatorFilter
{
	None,
	AllEmpires
}
