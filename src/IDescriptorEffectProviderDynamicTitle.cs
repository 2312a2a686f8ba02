/// <summary>
/// Supplies a title string for an object's descriptor effects.
/// </summary>
public interface IDescriptorEffectProviderDynamicTitle
{
	string EffectsTitle { get; }
}
