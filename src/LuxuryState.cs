/// <summary>
/// A luxury's state: unknown or known, with -1 for one that doesn't exist.
/// </summary>
public enum LuxuryState
{
	Inexistent = -1,
	Unknown,
	Known
}
