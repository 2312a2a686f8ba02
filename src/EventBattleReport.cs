using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The report of a battle the empire took part in.
/// </summary>
public class EventBattleReport : EmpireEvent
{
	public EventBattleReport(Empire empire, Encounter encounter) : base(empire, encounter)
	{
		this.Encounter = encounter;
	}

	public Encounter Encounter { get; private set; }
}
