/// <summary>
/// A descriptor effect provider whose effects last a number of turns.
/// </summary>
public interface IDescriptorEffectProviderWithDuration : IDescriptorEffectProvider
{
	int Duration { get; }
}
