using System.Collections.Generic;

/// <summary>
/// The running state of one objective set of a quest step, with the actions it starts.
/// </summary>
public class QuestObjectiveSet
{
	public QuestObjectiveSet(int index)
	{
		this.Index = index;
		this.StartActionsPreview = new List<QuestActionDescription>();
	}

	public int Index { get; private set; }

	public List<QuestActionDescription> StartActionsPreview { get; private set; }
}
