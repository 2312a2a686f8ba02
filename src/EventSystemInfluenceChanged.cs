using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a star system when the empire influencing it changes.
/// </summary>
public class EventSystemInfluenceChanged : EmpireEvent
{
	public EventSystemInfluenceChanged(Empire empire, Empire influencingEmpire, ColonizedStarSystem colonizedStarSystem)
		: base(empire, influencingEmpire, new object[0])
	{
		this.InfluencingEmpire = influencingEmpire;
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public Empire InfluencingEmpire { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
