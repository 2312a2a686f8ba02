/*
 * Colonized star system event that passes the other empire and the hidden system to its base.
 */
using Cyrotor.Unity.Game;

public class EventHiddenHomeSystemDetected : EventOnColonizedStarSystem
{
	public EventHiddenHomeSystemDetected(Cyrotor.Unity.Game.Empire empire, Empire otherEmpire, ColonizedStarSystem hiddenSystem) : base(empire, otherEmpire, hiddenSystem) { }
}
