/*
 * Outcome-selection event whose other empire is always the battle's defender empire.
 */
using Cyrotor.Unity.Game;

public class EventGroundBattleOutcomeSelection : EventOnGroundBattleOutcome
{
	public EventGroundBattleOutcomeSelection(Empire empire, GroundBattle groundBattle) : base(empire, groundBattle.DefenderEmpire, groundBattle) { }
}
