/// <summary>
/// Event on a population in a colonized star system, with no added state.
/// </summary>
public class EventPopulationAlmostLost: EventOnPopulationStarSystem
{
	public EventPopulationAlmostLost(Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population) : base(empire, colonizedStarSystem, population)
	{
	}
}
