/*
 * Defines an order that places a hacking viewer at a node position, tied to a linked program by
 * GUID. Path returns the shared AuthenticationPath, and Pack and Unpack carry the order across a
 * binary stream.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Places a hacking viewer on a node, linked to the hacking program that placed it.
/// </summary>
public class OrderPlaceHackingViewer : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderPlaceHackingViewer";

	/// <summary>
	/// Builds an order with only the empire set; the position and GUIDs keep their defaults until
	/// assigned.
	/// </summary>
	public OrderPlaceHackingViewer(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderPlaceHackingViewer(int empireIndex, NodePosition nodePosition, GameEntityGUID linkedProgramGUID)
	{
		this.EmpireIndex = empireIndex;
		this.NodePosition = nodePosition;
		this.LinkedProgramGUID = linkedProgramGUID;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderPlaceHackingViewer.AuthenticationPath;
		}
	}

	public NodePosition NodePosition { get; set; }

	public GameEntityGUID LinkedProgramGUID { get; set; }

	public GameEntityGUID GUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		// The base fields come first, then EmpireIndex, LinkedProgramGUID and GUID, each GUID as a
		// ulong. NodePosition is not written.
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.LinkedProgramGUID);
		writer.Write((ulong)this.GUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		// Reads in exactly the order Pack wrote, so a change to one method must be mirrored in the
		// other.
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.LinkedProgramGUID = reader.ReadUInt64();
		this.GUID = reader.ReadUInt64();
	}
}
