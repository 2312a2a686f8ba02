/*
 * Order listing the empires to notify, with a message reference tied to a quest instance. The
 * empire indexes are written as an Int32 count followed by that many Int32 values, then the
 * message string and the quest id. Unpack reads the same sequence and bounds the count with
 * ReadElementCount before allocating.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderInformEmpires : Cyrotor.Unity.Game.Orders.Order
{
	public OrderInformEmpires(int[] empireIndexes, string messageReference, ulong questInstanceID)
	{
		this.EmpireIndexes = empireIndexes;
		this.MessageReference = messageReference;
		this.QuestInstanceID = questInstanceID;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderInformEmpires.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public int[] EmpireIndexes { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public string MessageReference { get; private set; }

	[Order.Flow(Order.Control.Server)]
	public ulong QuestInstanceID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndexes.Length);
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			writer.Write(this.EmpireIndexes[i]);
		}
		// BinaryWriter writes the string with a length prefix, which ReadString in Unpack relies
		// on; the reference must not be null at this point.
		writer.Write(this.MessageReference);
		writer.Write(this.QuestInstanceID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Each index occupies 4 bytes, so a count of 5 needs 20 bytes left in a seekable stream.
		int empireCount = OrderInformEmpires.ReadElementCount(reader, 4);
		this.EmpireIndexes = new int[empireCount];
		for (int i = 0; i < this.EmpireIndexes.Length; i++)
		{
			this.EmpireIndexes[i] = reader.ReadInt32();
		}
		this.MessageReference = reader.ReadString();
		this.QuestInstanceID = reader.ReadUInt64();
	}

	/// <summary>
	/// Negative counts always fail; oversize counts fail only when the stream can report its
	/// length.
	/// </summary>
	private static int ReadElementCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && (long)count * elementSize > stream.Length - stream.Position))
		{
			throw new InvalidDataException("Invalid element count: " + count);
		}
		return count;
	}

	public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderInformEmpires";
}
