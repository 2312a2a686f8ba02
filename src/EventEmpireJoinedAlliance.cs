using Cyrotor.Unity.Event;

/// <summary>
/// An empire joined an alliance; raised for every empire still in the game.
/// </summary>
public class EventEmpireJoinedAlliance : EmpireEvent
{
	public EventEmpireJoinedAlliance(Empire empire, Alliance alliance, AllianceEmpire allianceEmpire) : base(empire)
	{
		this.Alliance = alliance;
		this.AllianceEmpire = allianceEmpire;
	}

	public Alliance Alliance { get; private set; }

	public AllianceEmpire AllianceEmpire { get; private set; }
}
