using Cyrotor;

/// <summary>
/// A quest that a running quest asks to start later: for which empires, from which turn, and
/// (when not 0) once which quest instance has finished.
/// </summary>
public class QuestQuestTrigger
{
	public QuestQuestTrigger(StaticString questDefinitionName, int[] empireIndexes, int turnToTrigger, ulong linkedInstanceId)
	{
		this.QuestDefinitionName = questDefinitionName;
		this.EmpireIndexes = empireIndexes;
		this.TurnToTrigger = turnToTrigger;
		this.LinkedInstanceId = linkedInstanceId;
	}

	public StaticString QuestDefinitionName { get; private set; }

	public int[] EmpireIndexes { get; private set; }

	public int TurnToTrigger { get; private set; }

	public ulong LinkedInstanceId { get; private set; }
}
