/*
 * Asks to move population from one planet to another within an empire, optionally naming a
 * population to remove first. The constructors reject invalid source or target GUIDs, and the
 * second one builds the transiting population from an affinity name and a count. Pack writes both
 * GUIDs, then a presence flag before each optional value. Unpack reads each flag and reads the
 * value only when the flag is true.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderTransferPopulationFromPlanetToPlanet : Order
{
	public OrderTransferPopulationFromPlanetToPlanet(int empireIndex, GameEntityGUID sourcePlanetGUID, GameEntityGUID targetPlanetGUID, TransitingPopulation populationToTransfer, StaticString populationToRemoveFirst) : base(empireIndex)
	{
		if (!sourcePlanetGUID.IsValid)
		{
			throw new ArgumentException("sourcePlanetGUID: game entity guid is not valid.");
		}
		if (!targetPlanetGUID.IsValid)
		{
			throw new ArgumentException("targetPlanetGUID: game entity guid is not valid.");
		}
		this.SourcePlanetGUID = sourcePlanetGUID;
		this.TargetPlanetGUID = targetPlanetGUID;
		this.PopulationToTransfer = populationToTransfer;
		this.PopulationToRemoveFirst = populationToRemoveFirst;
	}

	/// <summary>
	/// Delegates to the first constructor, so the same GUID checks apply.
	/// </summary>
	public OrderTransferPopulationFromPlanetToPlanet(int empireIndex, GameEntityGUID sourcePlanetGUID, GameEntityGUID targetPlanetGUID, StaticString populationAffinityName, int populationToTransferCount, StaticString populationToRemoveFirst) : this(empireIndex, sourcePlanetGUID, targetPlanetGUID, new TransitingPopulation(populationToTransferCount, populationAffinityName, false), populationToRemoveFirst)
	{
	}

	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTransferPopulationFromPlanetToPlanet";

	public override StaticString Path
	{
		get
		{
			return OrderTransferPopulationFromPlanetToPlanet.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID SourcePlanetGUID { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID TargetPlanetGUID { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public TransitingPopulation PopulationToTransfer { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public StaticString PopulationToRemoveFirst { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.SourcePlanetGUID);
		writer.Write(this.TargetPlanetGUID);
		// Each bool flag marks whether a value follows. An absent population writes nothing more,
		// and Unpack then leaves the property unassigned.
		writer.Write(this.PopulationToTransfer != null);
		if (this.PopulationToTransfer != null)
		{
			this.PopulationToTransfer.Pack(writer);
		}
		writer.Write(this.PopulationToRemoveFirst != null);
		if (this.PopulationToRemoveFirst != null)
		{
			// The name is sent as plain text through ToString and read back with ReadString.
			writer.Write(this.PopulationToRemoveFirst.ToString());
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SourcePlanetGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetPlanetGUID = (GameEntityGUID)reader.ReadUInt64();
		bool hasPopulationToTransfer = reader.ReadBoolean();
		if (hasPopulationToTransfer)
		{
			// TransitingPopulation reads its own fields, so its Pack and Unpack must stay in step
			// with each other.
			this.PopulationToTransfer = new TransitingPopulation();
			this.PopulationToTransfer.Unpack(reader);
		}
		bool hasPopulationToRemoveFirst = reader.ReadBoolean();
		if (hasPopulationToRemoveFirst)
		{
			this.PopulationToRemoveFirst = reader.ReadString();
		}
	}
}
