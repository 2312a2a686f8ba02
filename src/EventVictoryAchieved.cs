using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// An empire has achieved a victory of the given type.
/// </summary>
public class EventVictoryAchieved : EmpireEvent
{
	public EventVictoryAchieved(Empire empire, StaticString victoryType) : base(empire)
	{
		this.VictoryType = victoryType;
	}

	public StaticString VictoryType { get; private set; }
}
