/*
 * Builds an entity action order whose definition is fixed to the invisibility fleet action and
 * whose context is the CheckedOnFleetSpawn string, so callers supply only the empire and the fleet
 * GUID. Serialization is left entirely to OrderEntityAction.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderFinishSpawningInvisibleFleet : OrderEntityAction
{
	public OrderFinishSpawningInvisibleFleet(int empireIndex, GameEntityGUID fleetGUID) : base(empireIndex, InvisibilityFleetActionDefinition.ActionDefinitionReference, fleetGUID, OrderFinishSpawningInvisibleFleet.CheckedOnFleetSpawn)
	{
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderFinishSpawningInvisibleFleet.AuthenticationPath;
		}
	}

	public override string ToString()
	{
		// When no EntityAction object is attached, the text falls back to BaseToString plus the
		// initiator GUID, so an order known only by GUID can still be described.
		if (this.EntityAction != null)
		{
			return base.ToString();
		}
		return string.Format("{0}; InitiatorGUID:{1}", base.BaseToString(), this.InitiatorGUID);
	}

	public static Cyrotor.StaticString AuthenticationPath = "DeparmentOfLabour/OrderFinishSpawningInvisibleFleet";

	private static readonly Cyrotor.StaticString CheckedOnFleetSpawn = "CheckedOnFleetSpawn";
}
