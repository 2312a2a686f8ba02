/*
 * Carries a request to spawn a pirate fleet at a node position for an empire and an action id,
 * plus an optional block describing the spawned fleet. Pack writes the empire index, action id and
 * node position, then a boolean flag. When ShipAmountsByName is set, the flag is true and ship
 * amounts, fleet GUID, mission GUID, ship GUIDs and descriptor names follow. Unpack fills that
 * block only when the flag is true, validating each count before allocating.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderSpawnPirateFleetForAttack : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = new StaticString("GameServer/OrderSpawnPirateFleetForAttack");

	public int EmpireIndex { get; set; }

	public ulong ActionId { get; set; }

	public NodePosition NodePosition { get; set; }

	[Flow(Control.ServerRequested)]
	public GameEntityGUID FleetGUID { get; set; }

	[Flow(Control.ServerRequested)]
	public GameEntityGUID MissionGUID { get; set; }

	[Flow(Control.ServerRequested)]
	public Dictionary<StaticString, int> ShipAmountsByName { get; set; }

	[Flow(Control.ServerRequested)]
	public GameEntityGUID[] ShipGUIDs { get; set; }

	[Flow(Control.ServerRequested)]
	public StaticString[] DescriptorNames { get; set; }

	public OrderSpawnPirateFleetForAttack(int empireIndex, ulong actionId, NodePosition nodePosition)
	{
		this.EmpireIndex = empireIndex;
		this.ActionId = actionId;
		this.NodePosition = nodePosition;
	}

	public override StaticString Path
	{
		get
		{
			return OrderSpawnPirateFleetForAttack.AuthenticationPath;
		}
	}

	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.ActionId);
		NodePosition.Serialize(writer, this.NodePosition);
		// The flag depends only on ShipAmountsByName, yet the true branch also reads
		// ShipGUIDs.Length and DescriptorNames.Length, so those must be set whenever
		// ShipAmountsByName is.
		if (this.ShipAmountsByName == null)
		{
			writer.Write(false);
		}
		else
		{
			writer.Write(true);
			writer.Write(this.ShipAmountsByName.Count);
			// Entries go out in the dictionary's enumeration order; the reader does not depend on
			// that order because it rebuilds a dictionary.
			foreach (KeyValuePair<StaticString, int> shipAmount in this.ShipAmountsByName)
			{
				writer.Write((string)shipAmount.Key);
				writer.Write(shipAmount.Value);
			}
			writer.Write((ulong)this.FleetGUID);
			writer.Write((ulong)this.MissionGUID);
			writer.Write(this.ShipGUIDs.Length);
			for (int i = 0; i < this.ShipGUIDs.Length; i++)
			{
				writer.Write((ulong)this.ShipGUIDs[i]);
			}
			writer.Write(this.DescriptorNames.Length);
			for (int j = 0; j < this.DescriptorNames.Length; j++)
			{
				writer.Write((string)this.DescriptorNames[j]);
			}
		}
	}

	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ActionId = reader.ReadUInt64();
		this.NodePosition = NodePosition.Deserialize(reader);
		if (reader.ReadBoolean())
		{
			int shipAmountCount = reader.ReadInt32();
			// Each entry is at least 5 bytes: one for the shortest string length prefix and four
			// for the int. So 12 remaining bytes allow at most 2 entries.
			EnsureAvailable(reader, shipAmountCount, sizeof(byte) + sizeof(int));
			this.ShipAmountsByName = new Dictionary<StaticString, int>(shipAmountCount);
			for (int i = 0; i < shipAmountCount; i++)
			{
				StaticString key = (StaticString)reader.ReadString();
				int value = reader.ReadInt32();
				// Indexer assignment means a repeated key keeps its last value instead of
				// throwing.
				this.ShipAmountsByName[key] = value;
			}
			this.FleetGUID = reader.ReadUInt64();
			this.MissionGUID = reader.ReadUInt64();
			int shipCount = reader.ReadInt32();
			EnsureAvailable(reader, shipCount, sizeof(ulong));
			this.ShipGUIDs = new GameEntityGUID[shipCount];
			for (int j = 0; j < this.ShipGUIDs.Length; j++)
			{
				this.ShipGUIDs[j] = reader.ReadUInt64();
			}
			int descriptorCount = reader.ReadInt32();
			// A descriptor name can be an empty string, so one byte per name is the smallest bound
			// that can be checked here.
			EnsureAvailable(reader, descriptorCount, sizeof(byte));
			this.DescriptorNames = new StaticString[descriptorCount];
			for (int k = 0; k < this.DescriptorNames.Length; k++)
			{
				this.DescriptorNames[k] = (StaticString)reader.ReadString();
			}
		}
	}

	private static void EnsureAvailable(System.IO.BinaryReader reader, int count, int elementSize)
	{
		if (count < 0 || (reader.BaseStream.CanSeek && count > (reader.BaseStream.Length - reader.BaseStream.Position) / elementSize))
		{
			throw new System.IO.EndOfStreamException();
		}
	}
}
