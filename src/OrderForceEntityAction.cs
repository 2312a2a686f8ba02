/*
 * Thin subclass of OrderEntityAction that forwards each of its four constructors unchanged to the
 * matching base constructor. It differs only in the authentication path it reports, so the order
 * is identified by a path of its own while all action data and serialization come from the base
 * class.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

public class OrderForceEntityAction : OrderEntityAction
{
	public OrderForceEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context, ulong linkedEntityActionId) : base(empireIndex, entityActionDefinition, initiator, context, linkedEntityActionId)
	{
	}

	public OrderForceEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context) : base(empireIndex, entityActionDefinition, initiator, context)
	{
	}

	public OrderForceEntityAction(int empireIndex, Cyrotor.StaticString actionDefinitionName, IEntityActionInitiator initiator, EntityActionContext context) : base(empireIndex, actionDefinitionName, initiator, context)
	{
	}

	public OrderForceEntityAction(int empireIndex, Cyrotor.StaticString actionDefinitionName, GameEntityGUID initiatorGUID) : base(empireIndex, actionDefinitionName, initiatorGUID)
	{
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderForceEntityAction.overridedAuthenticationPath;
		}
	}

	/// <summary>
	/// Private and reached only through Path, unlike the public AuthenticationPath fields of the
	/// other orders in this set.
	/// </summary>
	private static Cyrotor.StaticString overridedAuthenticationPath = "DeparmentOfLabour/OrderForceEntityAction";
}
