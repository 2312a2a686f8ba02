/// <summary>
/// Event on a population within a colonized star system, with no extra state.
/// </summary>
public class EventPopulationGained: EventOnPopulationStarSystem
{
	public EventPopulationGained(Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population) : base(empire, colonizedStarSystem, population)
	{
	}
}
