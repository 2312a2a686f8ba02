/// <summary>
/// Gives the empire point gain for a cost resolution context, as a number and as text.
/// </summary>
public interface IEmpirePointGainProvider
{
	float GetEmpirePointGain(ICostResolutionContext costResolutionContext);

	string GetEmpirePointGainString(ICostResolutionContext costResolutionContext);
}
