using Cyrotor.Unity.Event;

/// <summary>
/// Tells the AI that a battle is being set up, once for the whole encounter.
/// </summary>
public class AIEventBattleSetup : GameEvent
{
	public AIEventBattleSetup(Encounter encounter)
	{
		this.Encounter = encounter;
	}

	public Encounter Encounter { get; private set; }
}
