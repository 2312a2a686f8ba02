/// <summary>
/// Event on a named population that adds nothing to the base.
/// </summary>
public class EventPopulationBoostApplied: EventOnPopulation
{
	public EventPopulationBoostApplied(Cyrotor.Unity.Game.Empire empire, Cyrotor.StaticString populationName) : base(empire, populationName)
	{
	}
}
