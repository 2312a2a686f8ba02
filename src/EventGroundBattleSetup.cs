/*
 * Empire event for ground battle setup, which carries the battle both as the base's single
 * argument and as a property.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleSetup : EmpireEvent
{
	public GroundBattle GroundBattle { get; private set; }

	public EventGroundBattleSetup(Empire empire, GroundBattle groundBattle)
		: base(empire, new object[] { groundBattle })
	{
		this.GroundBattle = groundBattle;
	}
}
