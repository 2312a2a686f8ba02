using Cyrotor;

/// <summary>
/// What a quest node sees while it is initialized: the quest's variables, by name.
/// </summary>
public interface IQuestInitializationContext
{
	QuestVariable RetrieveQuestVariableByName(StaticString varName);
}
