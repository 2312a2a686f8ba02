/*
 * Describes a minigame to start: its entity GUID, a definition name and an array of node
 * positions, all set by the constructor. Pack and Unpack mirror each other field for field. The
 * array is written as an int count followed by each element through NodePosition's own serializer.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderStartMinigame : Cyrotor.Unity.Game.Orders.Order
{
	public OrderStartMinigame(GameEntityGUID minigameGUID, StaticString definition, NodePosition[] nodePositions)
	{
		this.MinigameGUID = minigameGUID;
		this.DefinitionName = definition;
		this.NodePositions = nodePositions;
	}

	public static StaticString AuthenticationPath = "GameServer/OrderStartKingOfTheHillMinigame";

	public override StaticString Path
	{
		get
		{
			return OrderStartMinigame.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Registration)]
	public GameEntityGUID MinigameGUID { get; private set; }

	[Order.Flow(Order.Control.Registration)]
	public StaticString DefinitionName { get; private set; }

	[Order.Flow(Order.Control.Registration)]
	public NodePosition[] NodePositions { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.MinigameGUID);
		writer.Write(this.DefinitionName);
		// NodePositions must not be null here. The count prefix lets Unpack size the array before
		// it reads any element.
		writer.Write(this.NodePositions.Length);
		for (int i = 0; i < this.NodePositions.Length; i++)
		{
			NodePosition.Serialize(writer, this.NodePositions[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MinigameGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DefinitionName = reader.ReadString();
		int nodePositionCount = reader.ReadInt32();
		// Rejects negative counts, and on seekable streams any count larger than the bytes left,
		// treating each node as at least one byte; for example, 50 remaining bytes with a count of
		// 60 throws before the array is allocated.
		if (nodePositionCount < 0 || (reader.BaseStream.CanSeek && (long)nodePositionCount > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid node position count.");
		}
		this.NodePositions = new NodePosition[nodePositionCount];
		for (int i = 0; i < nodePositionCount; i++)
		{
			this.NodePositions[i] = NodePosition.Deserialize(reader);
		}
	}
}
