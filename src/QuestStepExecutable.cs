using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// The server's running copy of one step of a quest: which objective set each empire chose and
/// the objectives it waits for.
/// </summary>
public class QuestStepExecutable
{
	public QuestStepExecutable(QuestStepDefinition stepDefinition, int empireCount)
	{
		this.StepDefinition = stepDefinition;
		if (stepDefinition.Choice != null)
		{
			this.ChoiceData = new QuestStepExecutable.ChoiceExecutionData(empireCount);
		}
	}

	public QuestStepDefinition StepDefinition { get; private set; }

	public StaticString Name
	{
		get
		{
			return this.StepDefinition.Name;
		}
	}

	// Null for a step without a choice.
	public QuestStepExecutable.ChoiceExecutionData ChoiceData { get; private set; }

	public bool Initialize(IQuestInitializationContext context)
	{
		QuestObjectiveSetDefinition[] objectiveSets = this.StepDefinition.ObjectiveSets;
		for (int index = 0; objectiveSets != null && index < objectiveSets.Length; index++)
		{
			if (objectiveSets[index].ExecutionTree != null && !objectiveSets[index].ExecutionTree.Initialize(context))
			{
				return false;
			}
		}
		return true;
	}

	// Runs the objectives of the chosen set (of the only set without a choice). A step waiting for
	// a choice keeps running; a step without objectives succeeds.
	public QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		int objectiveSetIndex = (this.ChoiceData != null) ? this.ChoiceData.GetChosenObjectiveSetIndex() : 0;
		if (objectiveSetIndex < 0)
		{
			return QuestExecutionState.Running;
		}
		QuestObjectiveSetDefinition[] objectiveSets = this.StepDefinition.ObjectiveSets;
		if (objectiveSets == null || objectiveSetIndex >= objectiveSets.Length || objectiveSets[objectiveSetIndex].ExecutionTree == null)
		{
			return QuestExecutionState.Success;
		}
		return objectiveSets[objectiveSetIndex].ExecutionTree.Execute(context, e);
	}

	public void Reset()
	{
		QuestObjectiveSetDefinition[] objectiveSets = this.StepDefinition.ObjectiveSets;
		for (int index = 0; objectiveSets != null && index < objectiveSets.Length; index++)
		{
			if (objectiveSets[index].ExecutionTree != null)
			{
				objectiveSets[index].ExecutionTree.Reset();
			}
		}
	}

	public class ChoiceExecutionData
	{
		public ChoiceExecutionData(int empireCount)
		{
			this.ChosenObjectiveSetIndexes = new int[empireCount];
			for (int index = 0; index < empireCount; index++)
			{
				this.ChosenObjectiveSetIndexes[index] = -1;
			}
		}

		// The objective set each empire chose, by empire index (-1 while not chosen).
		public int[] ChosenObjectiveSetIndexes { get; private set; }

		// The first choice made, or -1.
		public int GetChosenObjectiveSetIndex()
		{
			for (int index = 0; index < this.ChosenObjectiveSetIndexes.Length; index++)
			{
				if (this.ChosenObjectiveSetIndexes[index] >= 0)
				{
					return this.ChosenObjectiveSetIndexes[index];
				}
			}
			return -1;
		}
	}
}
