/// <summary>
/// Three states for a group; Undefined is the enum's zero default.
/// </summary>
public enum EncounterGroupStatus
{
	Undefined,
	Valid,
	Invalid
}
