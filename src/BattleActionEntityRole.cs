/// <summary>
/// Roles an entity can hold in a battle action.
/// </summary>
public enum BattleActionEntityRole
{
	Owner,
	Initiator,
	InitiatorTarget
}
