using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The player selected a technology on the technology screen (for the tutorial).
/// </summary>
public class EventTutorial_TechnologySelected : EmpireEvent
{
	public EventTutorial_TechnologySelected(Empire empire, StaticString technologyName) : base(empire, technologyName)
	{
		this.TechnologyName = technologyName;
	}

	public StaticString TechnologyName { get; private set; }
}
