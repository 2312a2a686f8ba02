/*
 * Order naming a fleet and the mining probes it is to attack, and carrying a map of gains per
 * resource. Pack writes the fleet GUID, the probe count and GUIDs, then the gain count and (name,
 * amount) pairs, and Unpack reads the same sequence back.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Makes a fleet destroy mining probes; the processor records what the attacker gains.
/// </summary>
public class OrderAttackMiningProbes : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheTreasury/OrderAttackMiningProbes";

	public OrderAttackMiningProbes()
	{
	}

	public OrderAttackMiningProbes(int empireIndex, GameEntityGUID fleetGUID, GameEntityGUID[] miningProbeGUIDs)
		: base(empireIndex)
	{
		this.FleetGUID = fleetGUID;
		this.MiningProbeGUIDs = miningProbeGUIDs;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAttackMiningProbes.AuthenticationPath;
		}
	}

	public GameEntityGUID FleetGUID { get; set; }

	public GameEntityGUID[] MiningProbeGUIDs { get; set; }

	/// <summary>
	/// Starts empty and is not replaced by the code shown, so Pack can read its Count without a
	/// null check.
	/// </summary>
	public Dictionary<StaticString, float> Gains { get; private set; } = new Dictionary<StaticString, float>();

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.FleetGUID);
		// A null probe array is written as a count of 0 and comes back as an empty array.
		writer.Write(this.MiningProbeGUIDs != null ? this.MiningProbeGUIDs.Length : 0);
		for (int index = 0; this.MiningProbeGUIDs != null && index < this.MiningProbeGUIDs.Length; index++)
		{
			writer.Write((ulong)this.MiningProbeGUIDs[index]);
		}
		writer.Write(this.Gains.Count);
		foreach (KeyValuePair<StaticString, float> gain in this.Gains)
		{
			writer.Write((string)gain.Key);
			writer.Write(gain.Value);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FleetGUID = reader.ReadUInt64();
		this.MiningProbeGUIDs = new GameEntityGUID[reader.ReadInt32()];
		for (int index = 0; index < this.MiningProbeGUIDs.Length; index++)
		{
			this.MiningProbeGUIDs[index] = reader.ReadUInt64();
		}
		// Cleared before reading, so an order reused for unpacking holds only the gains it reads.
		this.Gains.Clear();
		int count = reader.ReadInt32();
		for (int index = 0; index < count; index++)
		{
			StaticString resourceName = reader.ReadString();
			// The indexer keeps the last amount if a resource name repeats.
			this.Gains[resourceName] = reader.ReadSingle();
		}
	}
}
