/// <summary>
/// Event on a colonized star system; only the empire is passed to the base.
/// </summary>
public class EventOutpostHasNoMigrationProvider: EventOnColonizedStarSystem
{
	public EventOutpostHasNoMigrationProvider(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem)
	{
	}
}
