/// <summary>
/// A contextual term effect that holds dynamic sub-effects; it says to which side of the exchange they apply.
/// </summary>
public abstract class ContextualDiplomaticTermDynamicEffect : ContextualDiplomaticTermEffect
{
	public DiplomaticTerm.ApplicationMethod ApplicationMethod { get; set; }
}
