using Cyrotor;

/// <summary>
/// What a quest node sees while it runs: the quest's definition and the step being run.
/// </summary>
public interface IQuestExecutionContext
{
	QuestDefinition QuestDefinition { get; }

	StaticString CurrentStepName { get; }
}
