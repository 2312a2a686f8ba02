/// <summary>
/// Event on a colonized star system; the empire is passed as instigator too.
/// </summary>
public class EventOutpostLockedWithHonor : EventOnColonizedStarSystem
{
	public EventOutpostLockedWithHonor(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, empire, colonizedStarSystem)
	{
	}
}
