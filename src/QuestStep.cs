using Cyrotor;

/// <summary>
/// The running state of one step of a quest: where it is and which objective set was chosen.
/// </summary>
public class QuestStep
{
	public QuestStep(StaticString name)
	{
		this.Name = name;
		this.StepState = QuestStepState.ExecutingObjectives;
		this.ChosenObjectiveSetIndex = -1;
	}

	public StaticString Name { get; private set; }

	public QuestStepState StepState { get; set; }

	// -1 while no objective set was chosen.
	public int ChosenObjectiveSetIndex { get; set; }

	public bool HasChoice { get; set; }

	public bool ForcedChoice { get; set; }
}
