using System.IO;
using Cyrotor;

/// <summary>
/// Tells the clients how a step of the quest stands: a step they don't have yet is added, a step
/// that ended is finished with the state it ended in. The empires it lists take part in the quest.
/// </summary>
public class QuestInstruction_UpdateStep : QuestInstruction
{
	public QuestInstruction_UpdateStep()
	{
	}

	public QuestInstruction_UpdateStep(int[] empireIndexes, StaticString stepName, QuestState state)
	{
		this.EmpireIndexes = empireIndexes;
		this.StepName = stepName;
		this.State = state;
	}

	public StaticString StepName { get; private set; }

	public QuestState State { get; private set; }

	public override void Execute(Quest quest)
	{
		quest.IsParticipantActive = true;
		QuestStep step = quest.GetStepByName(this.StepName);
		if (step == null)
		{
			step = new QuestStep(this.StepName);
			quest.AddStep(step);
		}
		step.State = this.State;
		if (this.State != QuestState.InProgress)
		{
			step.StepState = QuestStepState.Finished;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.StepName);
		writer.Write((int)this.State);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StepName = reader.ReadString();
		this.State = (QuestState)reader.ReadInt32();
	}
}
