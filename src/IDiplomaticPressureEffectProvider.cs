/// <summary>
/// Something that brings a diplomatic pressure effect when it is used.
/// </summary>
public interface IDiplomaticPressureEffectProvider
{
	DiplomaticPressureEffectDefinition DiplomaticPressureEffectDefinition { get; }
}
