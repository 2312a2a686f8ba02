/// <summary>
/// The kinds of diplomatic term; a wrapped diplomatic term always reports Diplomatic.
/// </summary>
public enum GuiDiplomaticTermType
{
	ContextualDynamicEffect,
	ContextualExchange,
	Diplomatic
}
