/// <summary>
/// An event or notification tied to one planet.
/// </summary>
public interface IEventOnPlanet
{
	Planet Planet { get; }
}
