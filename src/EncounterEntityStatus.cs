/// <summary>
/// Where an encounter entity (ship, module, citadel, ...) stands in the battle.
/// </summary>
public enum EncounterEntityStatus
{
	Unset,
	Normal,
	Alive,
	Active,
	Inactive,
	Deactivated,
	Destroyed,
	Resurrected
}
