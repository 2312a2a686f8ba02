/*
 * Applies a named node effect to a set of target GUIDs and carries an extra GUID that can be given
 * at construction or assigned later. Pack writes the definition name, the target count and each
 * target, then the GUID; Unpack reads them back in that order into a fresh array.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;

public class OrderApplyNodeEffect : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderApplyNodeEffect";

	public OrderApplyNodeEffect(StaticString definitionName, GameEntityGUID[] targets)
	{
		this.Targets = targets;
		this.DefinitionName = definitionName;
	}

	public OrderApplyNodeEffect(StaticString definitionName, GameEntityGUID[] targets, GameEntityGUID guid) : this(definitionName, targets)
	{
		this.GUID = guid;
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplyNodeEffect.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public GameEntityGUID[] Targets { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString DefinitionName { get; private set; }

	/// <summary>
	/// When the two-argument constructor is used, GUID keeps its default value until it is
	/// assigned, and that default is still packed.
	/// </summary>
	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID GUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DefinitionName);
		// Targets must not be null because its Length is read; an empty array packs only a zero
		// count before the GUID.
		writer.Write(this.Targets.Length);
		for (int i = 0; i < this.Targets.Length; i++)
		{
			writer.Write(this.Targets[i]);
		}
		writer.Write(this.GUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		int targetCount = reader.ReadInt32();
		List<GameEntityGUID> targets = new List<GameEntityGUID>();
		for (int i = 0; i < targetCount; i++)
		{
			targets.Add(reader.ReadUInt64());
		}
		this.Targets = targets.ToArray();
		this.GUID = reader.ReadUInt64();
	}
}
