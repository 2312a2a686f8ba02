/*
 * Carries the data for reinforcing a pirate fleet: the fleet GUID, a reinforcements stock, ship
 * amounts by name, descriptor names, a mission name and GUID, and the GUIDs of ships. Pack writes
 * the empire index and these fields after the base order data. Unpack reads them in exactly that
 * order.
 */
using System.IO;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Reinforces a pirate fleet; the server picks the new ships and the fleet's mission.
/// </summary>
public class OrderRetrofitPirateFleet : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRetrofitPirateFleet";

	public OrderRetrofitPirateFleet(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRetrofitPirateFleet.AuthenticationPath;
		}
	}

	public GameEntityGUID FleetGUID { get; set; }

	public float ReinforcementsStock { get; set; }

	public Dictionary<StaticString, int> ShipAmountsByName { get; set; }

	public StaticString[] DescriptorNames { get; set; }

	public StaticString MissionName { get; set; }

	public GameEntityGUID MissionGUID { get; set; }

	public GameEntityGUID[] ShipGUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.FleetGUID);
		// The stock is a float, written as 4 bytes and read back with ReadSingle.
		writer.Write(this.ReinforcementsStock);
		// Each collection is prefixed by its size, with -1 for null, so null and empty collections
		// stay apart after Unpack. A dictionary of two entries writes 2, then a name and an amount
		// for each entry, with a null or empty name sent as the empty string.
		writer.Write((this.ShipAmountsByName != null) ? this.ShipAmountsByName.Count : -1);
		if (this.ShipAmountsByName != null)
		{
			foreach (KeyValuePair<StaticString, int> pair in this.ShipAmountsByName)
			{
				writer.Write(StaticString.IsNullOrEmpty(pair.Key) ? string.Empty : pair.Key.ToString());
				writer.Write(pair.Value);
			}
		}
		writer.Write((this.DescriptorNames != null) ? this.DescriptorNames.Length : -1);
		for (int index = 0; this.DescriptorNames != null && index < this.DescriptorNames.Length; index++)
		{
			writer.Write(StaticString.IsNullOrEmpty(this.DescriptorNames[index]) ? string.Empty : this.DescriptorNames[index].ToString());
		}
		// The mission name sits between the descriptor names and the mission GUID, and Unpack
		// reads it at that same place.
		writer.Write(StaticString.IsNullOrEmpty(this.MissionName) ? string.Empty : this.MissionName.ToString());
		writer.Write((ulong)this.MissionGUID);
		writer.Write((this.ShipGUIDs != null) ? this.ShipGUIDs.Length : -1);
		for (int index = 0; this.ShipGUIDs != null && index < this.ShipGUIDs.Length; index++)
		{
			writer.Write((ulong)this.ShipGUIDs[index]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.FleetGUID = reader.ReadUInt64();
		this.ReinforcementsStock = reader.ReadSingle();
		int shipAmountsByNameCount = reader.ReadInt32();
		// Entries are stored through the indexer, so a key read twice keeps the later amount
		// instead of throwing.
		this.ShipAmountsByName = (shipAmountsByNameCount >= 0) ? new Dictionary<StaticString, int>() : null;
		for (int index = 0; index < shipAmountsByNameCount; index++)
		{
			StaticString key = reader.ReadString();
			this.ShipAmountsByName[key] = reader.ReadInt32();
		}
		int descriptorNamesLength = reader.ReadInt32();
		this.DescriptorNames = (descriptorNamesLength >= 0) ? new StaticString[descriptorNamesLength] : null;
		for (int index = 0; index < descriptorNamesLength; index++)
		{
			this.DescriptorNames[index] = reader.ReadString();
		}
		this.MissionName = reader.ReadString();
		this.MissionGUID = reader.ReadUInt64();
		int shipGUIDsLength = reader.ReadInt32();
		this.ShipGUIDs = (shipGUIDsLength >= 0) ? new GameEntityGUID[shipGUIDsLength] : null;
		for (int index = 0; index < shipGUIDsLength; index++)
		{
			this.ShipGUIDs[index] = reader.ReadUInt64();
		}
	}
}
