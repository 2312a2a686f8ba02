using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// A battle the empire takes part in is being set up.
/// </summary>
public class EventBattleSetup : EmpireEvent
{
	public EventBattleSetup(Empire empire, Encounter encounter) : base(empire, encounter)
	{
		this.Encounter = encounter;
	}

	public Encounter Encounter { get; private set; }
}
