/// <summary>
/// Event on a population name with no state of its own.
/// </summary>
public class EventPopulationBoostEnded: EventOnPopulation
{
	public EventPopulationBoostEnded(Cyrotor.Unity.Game.Empire empire, Cyrotor.StaticString populationName) : base(empire, populationName)
	{
	}
}
