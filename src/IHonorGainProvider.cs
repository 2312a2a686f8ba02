/// <summary>
/// Computes the honor gain for a given Empire as a float.
/// </summary>
public interface IHonorGainProvider
{
	float ComputeHonorGain(Empire empire);
}
