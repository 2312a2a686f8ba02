/*
 * Empire event for a new ground battle, which is passed to the base as its single argument and
 * also kept as a property.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleCreated : EmpireEvent
{
	public GroundBattle GroundBattle { get; private set; }

	public EventGroundBattleCreated(Empire empire, GroundBattle groundBattle)
		: base(empire, new object[] { groundBattle })
	{
		this.GroundBattle = groundBattle;
	}
}
