using Cyrotor.Unity.Event;

/// <summary>
/// An empire won a battle.
/// </summary>
public class EventBattleWon : EmpireEvent
{
	public EventBattleWon(Empire empire, Encounter encounter) : base(empire)
	{
		this.Encounter = encounter;
	}

	public Encounter Encounter { get; private set; }
}
