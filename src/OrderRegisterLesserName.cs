/*
 * Pairs one name with an array of entity GUIDs. Pack writes the name first, then the GUID count,
 * then each GUID as a ulong, and Unpack reads them back in that order.
 */
using System.Collections.Generic;
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderRegisterLesserName : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRegisterLesserName";

	public override StaticString Path { get { return OrderRegisterLesserName.AuthenticationPath; } }

	[Order.Flow(Order.Control.Context)]
	public GameEntityGUID[] GUIDs { get; private set; }

	[Order.Flow(Order.Control.Context)]
	public StaticString Name { get; private set; }

	public OrderRegisterLesserName(GameEntityGUID[] guids, StaticString name)
	{
		this.GUIDs = guids;
		this.Name = name;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The StaticString is cast to string for BinaryWriter's length-prefixed string write,
		// which ReadString reverses in Unpack.
		writer.Write((string)this.Name);
		writer.Write(this.GUIDs.Length);
		for (int i = 0; i < this.GUIDs.Length; i++)
		{
			writer.Write((ulong)this.GUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Name = reader.ReadString();
		int guidCount = reader.ReadInt32();
		// A negative count read from the stream is rejected before anything is read or allocated;
		// a count of 0 yields an empty array.
		if (guidCount < 0)
		{
			throw new InvalidDataException("Negative GUID count.");
		}
		List<GameEntityGUID> guids = new List<GameEntityGUID>();
		for (int i = 0; i < guidCount; i++)
		{
			guids.Add((GameEntityGUID)reader.ReadUInt64());
		}
		this.GUIDs = guids.ToArray();
	}
}
