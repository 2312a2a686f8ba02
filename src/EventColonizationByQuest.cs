using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that colonized a planet through a quest.
/// </summary>
public class EventColonizationByQuest : EmpireEvent
{
	public EventColonizationByQuest(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet)
		: base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.ColonizedPlanet = colonizedPlanet;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public ColonizedPlanet ColonizedPlanet { get; private set; }
}
