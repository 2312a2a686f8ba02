using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that lost a star system to a ground battle.
/// </summary>
public class EventSystemLostToGroundBattle : EmpireEvent
{
	public EventSystemLostToGroundBattle(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire newOwner)
		: base(empire, newOwner, new object[0])
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.NewOwner = newOwner;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public Empire NewOwner { get; private set; }
}
