/// <summary>
/// Gives a curiosity and its construction cost, held as a string.
/// </summary>
public interface ICuriosityProvider
{
	Curiosity Curiosity { get; }

	string ConstructionCost { get; }
}
