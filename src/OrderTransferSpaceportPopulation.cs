/*
 * Describes moving a number of population units of one affinity off a source planet, and
 * serializes those three values after the base order data. The public constructor throws
 * ArgumentException for an invalid planet GUID. The private constructor converts raw string and
 * ulong values to StaticString and GameEntityGUID and then reaches that same check.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderTransferSpaceportPopulation : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTransferSpaceportPopulation";

	public override StaticString Path
	{
		get
		{
			return OrderTransferSpaceportPopulation.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public StaticString PopulationAffinity { get; private set; }

	[Flow(Order.Control.GameClient)]
	public int PopulationCount { get; private set; }

	[Flow(Order.Control.GameClient)]
	public GameEntityGUID SourcePlanetGUID { get; private set; }

	public OrderTransferSpaceportPopulation(int empireIndex, StaticString populationAffinity, int populationCount, GameEntityGUID sourcePlanetGUID) : base(empireIndex)
	{
		if (!sourcePlanetGUID.IsValid)
		{
			throw new ArgumentException("sourcePlanetGUID: game entity guid is not valid.");
		}
		this.PopulationAffinity = populationAffinity;
		// The count is stored without a range check, so zero or negative values pass through.
		this.PopulationCount = populationCount;
		this.SourcePlanetGUID = sourcePlanetGUID;
	}

	private OrderTransferSpaceportPopulation(int empireIndex, string populationAffinity, int populationCount, ulong planet) : this(empireIndex, (StaticString)populationAffinity, populationCount, (GameEntityGUID)planet)
	{
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.PopulationAffinity);
		writer.Write(this.PopulationCount);
		writer.Write(this.SourcePlanetGUID);
	}

	/// <summary>
	/// Reads in Pack's order: affinity string, 32-bit count, then planet GUID. Unlike the
	/// constructor, this path runs no validity check on the GUID.
	/// </summary>
	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PopulationAffinity = reader.ReadString();
		this.PopulationCount = reader.ReadInt32();
		this.SourcePlanetGUID = reader.ReadUInt64();
	}
}
