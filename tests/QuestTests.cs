using Cyrotor;
using Cyrotor.Unity.Game;
using Xunit;

public class QuestTests
{
	[Fact]
	public void AQuestWhoseObjectiveComparesTwoVariablesEndsByTheirValues()
	{
		Assert.Equal(QuestState.Completed, QuestTests.RunQuest(3, 3));
		Assert.Equal(QuestState.Failed, QuestTests.RunQuest(3, 4));
	}

	private static QuestState RunQuest(object first, object second)
	{
		QuestExecutionTreeCondition_AreVariablesEqual condition = new QuestExecutionTreeCondition_AreVariablesEqual();
		condition.Variable1 = new QuestInputArgument { VarName = "First" };
		condition.Variable2 = new QuestInputArgument { VarName = "Second" };
		QuestExecutionTreeController_Sequence sequence = new QuestExecutionTreeController_Sequence();
		sequence.Children = new QuestExecutionTreeNode[] { condition };
		QuestDefinition definition = new QuestDefinition();
		definition.Steps = new QuestStepDefinition[] { new QuestStepDefinition { ObjectiveSets = new QuestObjectiveSetDefinition[] { new QuestObjectiveSetDefinition { ExecutionTree = sequence } } } };
		Empire empire = new Empire(new GameEntityGUID(1UL), "Empire0", null, 0);
		QuestExecutable quest = new QuestExecutable(1UL, definition, new Empire[] { empire }, new GameEntityGUID[] { new GameEntityGUID(2UL) }, 1);
		Assert.True(quest.Load());
		quest.RetrieveQuestVariableByName("First").Object = first;
		quest.RetrieveQuestVariableByName("Second").Object = second;
		Assert.True(quest.Execute(null));
		return quest.States[0];
	}
}
