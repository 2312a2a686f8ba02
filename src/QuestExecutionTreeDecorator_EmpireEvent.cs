using Cyrotor.Unity.Event;

/// <summary>
/// A decorator on an event that concerns an empire.
/// </summary>
public abstract class QuestExecutionTreeDecorator_EmpireEvent<T> : QuestExecutionTreeDecorator<T> where T : GameEvent
{
	protected QuestExecutionTreeDecorator_EmpireEvent()
	{
	}
}
