/// <summary>
/// Gives a political modifier as a plain string.
/// </summary>
public interface IPoliticalModifierProvider
{
	string PoliticalModifier { get; }
}
