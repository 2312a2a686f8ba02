/// <summary>
/// Where an encounter entity (ship, module, citadel, ...) stands in the battle. Alive is zero and
/// the order goes towards Destroyed: a group takes the lowest status of its flotillas.
/// </summary>
public enum EncounterEntityStatus
{
	Alive,
	Normal = Alive,
	Active,
	Resurrected,
	Inactive,
	Deactivated,
	Destroyed,
	Unset
}
