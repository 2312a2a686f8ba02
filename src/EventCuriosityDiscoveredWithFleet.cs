/*
 * Adds to a curiosity discovery the fleet that made it, exposed through IEventOnFleet.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

/// <summary>
/// A curiosity found by a fleet.
/// </summary>
public class EventCuriosityDiscoveredWithFleet : EventCuriosityDiscovered, IEventOnFleet
{
	public EventCuriosityDiscoveredWithFleet(Empire empire, Curiosity curiosity, List<CuriosityEffectInfo> curiosityEffectInfos, Fleet fleet) : base(empire, curiosity, curiosityEffectInfos)
	{
		// Effect infos pass to the base, which turns null into an empty list.
		this.Fleet = fleet;
	}

	public Fleet Fleet { get; private set; }
}
