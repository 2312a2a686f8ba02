/// <summary>
/// Exposes a description string for whatever implements it.
/// </summary>
public interface IDescriptionProvider
{
	string Description { get; }
}
