using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a star system whose level changed.
/// </summary>
public class EventColonizedStarSystemLevelChanged : EmpireEvent
{
	public EventColonizedStarSystemLevelChanged(Empire empire, ColonizedStarSystem colonizedStarSystem, int level)
		: base(empire)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.Level = level;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public int Level { get; private set; }
}
