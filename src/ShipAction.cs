/// <summary>
/// Base for entity actions started by a ship; Ship returns the initiator cast to Ship, or null
/// otherwise.
/// </summary>
public abstract class ShipAction : EntityAction
{
	public Ship Ship
	{
		get
		{
			return base.Initiator as Ship;
		}
	}

	public ShipAction(ulong entityActionID, ShipActionDefinition definition, Ship ship, EntityActionContext context)
		: base(entityActionID, definition, ship, context)
	{
	}

	protected ShipAction()
	{
	}
}
