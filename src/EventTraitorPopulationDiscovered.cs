using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire when traitors are found among the population of one of its star systems.
/// </summary>
public class EventTraitorPopulationDiscovered : EmpireEvent
{
	public EventTraitorPopulationDiscovered(Empire empire, ColonizedStarSystem colonizedStarSystem)
		: base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
