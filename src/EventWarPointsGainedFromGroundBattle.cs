using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// War points an empire earns against another from a ground battle.
/// </summary>
public class EventWarPointsGainedFromGroundBattle : EmpireEvent
{
	public EventWarPointsGainedFromGroundBattle(Empire empire, Empire otherEmpire, float warPoints)
		: base(empire, new object[] { otherEmpire })
	{
		this.OtherEmpire = otherEmpire;
		this.WarPoints = warPoints;
	}

	public Empire OtherEmpire { get; private set; }

	public float WarPoints { get; private set; }
}
