/*
 * Records weight deltas per troop type, checks them against the empire's defense agency, prices
 * the positive ones in empire money, applies them all at once, and serializes deltas and cost.
 * ComputeCost caches its result, which Pack writes after the deltas and Unpack reads back.
 * PackCost and UnpackCost also serve ManpowerUpgrade.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Collections;

/// <summary>
/// Changes how new manpower is shared between troop types: each delta is added to the troop type's
/// weight. Raising a weight costs the troop type's unitary weight cost (registry formula) per unit,
/// in money; lowering it is free.
/// </summary>
public class ManpowerRedistribution : ManpowerOperation
{
	public static readonly int Id = 1;

	private readonly List<Pair<GroundBattleTroopType, float>> deltas = new List<Pair<GroundBattleTroopType, float>>();

	private ConstructionResourceStock[] cost;

	public override int OperationId
	{
		get
		{
			return ManpowerRedistribution.Id;
		}
	}

	public override ConstructionResourceStock[] Cost
	{
		get
		{
			return this.cost ?? new ConstructionResourceStock[0];
		}
	}

	public void SetDelta(GroundBattleTroopType troopType, float delta)
	{
		// Drops any earlier delta for the same troop type, so repeated SetDelta calls keep one
		// entry per type.
		this.deltas.RemoveAll(pair => pair.First == troopType);
		this.deltas.Add(new Pair<GroundBattleTroopType, float>(troopType, delta));
	}

	public override bool CheckValidity(Empire empire)
	{
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		if (agency == null)
		{
			return false;
		}
		for (int i = 0; i < this.deltas.Count; i++)
		{
			// Every delta must pass. For example, weight 3 with delta -2 checks 1 against
			// TroopTypeMinimalWeight, and a locked type fails outright.
			if (!agency.HasUnlockedTroopType(this.deltas[i].First, null) || agency.GetTroopCustomWeight(this.deltas[i].First) + this.deltas[i].Second < DepartmentOfDefense.TroopTypeMinimalWeight)
			{
				return false;
			}
		}
		return true;
	}

	public override void ComputeCost(Empire empire, bool overwrite = false)
	{
		// A cost set by Unpack is kept unless overwrite is set; a null one, packed as -1, is
		// recomputed.
		if (this.cost != null && !overwrite)
		{
			return;
		}
		DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
		float total = 0f;
		for (int i = 0; i < this.deltas.Count; i++)
		{
			// Only raises are priced. Deltas +2 and -3, with a unitary cost of 5 for the first
			// type, give a total of 10.
			if (this.deltas[i].Second > 0f)
			{
				total += agency.ComputeWeightUnitaryManpowerCost(this.deltas[i].First) * this.deltas[i].Second;
			}
		}
		// A zero total yields an empty array rather than an entry of zero money.
		this.cost = (total > 0f) ? new ConstructionResourceStock[] { new ConstructionResourceStock(DepartmentOfTheTreasury.Resources.EmpireMoney, total) } : new ConstructionResourceStock[0];
	}

	public override void ApplyEffect(Empire empire)
	{
		empire.GetAgency<DepartmentOfDefense>().DistributeManpowerCreation(this.deltas.ToArray());
	}

	public override void Pack(BinaryWriter writer)
	{
		writer.Write(this.deltas.Count);
		for (int i = 0; i < this.deltas.Count; i++)
		{
			writer.Write((int)this.deltas[i].First);
			writer.Write(this.deltas[i].Second);
		}
		// The cost follows the deltas, and Unpack reads them in the same order.
		ManpowerRedistribution.PackCost(writer, this.cost);
	}

	public override void Unpack(BinaryReader reader)
	{
		this.deltas.Clear();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++)
		{
			GroundBattleTroopType troopType = (GroundBattleTroopType)reader.ReadInt32();
			this.deltas.Add(new Pair<GroundBattleTroopType, float>(troopType, reader.ReadSingle()));
		}
		this.cost = ManpowerRedistribution.UnpackCost(reader);
	}

	internal static void PackCost(BinaryWriter writer, ConstructionResourceStock[] cost)
	{
		// A count of -1 marks a cost never computed, so UnpackCost restores null rather than an
		// empty array.
		writer.Write((cost == null) ? -1 : cost.Length);
		if (cost != null)
		{
			for (int i = 0; i < cost.Length; i++)
			{
				writer.Write((string)cost[i].PropertyName);
				writer.Write(cost[i].Stock);
			}
		}
	}

	internal static ConstructionResourceStock[] UnpackCost(BinaryReader reader)
	{
		int count = reader.ReadInt32();
		if (count < 0)
		{
			return null;
		}
		ConstructionResourceStock[] cost = new ConstructionResourceStock[count];
		for (int i = 0; i < count; i++)
		{
			string propertyName = reader.ReadString();
			cost[i] = new ConstructionResourceStock(propertyName, reader.ReadSingle());
		}
		return cost;
	}
}
