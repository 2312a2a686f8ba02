using Cyrotor.Unity.Event;

/// <summary>
/// An empire took a star system from another empire by a ground battle.
/// </summary>
public class EventSystemGainedFromGroundBattle : EmpireEvent
{
	public EventSystemGainedFromGroundBattle(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire invadedEmpire) : base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.InvadedEmpire = invadedEmpire;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public Empire InvadedEmpire { get; private set; }
}
