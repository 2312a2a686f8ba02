/// <summary>
/// Population event keyed by name; the base holds all its data.
/// </summary>
public class EventPopulationBoostAvailable: EventOnPopulation
{
	public EventPopulationBoostAvailable(Cyrotor.Unity.Game.Empire empire, Cyrotor.StaticString populationName) : base(empire, populationName)
	{
	}
}
