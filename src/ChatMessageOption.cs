using System;

/// <summary>
/// How a chat message is shown and to whom it goes: a type, a scope (local or over the network)
/// and a recipient.
/// </summary>
[Flags]
public enum ChatMessageOption
{
	NoOption = 0,
	TypeSystem = 1 << 0,
	ScopeLocal = 1 << 1,
	ScopeNetwork = 1 << 2,
	RecipientGlobal = 1 << 3,
	RecipientAlliance = 1 << 4
}
