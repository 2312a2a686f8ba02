using Cyrotor.Unity.Event;

/// <summary>
/// Tells the AI that a ground battle started, and whether the defender is a home system.
/// </summary>
public class AIEventGroundBattleCreated : GameEvent
{
	public AIEventGroundBattleCreated(GroundBattle groundBattle, bool isDefenderHomeSystem)
	{
		this.GroundBattle = groundBattle;
		this.IsDefenderHomeSystem = isDefenderHomeSystem;
	}

	public GroundBattle GroundBattle { get; private set; }

	public bool IsDefenderHomeSystem { get; private set; }
}
