/*
 * Builds from a definition or its name, an initiator or its GUID, and an optional context, flag
 * and linked action id, and every constructor ends in the one that stores name and GUID. Pack
 * writes name, GUID, linked id, flag and a has-context bool, then the context's type name and its
 * own fields when one is present; Unpack mirrors this and recreates the context by reflection.
 */
using System;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Asks the labour department to start an entity action: the definition by name, the initiator by
/// GUID, and an optional context. The context travels with its type name so the receiver can rebuild it.
/// </summary>
public class OrderEntityAction : Order
{
	public static StaticString AuthenticationPath = "DeparmentOfLabour/OrderEntityAction";

	/// <summary>
	/// Dereferences both the definition and the initiator, so neither may be null.
	/// </summary>
	public OrderEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context, ulong linkedEntityActionId) : this(empireIndex, entityActionDefinition.Name, initiator.GUID)
	{
		this.Context = context;
		this.LinkedEntityActionId = linkedEntityActionId;
	}

	/// <summary>
	/// Passes only the name on, so the context defaults to null and the linked id stays 0.
	/// </summary>
	public OrderEntityAction(int empireIndex, EntityActionDefinition entityActionDefinition, IEntityActionInitiator initiator, EntityActionContext context = null) : this(empireIndex, entityActionDefinition.Name, initiator, context)
	{
	}

	public OrderEntityAction(int empireIndex, StaticString actionDefinitionName, IEntityActionInitiator initiator, EntityActionContext context) : this(empireIndex, actionDefinitionName, initiator.GUID)
	{
		this.Context = context;
	}

	public OrderEntityAction(int empireIndex, StaticString actionDefinitionName, GameEntityGUID initiatorGUID) : base(empireIndex)
	{
		this.ActionDefinitionName = actionDefinitionName;
		this.InitiatorGUID = initiatorGUID;
	}

	public OrderEntityAction(int empireIndex, StaticString actionDefinitionName, GameEntityGUID initiatorGUID, StaticString flag) : this(empireIndex, actionDefinitionName, initiatorGUID)
	{
		this.Flag = flag;
	}

	public override StaticString Path
	{
		get
		{
			return OrderEntityAction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Any)]
	public StaticString ActionDefinitionName { get; private set; }

	[Order.Flow(Order.Control.Any)]
	public GameEntityGUID InitiatorGUID { get; private set; }

	[Order.Flow(Order.Control.Any)]
	public EntityActionContext Context { get; set; }

	[Order.Flow(Order.Control.Any)]
	public ulong LinkedEntityActionId { get; private set; }

	[Order.Flow(Order.Control.Any)]
	public StaticString Flag { get; set; }

	public bool HasALinkedEntityAction
	{
		get
		{
			// Zero means no link, so a linked action id of 0 cannot be told apart from none.
			return this.LinkedEntityActionId != 0UL;
		}
	}

	/// <summary>
	/// Set by the processor once the action is built.
	/// </summary>
	public EntityAction EntityAction { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null name or flag is written as an empty string so the reader always finds a string
		// there.
		writer.Write((string)this.ActionDefinitionName ?? string.Empty);
		writer.Write((ulong)this.InitiatorGUID);
		writer.Write(this.LinkedEntityActionId);
		writer.Write((string)this.Flag ?? string.Empty);
		writer.Write(this.Context != null);
		if (this.Context != null)
		{
			// The assembly-qualified name lets Type.GetType find the context's concrete type on
			// the reading side. The context's Serialize and Deserialize must match, since nothing
			// marks where its fields end.
			writer.Write(this.Context.GetType().AssemblyQualifiedName);
			this.Context.Serialize(writer);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ActionDefinitionName = reader.ReadString();
		this.InitiatorGUID = (GameEntityGUID)reader.ReadUInt64();
		this.LinkedEntityActionId = reader.ReadUInt64();
		string serializedFlag = reader.ReadString();
		// An empty flag is read back as null, so null and empty flags come back alike.
		this.Flag = string.IsNullOrEmpty(serializedFlag) ? null : (StaticString)serializedFlag;
		this.Context = null;
		if (reader.ReadBoolean())
		{
			Type contextType = Type.GetType(reader.ReadString(), true);
			// The true argument allows a non-public parameterless constructor, and GetType with
			// true throws when the type can't be found.
			this.Context = (EntityActionContext)Activator.CreateInstance(contextType, true);
			this.Context.Deserialize(reader);
		}
	}

	public override string ToString()
	{
		return string.Format("{0}; Action:{1}, Initiator:{2}", base.ToString(), this.ActionDefinitionName, this.InitiatorGUID);
	}

	/// <summary>
	/// The order's own description, without the action's.
	/// </summary>
	protected string BaseToString()
	{
		// Here base.ToString calls Order's version, bypassing the override above.
		return base.ToString();
	}
}
