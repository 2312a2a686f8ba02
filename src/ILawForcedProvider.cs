/// <summary>
/// Tells whether a law is forced, through a single read-only flag.
/// </summary>
public interface ILawForcedProvider
{
	bool IsForced { get; }
}
