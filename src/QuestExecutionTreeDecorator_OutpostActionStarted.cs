// Token: 0x020009B1 RID: 2481
public class QuestExecutionTreeDecorator_OutpostActionStarted : QuestExecutionTreeDecorator_EmpireEvent<EventOutpostActionStarted>
{
	// Token: 0x06004759 RID: 18265 RVA: 0x000F7B5E File Offset: 0x000F5D5E
	protected override QuestExecutionState Execute(IQuestExecutionContext context, EventOutpostActionStarted e)
	{
		// Any outpost action event that passes the base class filtering completes the node at
		// once.
		return QuestExecutionState.Success;
	}
}
