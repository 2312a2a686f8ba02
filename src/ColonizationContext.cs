/// <summary>
/// What led to a colonization: a fleet, an improvement, a quest, a hack, or the manual choice of
/// the home system.
/// </summary>
public enum ColonizationContext
{
	None,
	ColonizationByFleet,
	ColonizationByImprovement,
	Quest,
	Hacking,
	ManualHome
}
