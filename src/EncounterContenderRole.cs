/// <summary>
/// A contender's role in its group.
/// </summary>
public enum EncounterContenderRole
{
	None,
	Owner,
	GroupLeader = EncounterContenderRole.Owner
}
