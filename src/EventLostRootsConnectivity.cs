/*
 * Empire event that holds the caller's list of system IDs by reference, so later changes to that
 * list show here.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventLostRootsConnectivity : EmpireEvent
{
	public List<GameEntityGUID> SystemIDs { get; private set; }

	public EventLostRootsConnectivity(Empire empire, List<GameEntityGUID> systemIDs) : base(empire)
	{ 
		this.SystemIDs = systemIDs; 
	}
}
