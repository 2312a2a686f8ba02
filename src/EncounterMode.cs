/// <summary>
/// How a contender takes part in an encounter.
/// </summary>
public enum EncounterMode
{
	Manual,
	Auto,
	Retreat,
	Watch,
	Ragnarok
}
