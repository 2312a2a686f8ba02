using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// A battle the empire took part in is over.
/// </summary>
public class EventBattleEnded : EmpireEvent
{
	public EventBattleEnded(Empire empire, Encounter encounter) : base(empire, encounter)
	{
		this.Encounter = encounter;
	}

	public Encounter Encounter { get; private set; }
}
