/*
 * Describes moving a list of ships either into a new fleet at a node position or into an existing
 * garrison, and serializes that request after the base order data. The public constructors pick
 * the mode. The position forms set MustCreateDestinationFleet to true and leave
 * DestinationGarrisonGUID at GameEntityGUID.Zero. The garrison forms chain to the first
 * constructor with NodePosition.Invalid and then switch the flag to false. Pack and Unpack must
 * keep the same field order, because the stream holds values only, one after another.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class OrderTransferShips : Order
{
	/// <summary>
	/// Key returned by Path; every instance of this order reports this same value.
	/// </summary>
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderTransferShips";

	public override StaticString Path
	{
		get
		{
			return OrderTransferShips.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public NodePosition Position { get; private set; }

	[Flow(Order.Control.GameClient)]
	public List<GameEntityGUID> ShipGUIDs { get; private set; }

	[Flow(Order.Control.GameClient)]
	public GameEntityGUID HeroGUID { get; private set; }

	/// <summary>
	/// Only the first constructor lets a caller set this; every other constructor leaves it false.
	/// </summary>
	[Flow(Order.Control.GameServer)]
	public bool IgnoreCommandPoints { get; private set; }

	/// <summary>
	/// Stays GameEntityGUID.Zero whenever the order is built in new-fleet mode.
	/// </summary>
	[Flow(Order.Control.Server)]
	public GameEntityGUID DestinationGarrisonGUID { get; set; }

	[Flow(Order.Control.GameClient | Order.Control.GameServer)]
	public bool MustCreateDestinationFleet { get; set; }

	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, NodePosition position, bool ignoreCommandPoints = false) : base(empireIndex)
	{
		this.Position = position;
		this.ShipGUIDs = shipGUIDs;
		this.MustCreateDestinationFleet = true;
		this.DestinationGarrisonGUID = GameEntityGUID.Zero;
		this.HeroGUID = GameEntityGUID.Zero;
		this.IgnoreCommandPoints = ignoreCommandPoints;
	}

	/// <summary>
	/// This constructor does not chain to the first one, so IgnoreCommandPoints keeps its default
	/// of false.
	/// </summary>
	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, GameEntityGUID heroGUID, NodePosition position) : base(empireIndex)
	{
		this.Position = position;
		this.ShipGUIDs = shipGUIDs;
		this.MustCreateDestinationFleet = true;
		this.DestinationGarrisonGUID = GameEntityGUID.Zero;
		this.HeroGUID = heroGUID;
	}

	/// <summary>
	/// Garrison mode: the chained call sets Position to NodePosition.Invalid before the flag is
	/// switched off and the garrison GUID is stored.
	/// </summary>
	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, GameEntityGUID destinationGarrisonGUID) : this(empireIndex, shipGUIDs, NodePosition.Invalid, false)
	{
		this.MustCreateDestinationFleet = false;
		this.DestinationGarrisonGUID = destinationGarrisonGUID;
		this.HeroGUID = GameEntityGUID.Zero;
	}

	public OrderTransferShips(int empireIndex, List<GameEntityGUID> shipGUIDs, GameEntityGUID heroGUID, GameEntityGUID destinationGarrisonGUID) : this(empireIndex, shipGUIDs, NodePosition.Invalid, false)
	{
		this.MustCreateDestinationFleet = false;
		this.DestinationGarrisonGUID = destinationGarrisonGUID;
		this.HeroGUID = heroGUID;
	}

	/// <summary>
	/// Raw-value form: the int is cast to NodePosition and each ulong is added to the list as a
	/// GameEntityGUID in array order. A null or empty array is reported through Game.LogError.
	/// </summary>
	private OrderTransferShips(int empireIndex, ulong[] shipGUIDs, int nodePosition) : base(empireIndex)
	{
		if (shipGUIDs == null || shipGUIDs.Length == 0)
		{
			Game.LogError("Trying to create invalid OrderTransferShips order.", new object[0]);
		}
		this.MustCreateDestinationFleet = true;
		this.Position = (NodePosition)nodePosition;
		this.ShipGUIDs = new List<GameEntityGUID>();
		for (int i = 0; i < shipGUIDs.Length; i++)
		{
			this.ShipGUIDs.Add(shipGUIDs[i]);
		}
		this.DestinationGarrisonGUID = GameEntityGUID.Zero;
	}

	/// <summary>
	/// Garrison mode from raw values; HeroGUID is not assigned on this path.
	/// </summary>
	private OrderTransferShips(int empireIndex, ulong[] shipGUIDs, ulong destinationGarrisonGUID) : this(empireIndex, shipGUIDs, (int)NodePosition.Invalid)
	{
		this.MustCreateDestinationFleet = false;
		this.DestinationGarrisonGUID = destinationGarrisonGUID;
	}

	/// <summary>
	/// Stream layout: base data, node index, garrison GUID, new-fleet flag, ship count, each ship
	/// GUID, hero GUID, then IgnoreCommandPoints.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.Position.NodeIndex);
		writer.Write(this.DestinationGarrisonGUID);
		writer.Write(this.MustCreateDestinationFleet);
		// A null list is written as a count of 0, so it comes back from Unpack as an empty list
		// rather than null.
		writer.Write((this.ShipGUIDs == null) ? 0 : this.ShipGUIDs.Count);
		if (this.ShipGUIDs != null)
		{
			for (int i = 0; i < this.ShipGUIDs.Count; i++)
			{
				writer.Write(this.ShipGUIDs[i]);
			}
		}
		writer.Write(this.HeroGUID);
		writer.Write(this.IgnoreCommandPoints);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Position = new NodePosition((int)reader.ReadInt16());
		this.DestinationGarrisonGUID = reader.ReadUInt64();
		this.MustCreateDestinationFleet = reader.ReadBoolean();
		int shipCount = reader.ReadInt32();
		// When the instance already holds a list, the GUIDs read here are appended to it rather
		// than replacing it.
		if (this.ShipGUIDs == null)
		{
			this.ShipGUIDs = new List<GameEntityGUID>();
		}
		for (int i = 0; i < shipCount; i++)
		{
			this.ShipGUIDs.Add(reader.ReadUInt64());
		}
		this.HeroGUID = reader.ReadUInt64();
		this.IgnoreCommandPoints = reader.ReadBoolean();
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("{0}; ShipGUIDs: [", base.ToString());
		// The first GUID is appended as its ulong value, and each later one is prefixed with a
		// comma and a space. IgnoreCommandPoints and MustCreateDestinationFleet are left out of
		// the text.
		for (int i = 0; i < this.ShipGUIDs.Count; i++)
		{
			if (i > 0)
			{
				stringBuilder.AppendFormat(", {0}", this.ShipGUIDs[i]);
			}
			else
			{
				stringBuilder.Append((ulong)this.ShipGUIDs[i]);
			}
		}
		stringBuilder.AppendFormat("], HeroGUID:{0}, Position:{1}, DestinationGarrisonGUID:{2}", this.HeroGUID, this.Position, this.DestinationGarrisonGUID);
		return stringBuilder.ToString();
	}
}
