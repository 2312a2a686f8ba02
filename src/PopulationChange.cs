/// <summary>
/// Direction of a population change: none, gain or loss.
/// </summary>
public enum PopulationChange
{
	None,
	Gain,
	Loss
}
