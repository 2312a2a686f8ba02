using Cyrotor;

/// <summary>
/// What may change an empire's foreign affairs: its diplomatic relation with another empire.
/// </summary>
public interface IForeignAffairsManagement
{
	void SetDiplomaticRelationState(Empire otherEmpire, StaticString newStateName, bool emitEvent, Empire instigator = null);
}
