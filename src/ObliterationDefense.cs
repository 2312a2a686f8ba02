/// <summary>
/// Defense against obliteration: none, shield or super shield.
/// </summary>
public enum ObliterationDefense
{
	None,
	Shield,
	SuperShield
}
