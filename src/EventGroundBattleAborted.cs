/*
 * Raises an event on the ground battle's defender node and keeps the aborted battle for handlers.
 */
using Cyrotor.Unity.Game;

public class EventGroundBattleAborted : EventOnGameNode
{
	public GroundBattle GroundBattle { get; private set; }

	public EventGroundBattleAborted(Empire empire, GroundBattle groundBattle)
		: base(empire, groundBattle.DefenderNode)
	{
		this.GroundBattle = groundBattle;
	}
}
