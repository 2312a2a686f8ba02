/*
 * Colonized planet event that also stores a second empire, AwakenerEmpire, alongside the planet,
 * its star system and the event's empire.
 */
using Cyrotor.Unity.Game;

public class EventGuardianAwaken : EventOnColonizedPlanet
{
	public Empire AwakenerEmpire { get; private set; }

	public EventGuardianAwaken(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet, Empire awakenerEmpire)
		: base(empire, colonizedStarSystem, colonizedPlanet)
	{
		this.AwakenerEmpire = awakenerEmpire;
	}
}
