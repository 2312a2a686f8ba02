using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// The server's running copy of one step of a quest: which objective set each empire chose and
/// the objectives it waits for.
/// </summary>
public class QuestStepExecutable : ISerializable
{
	private StaticString savedName;

	public QuestStepExecutable(QuestStepDefinition stepDefinition, int empireCount)
	{
		this.StepDefinition = stepDefinition;
		QuestObjectiveSetDefinition[] objectiveSets = stepDefinition.ObjectiveSets ?? new QuestObjectiveSetDefinition[0];
		this.ExecutionTrees = new QuestExecutionTreeNode[objectiveSets.Length];
		for (int index = 0; index < objectiveSets.Length; index++)
		{
			this.ExecutionTrees[index] = (objectiveSets[index].ExecutionTree != null) ? objectiveSets[index].ExecutionTree.Clone() : null;
		}
		if (stepDefinition.Choice != null)
		{
			this.ChoiceData = new QuestStepExecutable.ChoiceExecutionData(empireCount);
		}
	}

	private QuestStepExecutable()
	{
	}

	public QuestStepDefinition StepDefinition { get; private set; }

	// This quest's own copies of the objective sets' trees (null for a set without one).
	public QuestExecutionTreeNode[] ExecutionTrees { get; private set; }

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
		for (int index = 0; index < this.ExecutionTrees.Length; index++)
		{
			if (this.ExecutionTrees[index] != null && !this.ExecutionTrees[index].Initialize(context))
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
		if (objectiveSetIndex >= this.ExecutionTrees.Length || this.ExecutionTrees[objectiveSetIndex] == null)
		{
			return QuestExecutionState.Success;
		}
		return this.ExecutionTrees[objectiveSetIndex].Execute(context, e);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.savedName = serializer.SerializeAttribute<StaticString>("Name", (this.StepDefinition != null) ? this.StepDefinition.Name : this.savedName);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.ExecutionTrees = serializer.SerializeElement<QuestExecutionTreeNode>("ExecutionTrees", this.ExecutionTrees);
		int[] chosenObjectiveSetIndexes = serializer.SerializeElement<int>("ChosenObjectiveSetIndexes", (this.ChoiceData != null) ? this.ChoiceData.ChosenObjectiveSetIndexes : null);
		if (serializer.Mode == Serializer.SerializationMode.Read && chosenObjectiveSetIndexes != null)
		{
			this.ChoiceData = new QuestStepExecutable.ChoiceExecutionData(0);
			this.ChoiceData.ChosenObjectiveSetIndexes = chosenObjectiveSetIndexes;
		}
	}

	// A step read from a save finds its definition again in the quest's.
	public void Load(QuestDefinition questDefinition)
	{
		this.StepDefinition = System.Array.Find(questDefinition.Steps ?? new QuestStepDefinition[0], step => step.Name == this.savedName);
	}

	public void Reset()
	{
		for (int index = 0; index < this.ExecutionTrees.Length; index++)
		{
			if (this.ExecutionTrees[index] != null)
			{
				this.ExecutionTrees[index].Reset();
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
		public int[] ChosenObjectiveSetIndexes { get; set; }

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
