/*
 * Marks a set of target entities as invisible or visible for a set of empires. It packs the empire
 * indexes, the flag and the targets in that order after the base order fields. Unpack mirrors that
 * order and bounds each array count with ReadCount before allocating.
 */
using System.IO;
using Cyrotor;

public class OrderSetInvisibility : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderSetInvisibility";

	[Order.Flow(Order.Control.Disabled)]
	public int[] EmpireIndexes { get; private set; }

	[Order.Flow(Order.Control.Disabled)]
	public GameEntityGUID[] Targets { get; private set; }

	[Order.Flow(Order.Control.Disabled)]
	public bool Invisible { get; private set; }

	public override StaticString Path => OrderRevealEntities.AuthenticationPath;

	/// <summary>
	/// Both arrays are kept as given and must be non-null, since Pack reads their Length.
	/// </summary>
	public OrderSetInvisibility(int[] empireIndexes, bool invisible, GameEntityGUID[] targets)
	{
		EmpireIndexes = empireIndexes;
		Targets = targets;
		Invisible = invisible;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(EmpireIndexes.Length);
		for (int i = 0; i < EmpireIndexes.Length; i++)
		{
			writer.Write(EmpireIndexes[i]);
		}
		// The flag sits between the two arrays on the wire, so Unpack must read it after the
		// indexes and before the targets.
		writer.Write(Invisible);
		writer.Write(Targets.Length);
		for (int j = 0; j < Targets.Length; j++)
		{
			writer.Write(Targets[j]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Empire indexes are Int32s, so element size 4 is used here; the target GUIDs below use 8.
		int entryCount = ReadCount(reader, 4);
		EmpireIndexes = new int[entryCount];
		for (int i = 0; i < EmpireIndexes.Length; i++)
		{
			EmpireIndexes[i] = reader.ReadInt32();
		}
		Invisible = reader.ReadBoolean();
		entryCount = ReadCount(reader, 8);
		Targets = new GameEntityGUID[entryCount];
		for (int j = 0; j < Targets.Length; j++)
		{
			Targets[j] = reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Throws EndOfStreamException for a negative count or, on a seekable stream, for one the
	/// remaining bytes cannot hold. For example, with 10 bytes left and size 4, at most 2 is
	/// accepted.
	/// </summary>
	private static int ReadCount(BinaryReader reader, int elementSize)
	{
		int count = reader.ReadInt32();
		if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
		{
			throw new EndOfStreamException();
		}
		return count;
	}
}
