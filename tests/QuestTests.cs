/*
 * Builds small quests in code, each with one step and one objective set whose execution tree is a
 * sequence, and runs them against empires made on the spot, without a running game. Each quest is
 * made with QuestExecutable, gets its "First" and "Second" variables through
 * RetrieveQuestVariableByName, is loaded and is then driven with Execute. The outcome is read from
 * States[0], the first step's state. RunQuest sets the variables after Load and
 * NewQuestWithFailureCondition sets them before it, and Load is expected to succeed in both
 * orders.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Xunit;

public class QuestTests
{
	[Fact]
	public void AQuestWhoseObjectiveComparesTwoVariablesEndsByTheirValues()
	{
		// The condition passes when the two variables are equal, so the step completes with 3 and
		// 3 and fails with 3 and 4.
		Assert.Equal(QuestState.Completed, QuestTests.RunQuest(3, 3));
		Assert.Equal(QuestState.Failed, QuestTests.RunQuest(3, 4));
	}

	[Fact]
	public void AFailureConditionFailsItsObjectiveWhileItHoldsAndTheObjectiveHearsOnlyItsEmpire()
	{
		Empire empire = new Empire(new GameEntityGUID(1UL), "Empire0", null, 0);
		// This second empire gets Index 1, so an event it raises belongs to an empire other than
		// the quest's own.
		Empire other = new Empire(new GameEntityGUID(3UL), "Empire1", null, 1);
		other.Index = 1;
		Fleet fleet = new Fleet(new GameEntityGUID(4UL));
		Hero hero = new Hero(null, new GameEntityGUID(5UL), null, 1, 0);
		QuestExecutable quest = QuestTests.NewQuestWithFailureCondition(empire, 3, 3);
		// The event is raised by the other empire, so Execute returns false and the quest does not
		// move on. The same event from the quest's own empire is handled and completes the step,
		// because the variables are equal and the failure condition does not hold.
		Assert.False(quest.Execute(new EventHeroAssigned(other, hero, fleet)));
		Assert.True(quest.Execute(new EventHeroAssigned(empire, hero, fleet)));
		Assert.Equal(QuestState.Completed, quest.States[0]);
		// With 3 and 4 the variables differ and the failure condition holds, so the step fails
		// even though Execute gets no event at all.
		quest = QuestTests.NewQuestWithFailureCondition(empire, 3, 4);
		Assert.True(quest.Execute(null));
		Assert.Equal(QuestState.Failed, quest.States[0]);
	}

	// Assign a hero, failing while the two variables differ.
	private static QuestExecutable NewQuestWithFailureCondition(Empire empire, object first, object second)
	{
		// Inverted makes the condition hold while the variables differ. IsFailureCondition turns
		// that into the objective's failure rather than its success.
		QuestExecutionTreeCondition_AreVariablesEqual condition = new QuestExecutionTreeCondition_AreVariablesEqual { Inverted = true, IsFailureCondition = true };
		condition.Variable1 = new QuestInputArgument { VarName = "First" };
		condition.Variable2 = new QuestInputArgument { VarName = "Second" };
		// With CompletionPolicy All, the parallel node waits on both of its children: the hero
		// assignment and the condition.
		QuestExecutionTreeController_Parallel parallel = new QuestExecutionTreeController_Parallel { CompletionPolicy = QuestExecutionTreeCompletionPolicy.All };
		parallel.Children = new QuestExecutionTreeNode[] { new QuestExecutionTreeDecorator_HeroAssigned(), condition };
		QuestExecutionTreeController_Sequence sequence = new QuestExecutionTreeController_Sequence();
		sequence.Children = new QuestExecutionTreeNode[] { parallel };
		QuestDefinition definition = new QuestDefinition();
		definition.Steps = new QuestStepDefinition[] { new QuestStepDefinition { ObjectiveSets = new QuestObjectiveSetDefinition[] { new QuestObjectiveSetDefinition { ExecutionTree = sequence } } } };
		QuestExecutable quest = new QuestExecutable(1UL, definition, new Empire[] { empire }, new GameEntityGUID[] { new GameEntityGUID(2UL) }, 2);
		quest.RetrieveQuestVariableByName("First").Object = first;
		quest.RetrieveQuestVariableByName("Second").Object = second;
		Assert.True(quest.Load());
		return quest;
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
