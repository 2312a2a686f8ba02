/// <summary>
/// Event on a colonized star system whose empire is also its instigator.
/// </summary>
public class EventOutpostLocked : EventOnColonizedStarSystem
{
	public EventOutpostLocked(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, empire, colonizedStarSystem)
	{
	}
}
