/*
 * Quest event recording a step name and an objective set index alongside the empire and quest.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventQuestChoiceMade : EventOnQuest
{
	public EventQuestChoiceMade(Cyrotor.Unity.Game.Empire empire, Quest quest, StaticString stepName, int objectiveSetIndex) : base(empire, quest)
	{
		this.StepName = stepName;
		this.ObjectiveSetIndex = objectiveSetIndex;
	}

	public StaticString StepName { get; private set; }

	public int ObjectiveSetIndex { get; private set; }
}
