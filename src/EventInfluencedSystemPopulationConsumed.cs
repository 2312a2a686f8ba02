/*
 * Colonized star system event with an instigating empire that also records the name of the
 * consumed population.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventInfluencedSystemPopulationConsumed : EventOnColonizedStarSystem
{
	public StaticString PopulationName { get; private set; }

	public EventInfluencedSystemPopulationConsumed(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem, StaticString populationName)
		: base(empire, instigator, colonizedStarSystem)
	{
		this.PopulationName = populationName;
	}
}
