/// <summary>
/// What the AI client of a player is doing (sent in OrderAIClientStateChange as a byte).
/// </summary>
public enum AIClientState : byte
{
	None,
	Sleeping
}
