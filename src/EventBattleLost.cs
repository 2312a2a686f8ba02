using Cyrotor.Unity.Event;

/// <summary>
/// An empire lost a battle.
/// </summary>
public class EventBattleLost : EmpireEvent
{
	public EventBattleLost(Empire empire, Encounter encounter) : base(empire)
	{
		this.Encounter = encounter;
	}

	public Encounter Encounter { get; private set; }
}
