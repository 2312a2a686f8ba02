/*
 * Sets whether one game node counts as discovered for an empire, packing the node GUID and the
 * flag after the base order fields.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderSetGameNodeDiscoveryStatus : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSetGameNodeDiscoveryStatus";

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID NodeGUID { get; set; }

	[Order.Flow(Order.Control.Check)]
	public bool Discovered { get; private set; }

	public override StaticString Path => OrderRenamePlanet.AuthenticationPath;

	/// <summary>
	/// node must be non-null, or ArgumentNullException is thrown. Only the node's GUID is kept, and
	/// NodeGUID can still be reassigned later through its public setter.
	/// </summary>
	public OrderSetGameNodeDiscoveryStatus(int empireIndex, GameNode node, bool discovered)
		: base(empireIndex)
	{
		if (node == null)
		{
			throw new ArgumentNullException("node");
		}
		NodeGUID = node.GUID;
		Discovered = discovered;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(NodeGUID);
		writer.Write(Discovered);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		NodeGUID = reader.ReadUInt64();
		Discovered = reader.ReadBoolean();
	}

	public override string ToString()
	{
		// Prints Discovered before NodeGUID, the reverse of the packed order.
		return string.Format("{0}; Discovered:{1}, NodeGUID:{2}", base.ToString(), Discovered, NodeGUID);
	}
}
