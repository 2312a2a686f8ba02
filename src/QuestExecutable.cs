using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// The server's running copy of a quest instance: one quest per empire taking part, run step
/// after step on the game events. The orders, instructions and triggers it gathers are sent by
/// the quest manager after each run.
/// </summary>
public class QuestExecutable : IQuestExecutionContext, IQuestInitializationContext, ISerializable
{
	private readonly Dictionary<StaticString, QuestVariable> variables = new Dictionary<StaticString, QuestVariable>();

	public static readonly StaticString EmpireVariableName = new StaticString("Empire");

	private int currentStepIndex;

	// Read from a save: its trees go on from where they stood.
	private bool isSaved;

	public QuestExecutable(ulong questInstanceID, QuestDefinition questDefinition, Empire[] participants, GameEntityGUID[] questGUIDs, int empireCount)
	{
		this.QuestInstanceID = questInstanceID;
		this.QuestDefinition = questDefinition;
		this.Participants = participants;
		this.Quests = questGUIDs;
		this.States = new QuestState[participants.Length];
		for (int index = 0; index < this.States.Length; index++)
		{
			this.States[index] = QuestState.InProgress;
		}
		QuestStepDefinition[] stepDefinitions = questDefinition.Steps ?? new QuestStepDefinition[0];
		this.Steps = new QuestStepExecutable[stepDefinitions.Length];
		for (int index = 0; index < stepDefinitions.Length; index++)
		{
			this.Steps[index] = new QuestStepExecutable(stepDefinitions[index], empireCount);
		}
		this.Orders = new List<Cyrotor.Unity.Game.Orders.Order>();
		this.Instructions = new List<QuestInstruction>();
		this.Triggers = new List<QuestQuestTrigger>();
	}

	private QuestExecutable()
	{
		this.Orders = new List<Cyrotor.Unity.Game.Orders.Order>();
		this.Instructions = new List<QuestInstruction>();
		this.Triggers = new List<QuestQuestTrigger>();
		this.isSaved = true;
	}

	public ulong QuestInstanceID { get; private set; }

	public QuestDefinition QuestDefinition { get; private set; }

	// The empires taking part, in the order of Quests and States.
	public Empire[] Participants { get; private set; }

	public GameEntityGUID[] Quests { get; private set; }

	public QuestState[] States { get; private set; }

	public QuestStepExecutable[] Steps { get; private set; }

	public bool IsCompleted { get; private set; }

	public StaticString CurrentStepName
	{
		get
		{
			return (this.currentStepIndex < this.Steps.Length) ? this.Steps[this.currentStepIndex].Name : StaticString.Empty;
		}
	}

	public List<Cyrotor.Unity.Game.Orders.Order> Orders { get; private set; }

	public List<QuestInstruction> Instructions { get; private set; }

	public List<QuestQuestTrigger> Triggers { get; private set; }

	public void ClearOrders()
	{
		this.Orders.Clear();
	}

	public void ClearInstructions()
	{
		this.Instructions.Clear();
	}

	public void ClearTriggers()
	{
		this.Triggers.Clear();
	}

	// The variable of that name, made empty on first use.
	public QuestVariable RetrieveQuestVariableByName(StaticString varName)
	{
		QuestVariable variable;
		if (!this.variables.TryGetValue(varName, out variable))
		{
			variable = new QuestVariable(varName);
			this.variables[varName] = variable;
		}
		return variable;
	}

	/// <summary>
	/// Binds every step's objectives to the quest's variables: the definition's, and Empire, the
	/// first empire taking part.
	/// </summary>
	public bool Load()
	{
		if (this.Participants.Length > 0)
		{
			this.RetrieveQuestVariableByName(QuestExecutable.EmpireVariableName).Object = this.Participants[0];
		}
		QuestVariableDefinition[] variableDefinitions = this.QuestDefinition.Variables ?? new QuestVariableDefinition[0];
		for (int index = 0; index < variableDefinitions.Length; index++)
		{
			this.RetrieveQuestVariableByName(variableDefinitions[index].Name).Object = variableDefinitions[index].GetValue();
		}
		for (int index = 0; index < this.Steps.Length; index++)
		{
			if (!this.Steps[index].Initialize(this))
			{
				return false;
			}
			if (!this.isSaved)
			{
				this.Steps[index].Reset();
			}
		}
		if (!this.isSaved)
		{
			this.AddStepInstruction(QuestState.InProgress);
		}
		return true;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.QuestInstanceID = serializer.SerializeAttribute<ulong>("QuestInstanceID", this.QuestInstanceID);
		this.currentStepIndex = serializer.SerializeAttribute<int>("CurrentStepIndex", this.currentStepIndex);
		this.IsCompleted = serializer.SerializeAttribute<bool>("IsCompleted", this.IsCompleted);
	}

	/// <summary>
	/// The definition is written by name, the empires taking part by index, each step with its
	/// trees as they stand, and the variables that hold plain values (the others are bound again by Load).
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.QuestDefinition = (QuestDefinition)serializer.SerializeElement<DatabaseElementSerializer<QuestDefinition>>("QuestDefinition", new DatabaseElementSerializer<QuestDefinition>(this.QuestDefinition, Databases.GetDatabase<QuestDefinition>(false)));
		int[] participantIndexes = serializer.SerializeElement<int>("Participants", (this.Participants != null) ? System.Array.ConvertAll(this.Participants, empire => empire.Index) : null);
		this.Quests = serializer.SerializeElement<GameEntityGUID>("Quests", this.Quests);
		this.States = serializer.SerializeElement<QuestState>("States", this.States);
		this.Steps = serializer.SerializeElement<QuestStepExecutable>("Steps", this.Steps);
		Dictionary<StaticString, object> values = new Dictionary<StaticString, object>();
		foreach (KeyValuePair<StaticString, QuestVariable> pair in this.variables)
		{
			if (pair.Value.Object is System.IConvertible || pair.Value.Object is StaticString || pair.Value.Object is GameEntityGUID)
			{
				values[pair.Key] = pair.Value.Object;
			}
		}
		values = serializer.SerializeElement<StaticString, object>("Variables", values);
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			foreach (KeyValuePair<StaticString, object> pair in values)
			{
				this.RetrieveQuestVariableByName(pair.Key).Object = pair.Value;
			}
			Game game = Services.GetService<IGameService>().Game as Game;
			this.Participants = System.Array.ConvertAll(participantIndexes, index => (Empire)game.Empires[index]);
			for (int index = 0; this.QuestDefinition != null && index < this.Steps.Length; index++)
			{
				this.Steps[index].Load(this.QuestDefinition);
			}
		}
	}

	/// <summary>
	/// Runs the current step on the event, and the next ones while steps succeed. Returns true
	/// when the quest ended during this run: all steps succeeded (completed) or one failed.
	/// </summary>
	public bool Execute(GameEvent e)
	{
		if (this.IsCompleted)
		{
			return false;
		}
		while (this.currentStepIndex < this.Steps.Length)
		{
			QuestExecutionState state = this.Steps[this.currentStepIndex].Execute(this, e);
			if (state == QuestExecutionState.Running)
			{
				return false;
			}
			if (state == QuestExecutionState.Failure)
			{
				this.AddStepInstruction(QuestState.Failed);
				this.Complete(QuestState.Failed);
				return true;
			}
			this.AddStepInstruction(QuestState.Completed);
			this.currentStepIndex++;
			this.AddStepInstruction(QuestState.InProgress);
		}
		this.Complete(QuestState.Completed);
		return true;
	}

	// Ends the quest now: the winner's quest is completed, the others failed (all of them when no
	// empire has that index).
	public void ForceCompletion(int winnerEmpireIndex)
	{
		for (int index = 0; index < this.Participants.Length; index++)
		{
			this.States[index] = (this.Participants[index].Index == winnerEmpireIndex) ? QuestState.Completed : QuestState.Failed;
		}
		this.IsCompleted = true;
	}

	// The clients learn how the current step stands.
	private void AddStepInstruction(QuestState state)
	{
		if (this.currentStepIndex >= this.Steps.Length)
		{
			return;
		}
		int[] empireIndexes = new int[this.Participants.Length];
		for (int index = 0; index < empireIndexes.Length; index++)
		{
			empireIndexes[index] = this.Participants[index].Index;
		}
		this.Instructions.Add(new QuestInstruction_UpdateStep(empireIndexes, this.Steps[this.currentStepIndex].Name, state));
	}

	private void Complete(QuestState state)
	{
		for (int index = 0; index < this.States.Length; index++)
		{
			this.States[index] = state;
		}
		this.IsCompleted = true;
	}
}
