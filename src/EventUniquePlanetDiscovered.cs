using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that discovered a unique planet.
/// </summary>
public class EventUniquePlanetDiscovered : EmpireEvent
{
	public EventUniquePlanetDiscovered(Empire empire, StarSystemNode starSystemNode, Planet planet)
		: base(empire)
	{
		this.StarSystemNode = starSystemNode;
		this.Planet = planet;
	}

	public StarSystemNode StarSystemNode { get; private set; }

	public Planet Planet { get; private set; }
}
