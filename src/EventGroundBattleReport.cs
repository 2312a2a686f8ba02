/*
 * Empire event that reports a ground battle together with a war exhaustion trend difference, which
 * the caller supplies and which is stored unchanged.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventGroundBattleReport : EmpireEvent
{
	public GroundBattle GroundBattle { get; private set; }

	public float WarExhaustTrendDifference { get; private set; }

	public EventGroundBattleReport(Empire empire, GroundBattle groundBattle, float warExhaustTrendDifference)
		: base(empire, new object[] { groundBattle })
	{
		this.GroundBattle = groundBattle;
		this.WarExhaustTrendDifference = warExhaustTrendDifference;
	}
}
