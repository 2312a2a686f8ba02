/*
 * Order adding an empire to an alliance identified by GUID, together with a list of war instance
 * GUIDs to destroy. The constructor starts that list empty, so Pack does not see null unless a
 * caller assigns it. Pack writes the GUID, the empire index, then a count-prefixed list of 64-bit
 * GUIDs, and Unpack mirrors that order with a bounds-checked count.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderJoinAlliance : Cyrotor.Unity.Game.Orders.Order
{
	/// <summary>
	/// No empire index goes to the base constructor; the index is kept in this order's own
	/// EmpireIndex property.
	/// </summary>
	public OrderJoinAlliance(GameEntityGUID guid, int empireIndex)
	{
		this.GUID = guid;
		this.EmpireIndex = empireIndex;
		// An empty array packs as a zero count, and Unpack turns a zero count back into an empty
		// array rather than null.
		this.WarInstancesToDestroyGUIDs = new GameEntityGUID[0];
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderJoinAlliance.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID GUID { get; private set; }

	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID[] WarInstancesToDestroyGUIDs { get; set; }

	[Order.Flow(Order.Control.Server)]
	public int EmpireIndex { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.GUID);
		writer.Write(this.EmpireIndex);
		writer.Write(this.WarInstancesToDestroyGUIDs.Length);
		for (int i = 0; i < this.WarInstancesToDestroyGUIDs.Length; i++)
		{
			writer.Write((ulong)this.WarInstancesToDestroyGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.GUID = (GameEntityGUID)reader.ReadUInt64();
		this.EmpireIndex = reader.ReadInt32();
		this.WarInstancesToDestroyGUIDs = new GameEntityGUID[OrderJoinAlliance.ReadElementCount(reader, 8)];
		for (int i = 0; i < this.WarInstancesToDestroyGUIDs.Length; i++)
		{
			this.WarInstancesToDestroyGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	public override string ToString()
	{
		// The war instance list is left out of this text.
		return string.Format("{0}; GUID:{1}, EmpireIndex:{2}", base.ToString(), this.GUID, this.EmpireIndex);
	}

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

	public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderJoinAlliance";
}
