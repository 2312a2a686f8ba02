/*
 * Carries an empire's enrollment: the influence it costs, the manpower it gains and a growth cost
 * per star system GUID, packed after the base fields in that order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Enrolls population growth into manpower; the preprocessor fixes the costs per star system.
/// </summary>
public class OrderEnroll : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderEnroll";

	public OrderEnroll()
	{
	}

	public OrderEnroll(int empireIndex)
		: base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderEnroll.AuthenticationPath;
		}
	}

	public float InfluenceCost { get; set; }

	public float ManpowerGain { get; set; }

	public Dictionary<GameEntityGUID, float> SystemGrowthCostByGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.InfluenceCost);
		writer.Write(this.ManpowerGain);
		// A null map writes count 0, and Unpack always builds a dictionary, so null comes back
		// empty.
		writer.Write(this.SystemGrowthCostByGUID != null ? this.SystemGrowthCostByGUID.Count : 0);
		if (this.SystemGrowthCostByGUID != null)
		{
			// Each pair takes 12 bytes, an 8-byte GUID then a 4-byte float, so two systems add 4 +
			// 24 bytes.
			foreach (KeyValuePair<GameEntityGUID, float> systemGrowthCost in this.SystemGrowthCostByGUID)
			{
				writer.Write((ulong)systemGrowthCost.Key);
				writer.Write(systemGrowthCost.Value);
			}
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.InfluenceCost = reader.ReadSingle();
		this.ManpowerGain = reader.ReadSingle();
		this.SystemGrowthCostByGUID = new Dictionary<GameEntityGUID, float>();
		int count = reader.ReadInt32();
		for (int index = 0; index < count; index++)
		{
			GameEntityGUID guid = reader.ReadUInt64();
			// The indexer, not Add, stores each pair, so a GUID repeated in the stream keeps its
			// last cost instead of throwing.
			this.SystemGrowthCostByGUID[guid] = reader.ReadSingle();
		}
	}
}
