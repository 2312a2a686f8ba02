using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Places a hacking viewer on a node, linked to the hacking program that placed it.
/// </summary>
public class OrderPlaceHackingViewer : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderPlaceHackingViewer";

	public OrderPlaceHackingViewer(int empireIndex) : base(empireIndex)
	{
	}

	public OrderPlaceHackingViewer(int empireIndex, NodePosition nodePosition, GameEntityGUID linkedProgramGUID) : base(empireIndex)
	{
		this.NodePosition = nodePosition;
		this.LinkedProgramGUID = linkedProgramGUID;
	}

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
		base.Pack(writer);
		writer.Write((ulong)this.LinkedProgramGUID);
		writer.Write((ulong)this.GUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.LinkedProgramGUID = reader.ReadUInt64();
		this.GUID = reader.ReadUInt64();
	}
}
