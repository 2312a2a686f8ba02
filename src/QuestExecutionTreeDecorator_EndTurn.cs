/// <summary>
/// A decorator run at the end of each turn.
/// </summary>
public abstract class QuestExecutionTreeDecorator_EndTurn : QuestExecutionTreeDecorator<EventEndTurn>
{
	protected QuestExecutionTreeDecorator_EndTurn()
	{
	}
}
