/*
 * Tells an empire that a colony was established in this system.
 */
using Cyrotor.Unity.Game;

public class EventColonyEstablished : EventOnColonizedStarSystem
{
	public EventColonyEstablished(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem)
	{
	}
}
