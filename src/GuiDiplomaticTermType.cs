public enum GuiDiplomaticTermType
{
	ContextualDynamicEffect,
	ContextualExchange
}
