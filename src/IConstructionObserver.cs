/// <summary>
/// Told of the constructions chosen in a constructible panel; the star system screen is one.
/// </summary>
public interface IConstructionObserver
{
}
