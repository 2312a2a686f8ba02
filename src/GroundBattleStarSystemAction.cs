using Cyrotor.Serialization;

/// <summary>
/// Star system action of a ground battle on a colonized star system; its context holds the GUID of the
/// entity the battle is fought against.
/// </summary>
public class GroundBattleStarSystemAction : StarSystemAction, ISerializable
{
	public GroundBattleStarSystemAction(ulong entityActionID, GroundBattleStarSystemActionDefinition definition, ColonizedStarSystem initiator, EntityActionContext_GUID context)
		: base(entityActionID, definition, initiator, context)
	{
	}

	public GroundBattleStarSystemAction()
	{
	}

	public GroundBattleStarSystemActionDefinition GroundBattleStarSystemActionDefinition
	{
		get
		{
			return base.Definition as GroundBattleStarSystemActionDefinition;
		}
	}
}
