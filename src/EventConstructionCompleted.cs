using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// A construction of the empire was completed in a context (a system or a fleet).
/// </summary>
public class EventConstructionCompleted : EmpireEvent
{
	public EventConstructionCompleted(Empire empire, IGameEntity context, StaticString constructibleName) : base(empire)
	{
		this.Context = context;
		this.ConstructibleName = constructibleName;
	}

	public IGameEntity Context { get; private set; }

	public StaticString ConstructibleName { get; private set; }
}
