/// <summary>
/// Exposes a status as a string.
/// </summary>
public interface IStatusProvider
{
	string Status { get; }
}
