using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that took a minor faction's home system by assimilating the faction.
/// </summary>
public class EventColonizationByAssimilation : EmpireEvent
{
	public EventColonizationByAssimilation(Empire empire, ColonizedStarSystem colonizedStarSystem)
		: base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }
}
