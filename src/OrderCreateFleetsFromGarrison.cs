/*
 * Requests splitting ships out of a garrison at a node position into fleets. The sender supplies
 * the garrison GUID and the ship GUIDs, while the constructor leaves Fleets unset; once filled,
 * Fleets lists each resulting fleet with its ships. Pack writes the position's node index, the
 * garrison, the ship list and then each fleet through FleetDescription.Serialize. Unpack reads the
 * same layout back and builds each fleet with the struct's reading constructor.
 */
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderCreateFleetsFromGarrison : Order
{
	/// <summary>
	/// Describes one fleet and its ships. It is serialised as an 8-byte fleet GUID, a 4-byte ship
	/// count and 8 bytes per ship.
	/// </summary>
	public struct FleetDescription : IBinarySerializable
	{
		public GameEntityGUID FleetGUID;

		public GameEntityGUID[] ShipGUIDs;

		/// <summary>
		/// The fields are assigned first because a struct constructor must initialise every field
		/// before calling an instance method such as Deserialize.
		/// </summary>
		public FleetDescription(BinaryReader reader)
		{
			FleetGUID = GameEntityGUID.Zero;
			ShipGUIDs = null;
			Deserialize(reader);
		}

		public FleetDescription(GameEntityGUID fleetGUID, GameEntityGUID[] shipGUIDs)
		{
			FleetGUID = fleetGUID;
			ShipGUIDs = shipGUIDs;
		}

		public void Deserialize(BinaryReader reader)
		{
			FleetGUID = (GameEntityGUID)reader.ReadUInt64();
			// Uses the outer class's ReadCount to validate the ship count before allocating the
			// array.
			ShipGUIDs = new GameEntityGUID[ReadCount(reader, 8)];
			for (int i = 0; i < ShipGUIDs.Length; i++)
			{
				ShipGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
			}
		}

		public void Serialize(BinaryWriter writer)
		{
			writer.Write((ulong)FleetGUID);
			// ShipGUIDs must be set before Serialize is called, since its Length is read
			// unconditionally.
			writer.Write(ShipGUIDs.Length);
			for (int i = 0; i < ShipGUIDs.Length; i++)
			{
				writer.Write((ulong)ShipGUIDs[i]);
			}
		}
	}

	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleetFromGarrison";

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.ServerRead)]
	public NodePosition Position
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public GameEntityGUID GarrisonGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public GameEntityGUID[] ShipGUIDs
	{
		get;
		private set;
	}

	[Flow(Order.Control.ClientRead)]
	public FleetDescription[] Fleets
	{
		get;
		set;
	}

	public OrderCreateFleetsFromGarrison(int empireIndex, GameEntityGUID garrisonGuid, GameEntityGUID[] shipGUIDs, NodePosition position)
		: base(empireIndex)
	{
		GarrisonGUID = garrisonGuid;
		Position = position;
		ShipGUIDs = shipGUIDs;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(Position.NodeIndex);
		writer.Write((ulong)GarrisonGUID);
		writer.Write(ShipGUIDs.Length);
		for (uint shipIndex = 0u; shipIndex < ShipGUIDs.Length; shipIndex++)
		{
			writer.Write((ulong)ShipGUIDs[shipIndex]);
		}
		// A null Fleets is written as count zero, so the receiver gets an empty array.
		writer.Write((Fleets != null) ? Fleets.Length : 0);
		if (Fleets != null)
		{
			for (uint fleetIndex = 0u; fleetIndex < Fleets.Length; fleetIndex++)
			{
				Fleets[fleetIndex].Serialize(writer);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// The node index is read as a 16-bit value and wrapped in a new NodePosition.
		Position = new NodePosition(reader.ReadInt16());
		GarrisonGUID = (GameEntityGUID)reader.ReadUInt64();
		ShipGUIDs = new GameEntityGUID[ReadCount(reader, 8)];
		for (int i = 0; i < ShipGUIDs.Length; i++)
		{
			ShipGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
		// 12 bytes is the smallest possible FleetDescription: an 8-byte fleet GUID plus a 4-byte
		// ship count with no ships.
		Fleets = new FleetDescription[ReadCount(reader, 12)];
		for (int j = 0; j < Fleets.Length; j++)
		{
			Fleets[j] = new FleetDescription(reader);
		}
	}

	private static int ReadCount(BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
		{
			throw new InvalidDataException("Invalid element count.");
		}
		return count;
	}

	/// <summary>
	/// Shows the garrison, the ships in brackets, the position, and the number of fleets, which is
	/// 0 when Fleets is null.
	/// </summary>
	public override string ToString()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.AppendFormat("{0}; GarrisonGUID:{1}, ShipGUIDs: [", base.ToString(), GarrisonGUID);
		for (int i = 0; i < ShipGUIDs.Length; i++)
		{
			if (i > 0)
			{
				stringBuilder.AppendFormat(", {0}", ShipGUIDs[i]);
			}
			else
			{
				stringBuilder.Append((ulong)ShipGUIDs[i]);
			}
		}
		stringBuilder.AppendFormat("], Position:{0}, Fleets:{1}", Position, (Fleets != null) ? Fleets.Length : 0);
		return stringBuilder.ToString();
	}
}
