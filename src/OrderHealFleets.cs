/*
 * Order to heal a set of fleets by an amount, optionally including the hero ship. Pack writes the
 * amount, the flag, then a length-prefixed list of 64-bit GUIDs. Unpack reads them back in that
 * order and validates the list length through ReadElementCount before allocating the array.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class OrderHealFleets : Cyrotor.Unity.Game.Orders.Order
{
	public OrderHealFleets(GameEntityGUID[] fleetGUIDs, float amount, bool includeHeroShip)
	{
		this.FleetGUIDs = fleetGUIDs;
		this.Amount = amount;
		this.IncludeHeroShip = includeHeroShip;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderHealFleets.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public float Amount { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID[] FleetGUIDs { get; private set; }

	[Order.Flow(Order.Control.Client)]
	public bool IncludeHeroShip { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Amount);
		writer.Write(this.IncludeHeroShip);
		// The length prefix lets Unpack size the array; FleetGUIDs must be non-null here because
		// its Length is read directly.
		writer.Write(this.FleetGUIDs.Length);
		for (int i = 0; i < this.FleetGUIDs.Length; i++)
		{
			writer.Write((ulong)this.FleetGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Amount = reader.ReadSingle();
		this.IncludeHeroShip = reader.ReadBoolean();
		// 8 is the byte size of each GUID as written by Pack.
		int fleetCount = OrderHealFleets.ReadElementCount(reader, 8);
		this.FleetGUIDs = new GameEntityGUID[fleetCount];
		for (int i = 0; i < this.FleetGUIDs.Length; i++)
		{
			this.FleetGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	/// <summary>
	/// Reads an Int32 count and throws InvalidDataException when it is negative or, for a seekable
	/// stream, when count times elementSize exceeds the bytes left. Example: count 3 with
	/// elementSize 8 needs 24 bytes, so it throws if only 16 remain. The long cast keeps the
	/// product from overflowing int for large counts. A non-seekable stream gets only the
	/// negativity check.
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

	public static Cyrotor.StaticString AuthenticationPath = "GameServer/OrderHealFleets";
}
