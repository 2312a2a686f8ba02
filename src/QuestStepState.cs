/// <summary>
/// Names the states of a quest step: objectives, a pending choice, a validated choice, done.
/// </summary>
public enum QuestStepState
{
	ExecutingObjectives,
	WaitingForChoice,
	ChoiceValidated,
	Finished
}
