/*
 * Asks to transfer an amount of population of a given affinity within a target star system,
 * optionally to a specific planet. Pack writes the system GUID, the planet GUID, the affinity and
 * the amount, and Unpack reads them in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System;
using System.IO;

public class OrderTransferPopulationOnSystem : Order
{
	/// <summary>
	/// Only the system GUID is validated. The planet GUID is set to Zero here for the case where no
	/// planet is given.
	/// </summary>
	public OrderTransferPopulationOnSystem(int empireIndex, GameEntityGUID targetSystemGUID, StaticString affinity, int amount) : base(empireIndex)
	{
		if (!targetSystemGUID.IsValid)
		{
			throw new ArgumentException("targetSystemGUID: game entity guid is not valid.");
		}
		this.TargetSystemGUID = targetSystemGUID;
		this.Affinity = affinity;
		this.Amount = amount;
		this.TargetPlanetGUID = GameEntityGUID.Zero;
	}

	/// <summary>
	/// Runs the first constructor, including its system GUID check, then replaces the Zero planet
	/// GUID with the given one, which is not validated.
	/// </summary>
	public OrderTransferPopulationOnSystem(int empireIndex, GameEntityGUID targetSystemGUID, StaticString affinity, int amount, GameEntityGUID targetPlanetGUID) : this(empireIndex, targetSystemGUID, affinity, amount)
	{
		this.TargetPlanetGUID = targetPlanetGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderTransferPopulationFromPlanetToPlanet.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID TargetSystemGUID { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID TargetPlanetGUID { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public StaticString Affinity { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public int Amount { get; private set; }

	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTransferPopulationOnSystem";

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.TargetSystemGUID);
		// The planet GUID is always written, as Zero when none was given.
		writer.Write(this.TargetPlanetGUID);
		writer.Write(this.Affinity);
		writer.Write(this.Amount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TargetSystemGUID = (GameEntityGUID)reader.ReadUInt64();
		this.TargetPlanetGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Affinity = reader.ReadString();
		this.Amount = reader.ReadInt32();
	}
}
