/*
 * Game-wide event that carries the pirate empire that was eliminated.
 */
using Cyrotor.Unity.Event;

public class EventPirateEmpireEliminated : GameEvent
{
	public EventPirateEmpireEliminated(PirateEmpire pirateEmpire)
	{
		this.PirateEmpire = pirateEmpire;
	}

	public PirateEmpire PirateEmpire { get; private set; }
}
