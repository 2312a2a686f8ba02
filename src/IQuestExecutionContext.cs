using Cyrotor;

/// <summary>
/// What a quest node sees while it runs: the quest's definition, the empires taking part, the
/// step being run and the orders it gathers.
/// </summary>
public interface IQuestExecutionContext
{
	QuestDefinition QuestDefinition { get; }

	Empire[] Participants { get; }

	// The orders the quest manager posts after the run.
	System.Collections.Generic.List<Cyrotor.Unity.Game.Orders.Order> Orders { get; }

	StaticString CurrentStepName { get; }
}
