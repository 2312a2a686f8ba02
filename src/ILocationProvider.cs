/// <summary>
/// Anything that can name its location as a localized display string.
/// </summary>
public interface ILocationProvider
{
	string LocalizedName { get; }
}
