/*
 * Carries an experience amount to add to a set of fleets, with a flag that decides whether the
 * hero ship is included. Pack writes the amount and the flag first, then the fleet GUID array as a
 * count followed by 8-byte values. Unpack reads the same sequence and rebuilds the array from a
 * list.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;

public class OrderAddExperienceToFleets : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderAddExperienceToFleets";

	public OrderAddExperienceToFleets(GameEntityGUID[] fleetGUIDs, float amount, bool includeHeroShip)
	{
		this.FleetGUIDs = fleetGUIDs;
		this.Amount = amount;
		this.IncludeHeroShip = includeHeroShip;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddExperienceToFleets.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public float Amount { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public GameEntityGUID[] FleetGUIDs { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public bool IncludeHeroShip { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Amount);
		writer.Write(this.IncludeHeroShip);
		// FleetGUIDs must not be null here because its Length is read; an empty array writes just
		// a zero count and unpacks to an empty array.
		writer.Write(this.FleetGUIDs.Length);
		for (int i = 0; i < this.FleetGUIDs.Length; i++)
		{
			writer.Write(this.FleetGUIDs[i]);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Amount = reader.ReadSingle();
		this.IncludeHeroShip = reader.ReadBoolean();
		int fleetCount = reader.ReadInt32();
		List<GameEntityGUID> fleetGUIDs = new List<GameEntityGUID>();
		for (int i = 0; i < fleetCount; i++)
		{
			fleetGUIDs.Add(reader.ReadUInt64());
		}
		this.FleetGUIDs = fleetGUIDs.ToArray();
	}
}
