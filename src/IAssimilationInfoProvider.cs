/// <summary>
/// Exposes the minor empires that provide traits, as an array.
/// </summary>
public interface IAssimilationInfoProvider
{
	MinorEmpire[] TraitProviders { get; }
}
