/// <summary>
/// The side a group takes in an encounter.
/// </summary>
public enum EncounterGroupRole
{
	Undefined,
	Attacker,
	Defender,
	Invader,
	Spectator
}
