/*
 * Requests a time bubble of a named definition on a node identified by GUID. Pack and Unpack carry
 * the definition name, the node GUID and the bubble GUID, in that order, after the base order's
 * data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a time bubble of a definition on a game node; the preprocessor fixes its GUID.
/// </summary>
public class OrderCreateTimeBubble : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderCreateTimeBubble";

	public OrderCreateTimeBubble()
	{
	}

	/// <summary>
	/// Sets only the definition and the node, while GUID stays at its default.
	/// </summary>
	public OrderCreateTimeBubble(int empireIndex, StaticString definitionName, GameEntityGUID nodeGUID)
		: base(empireIndex)
	{
		this.DefinitionName = definitionName;
		this.NodeGUID = nodeGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateTimeBubble.AuthenticationPath;
		}
	}

	public StaticString DefinitionName { get; set; }

	public GameEntityGUID NodeGUID { get; set; }

	public GameEntityGUID GUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null definition name is written as an empty string, so the write does not throw.
		writer.Write((string)this.DefinitionName ?? string.Empty);
		writer.Write((ulong)this.NodeGUID);
		writer.Write((ulong)this.GUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DefinitionName = reader.ReadString();
		this.NodeGUID = reader.ReadUInt64();
		this.GUID = reader.ReadUInt64();
	}
}
