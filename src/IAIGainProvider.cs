/// <summary>
/// A definition that tells the AI what it gains, beyond what its descriptors say.
/// </summary>
public interface IAIGainProvider
{
	AIGain[] AIGains { get; }
}
