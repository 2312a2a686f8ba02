/// <summary>
/// How a group's battle play stands against the opposing one; the lowest value wins when several
/// apply.
/// </summary>
public enum EncounterPlayStatusTags
{
	Undefined,
	Counter
}
