/// <summary>
/// Adds a check on whether turn counts may be appended to the final costs string.
/// </summary>
public interface IFinalCostsProviderExtended : IFinalCostsProvider
{
	bool CanAddTurnsToFinalCostsString(ICostResolutionContext costResolutionContext);
}
