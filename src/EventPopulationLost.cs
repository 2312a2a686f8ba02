/// <summary>
/// Population event on a colonized star system that passes everything through to its base.
/// </summary>
public class EventPopulationLost: EventOnPopulationStarSystem
{
	public EventPopulationLost(Cyrotor.Unity.Game.Empire empire, ColonizedStarSystem colonizedStarSystem, PopulationStarSystem population) : base(empire, colonizedStarSystem, population)
	{
	}
}
