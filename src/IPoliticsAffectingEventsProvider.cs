/// <summary>
/// Gives the events that affect politics as a single string.
/// </summary>
public interface IPoliticsAffectingEventsProvider
{
	string PoliticsAffectingEvents { get; }
}
