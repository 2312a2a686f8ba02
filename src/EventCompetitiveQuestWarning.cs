using Cyrotor.Unity.Event;

/// <summary>
/// An empire is warned that a competitor is close to completing a quest.
/// </summary>
public class EventCompetitiveQuestWarning : EmpireEvent
{
	public EventCompetitiveQuestWarning(Empire empire, Quest quest, int remainingTurns) : base(empire)
	{
		this.Quest = quest;
		this.RemainingTurns = remainingTurns;
	}

	public Quest Quest { get; private set; }

	public int RemainingTurns { get; private set; }
}
