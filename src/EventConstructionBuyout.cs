using Cyrotor.Unity.Event;

/// <summary>
/// An empire bought a construction out.
/// </summary>
public class EventConstructionBuyout : EmpireEvent
{
	public EventConstructionBuyout(Empire empire, Construction construction) : base(empire)
	{
		this.Construction = construction;
	}

	public Construction Construction { get; private set; }
}
