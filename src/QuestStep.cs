using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;

/// <summary>
/// The running state of one step of a quest: where it is and which objective set was chosen.
/// </summary>
public class QuestStep : ISerializable
{
	public QuestStep(StaticString name)
	{
		this.Name = name;
		this.StepState = QuestStepState.ExecutingObjectives;
		this.ChosenObjectiveSetIndex = -1;
		this.ActionLog = new List<QuestActionDescription>();
		this.State = QuestState.InProgress;
	}

	private QuestStep() : this(StaticString.Empty)
	{
	}

	public StaticString Name { get; private set; }

	public QuestStepState StepState { get; set; }

	// -1 while no objective set was chosen.
	public int ChosenObjectiveSetIndex { get; set; }

	[System.Flags]
	public enum ChoiceFailure
	{
		None = 0,
		Hidden = 1,
		Unavailable = 2
	}

	// How the step ended (in progress until then).
	public QuestState State { get; set; }

	public QuestObjectiveSet[] ObjectiveSets { get; set; }

	// One entry per choice item, sent by the server; null until it arrives.
	public ChoiceFailure[] ChoicesFailureFlags { get; set; }

	public int ShownChoiceCount
	{
		get
		{
			int count = 0;
			for (int index = 0; this.ChoicesFailureFlags != null && index < this.ChoicesFailureFlags.Length; index++)
			{
				if (this.IsChoiceShown(index))
				{
					count++;
				}
			}
			return count;
		}
	}

	public bool IsChoiceShown(int index)
	{
		return this.ChoicesFailureFlags != null && index >= 0 && index < this.ChoicesFailureFlags.Length && (this.ChoicesFailureFlags[index] & ChoiceFailure.Hidden) == ChoiceFailure.None;
	}

	public bool IsChoiceAvailable(int index)
	{
		return this.ChoicesFailureFlags != null && index >= 0 && index < this.ChoicesFailureFlags.Length && this.ChoicesFailureFlags[index] == ChoiceFailure.None;
	}

	// One entry per choice item: true when it can be picked; null until the server sent it.
	public bool[] ChoicesAvailability
	{
		get
		{
			if (this.ChoicesFailureFlags == null)
			{
				return null;
			}
			bool[] availability = new bool[this.ChoicesFailureFlags.Length];
			for (int index = 0; index < availability.Length; index++)
			{
				availability[index] = this.IsChoiceAvailable(index);
			}
			return availability;
		}
	}

	// The actions the step has run so far.
	public List<QuestActionDescription> ActionLog { get; private set; }

	// A step offers a choice when it has more than one objective set.
	public bool HasChoice()
	{
		return this.ObjectiveSets != null && this.ObjectiveSets.Length > 1;
	}

	// The chosen objective set, or the only one; null while a choice is pending.
	public QuestObjectiveSet GetOwnObjectiveSet()
	{
		if (this.ObjectiveSets == null || this.ObjectiveSets.Length == 0)
		{
			return null;
		}
		if (this.ChosenObjectiveSetIndex >= 0 && this.ChosenObjectiveSetIndex < this.ObjectiveSets.Length)
		{
			return this.ObjectiveSets[this.ChosenObjectiveSetIndex];
		}
		return this.HasChoice() ? null : this.ObjectiveSets[0];
	}

	public bool ForcedChoice { get; set; }

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.StepState = serializer.SerializeAttribute<QuestStepState>("StepState", this.StepState);
		this.ChosenObjectiveSetIndex = serializer.SerializeAttribute<int>("ChosenObjectiveSetIndex", this.ChosenObjectiveSetIndex);
		this.State = serializer.SerializeAttribute<QuestState>("State", this.State);
		this.ForcedChoice = serializer.SerializeAttribute<bool>("ForcedChoice", this.ForcedChoice);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
