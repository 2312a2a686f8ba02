using Cyrotor.Unity.Event;

/// <summary>
/// A decorator on an event that concerns an empire: unless it listens to all empires, the events
/// of empires that don't take part in the quest leave it running.
/// </summary>
public abstract class QuestExecutionTreeDecorator_EmpireEvent<T> : QuestExecutionTreeDecorator<T> where T : GameEvent
{
	protected QuestExecutionTreeDecorator_EmpireEvent()
	{
	}

	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		IEmpireEvent empireEvent = e as IEmpireEvent;
		if (empireEvent != null && this.QuestInitiatorFilter != QuestInitiatorFilter.AllEmpires && context.Participants != null && System.Array.IndexOf(context.Participants, empireEvent.Empire) < 0)
		{
			return QuestExecutionState.Running;
		}
		return base.Execute(context, e);
	}
}
