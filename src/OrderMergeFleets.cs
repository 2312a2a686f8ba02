/*
 * Order merging a set of fleets of an empire, optionally into a given destination fleet. The
 * constructors accept GUIDs either as GameEntityGUID or as raw ulong values and reject a null
 * source array; the two-argument form uses GameEntityGUID.Zero as the destination. Pack writes the
 * destination first, then a count-prefixed list of 64-bit GUIDs, and Unpack reads the same order
 * with the count checked by ReadElementCount.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.IO;
using System.Linq;
using System.Text;

public class OrderMergeFleets : Order
{
	public OrderMergeFleets(int empireIndex, GameEntityGUID[] fleetsGuid, GameEntityGUID destinationFleetGuid) : base(empireIndex)
	{
		if (fleetsGuid == null)
		{
			// Thrown here so a null list fails at construction, before Pack or ToString read
			// FleetsGUID.Length.
			throw new NullReferenceException("fleetsGuid");
		}
		this.DestinationFleetGUID = destinationFleetGuid;
		this.FleetsGUID = fleetsGuid;
	}

	/// <summary>
	/// GameEntityGUID.Zero is passed when the caller names no destination.
	/// </summary>
	public OrderMergeFleets(int empireIndex, GameEntityGUID[] fleetsGuid) : this(empireIndex, fleetsGuid, GameEntityGUID.Zero)
	{
	}

	public OrderMergeFleets(int empireIndex, ulong[] fleetsGuid, ulong destinationFleetGuid) : base(empireIndex)
	{
		if (fleetsGuid == null)
		{
			throw new NullReferenceException("fleetsGuid");
		}
		this.DestinationFleetGUID = (GameEntityGUID)destinationFleetGuid;
		GameEntityGUID[] convertedFleetGuids = new GameEntityGUID[fleetsGuid.Length];
		for (int i = 0; i < fleetsGuid.Length; i++)
		{
			// Each raw value is cast one by one into a new array; the source array itself is not
			// stored.
			convertedFleetGuids[i] = (GameEntityGUID)fleetsGuid[i];
		}
		this.FleetsGUID = convertedFleetGuids;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderMergeFleets.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID[] FleetsGUID { get; private set; }

	[Order.Flow(Order.Control.Client, IsOptional = true)]
	[Order.Flow(Order.Control.Both)]
	public GameEntityGUID DestinationFleetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.DestinationFleetGUID);
		writer.Write(this.FleetsGUID.Length);
		for (int i = 0; i < this.FleetsGUID.Length; i++)
		{
			writer.Write((ulong)this.FleetsGUID[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DestinationFleetGUID = (GameEntityGUID)reader.ReadUInt64();
		// An element size of 8 matches the ulong written for each fleet in Pack.
		this.FleetsGUID = new GameEntityGUID[OrderMergeFleets.ReadElementCount(reader, 8)];
		for (int i = 0; i < this.FleetsGUID.Length; i++)
		{
			this.FleetsGUID[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("{0}; DestinationFleetGUID:{1}, FleetGUIDs: ", base.ToString(), this.DestinationFleetGUID);
		// A separator goes before every element except the first, giving text such as FleetGUIDs:
		// 11, 12, 13.
		for (int i = 0; i < this.FleetsGUID.Length; i++)
		{
			if (i > 0)
			{
				stringBuilder.AppendFormat(", {0}", this.FleetsGUID[i]);
			}
			else
			{
				stringBuilder.Append((ulong)this.FleetsGUID[i]);
			}
		}
		return stringBuilder.ToString();
	}

	/// <summary>
	/// Rejects negative counts and, on seekable streams, counts whose bytes exceed what is left;
	/// the long product avoids int overflow.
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

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfDefense/OrderMergeFleets";
}
