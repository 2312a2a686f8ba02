/*
 * Carries a set of entity GUIDs and a local manpower amount; the second constructor wraps a single
 * GUID in a one-element array. Pack writes the GUID count, each GUID, then the amount, and Unpack
 * reads them in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTransferLocalManpower : Cyrotor.Unity.Game.Orders.Order
{
	public OrderTransferLocalManpower(GameEntityGUID[] guids, float localManpower)
	{
		// GUIDs must not be null, because Pack reads its Length without a check.
		Game.AssertNotNull(guids);
		this.GUIDs = guids;
		this.LocalManpower = localManpower;
	}

	public OrderTransferLocalManpower(GameEntityGUID guid, float localManpower) : this(new GameEntityGUID[]
	{
		guid
	}, localManpower)
	{
	}

	public static StaticString AuthenticationPath = "GameClient/OrderTransferLocalManpower";

	public override StaticString Path
	{
		get
		{
			return OrderTransferLocalManpower.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID[] GUIDs { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public float LocalManpower { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.GUIDs.Length);
		for (int i = 0; i < this.GUIDs.Length; i++)
		{
			writer.Write(this.GUIDs[i]);
		}
		writer.Write(this.LocalManpower);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int guidCount = reader.ReadInt32();
		// On seekable streams each GUID needs 8 bytes, so a count of 5 requires 40 bytes left. A
		// negative or larger count throws before the array is allocated.
		if (guidCount < 0 || (reader.BaseStream.CanSeek && (long)guidCount * 8L > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid guid count.");
		}
		this.GUIDs = new GameEntityGUID[guidCount];
		for (int i = 0; i < this.GUIDs.Length; i++)
		{
			this.GUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
		this.LocalManpower = reader.ReadSingle();
	}
}
