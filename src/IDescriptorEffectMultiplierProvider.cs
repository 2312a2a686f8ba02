/// <summary>
/// Exposes a float multiplier for descriptor effect values.
/// </summary>
public interface IDescriptorEffectMultiplierProvider
{
	float ValueMultiplier { get; }
}
