using Cyrotor.Unity.Event;

/// <summary>
/// An empire completed a quest.
/// </summary>
public class EventDeedCompleted : EmpireEvent
{
	public EventDeedCompleted(Empire empire, Quest quest) : base(empire)
	{
		this.Quest = quest;
	}

	public Quest Quest { get; private set; }
}
