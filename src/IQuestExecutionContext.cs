using Cyrotor;

/// <summary>
/// What a quest node sees while it runs: the quest's definition, the empires taking part and the
/// step being run.
/// </summary>
public interface IQuestExecutionContext
{
	QuestDefinition QuestDefinition { get; }

	Empire[] Participants { get; }

	StaticString CurrentStepName { get; }
}
