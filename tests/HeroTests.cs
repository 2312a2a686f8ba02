/*
 * Builds a quest in memory whose one objective set holds a sequence wrapping a hero-assigned
 * decorator, and feeds it hero-assignment events straight through Execute. The decorator's minimum
 * level is bound to the quest variable "Level" and its output hero to the variable "Hero". A hero
 * below that level leaves the quest running, while one above it completes the first state and is
 * written to "Hero".
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Xunit;

[Collection("Databases")]
public class HeroTests
{
	[Fact]
	public void AQuestWaitingForAHeroAssignmentIgnoresHeroesBelowTheMinimumLevel()
	{
		QuestExecutionTreeDecorator_HeroAssigned heroAssigned = new QuestExecutionTreeDecorator_HeroAssigned();
		heroAssigned.MinimumLevel = new QuestInputArgument { VarName = "Level" };
		heroAssigned.OuputHero = new QuestOutputArgument { VarName = "Hero" };
		QuestExecutionTreeController_Sequence sequence = new QuestExecutionTreeController_Sequence();
		sequence.Children = new QuestExecutionTreeNode[] { heroAssigned };
		QuestDefinition definition = new QuestDefinition();
		definition.Steps = new QuestStepDefinition[] { new QuestStepDefinition { ObjectiveSets = new QuestObjectiveSetDefinition[] { new QuestObjectiveSetDefinition { ExecutionTree = sequence } } } };
		Empire empire = new Empire(new GameEntityGUID(1UL), "Empire0", null, 0);
		QuestExecutable quest = new QuestExecutable(1UL, definition, new Empire[] { empire }, new GameEntityGUID[] { new GameEntityGUID(2UL) }, 1);
		// The minimum is set before Load so the decorator reads 3. The two heroes below are built
		// with 2 and 4 as their fourth argument, one on each side of it.
		quest.RetrieveQuestVariableByName("Level").Object = 3;
		Assert.True(quest.Load());
		Fleet fleet = new Fleet(new GameEntityGUID(3UL));
		Hero novice = new Hero(null, new GameEntityGUID(4UL), null, 2, 0);
		Hero veteran = new Hero(null, new GameEntityGUID(5UL), null, 4, 0);
		Assert.False(quest.Execute(new EventHeroAssigned(empire, novice, fleet)));
		Assert.True(quest.Execute(new EventHeroAssigned(empire, veteran, fleet)));
		Assert.Equal(QuestState.Completed, quest.States[0]);
		Assert.Same(veteran, quest.RetrieveQuestVariableByName("Hero").Object);
	}
}
