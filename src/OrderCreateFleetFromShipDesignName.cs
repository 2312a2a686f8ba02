/*
 * Carries a request to build a fleet at a node position from named ship designs, each with an
 * amount, plus an optional hero, fleet name, lock flag, minigame team and minor state at creation.
 * Every constructor chains into the three-argument one. That one copies the dictionary into
 * ShipDesigns and sizes ShipGUIDs to the total ship count, and the longer overloads then fill
 * their extra fields. Pack and Unpack write and read every field in one fixed order, and ReadCount
 * checks each array length before Unpack allocates it. ToString summarises the designs as text.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class OrderCreateFleetFromShipDesignName : Order
{
	/// <summary>
	/// Pairs a ship design name with how many ships of it to build; both values are set only
	/// through the constructor and exposed read-only.
	/// </summary>
	public struct NameAndAmount
	{
		private StaticString name;

		private int amount;

		public StaticString Name => name;

		public int Amount => amount;

		public NameAndAmount(StaticString name, int amount)
		{
			this.name = name;
			this.amount = amount;
		}
	}

	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleetFromShipDesignName";

	public override StaticString Path => AuthenticationPath;

	[Flow(Order.Control.ServerRead)]
	public NameAndAmount[] ShipDesigns
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public bool LockShipsInTheFleet
	{
		get;
		set;
	}

	[Flow(Order.Control.ServerRead)]
	public StaticString FleetName
	{
		get;
		set;
	}

	[Flow(Order.Control.ClientRead)]
	public GameEntityGUID FleetGUID
	{
		get;
		set;
	}

	[Flow(Order.Control.ServerRead)]
	public NodePosition Position
	{
		get;
		private set;
	}

	[Flow(Order.Control.ServerRead)]
	public StaticString FleetMinorStateAtCreation
	{
		get;
		private set;
	}

	[Flow(Order.Control.Share)]
	public GameEntityGUID[] ShipGUIDs
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public GameEntityGUID[] ShipDesignGUIDs
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public uint[] ShipDesignModels
	{
		get;
		set;
	}

	[Flow(Order.Control.ServerRead)]
	public StaticString HeroDefinitionName
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public GameEntityGUID HeroGUID
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public GameEntityGUID HeroShipGUID
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public GameEntityGUID HeroShipDesignGUID
	{
		get;
		set;
	}

	[Flow(Order.Control.Share)]
	public uint HeroShipModel
	{
		get;
		set;
	}

	[Flow(Order.Control.ClientRead)]
	public GameEntityGUID MinigameGUID
	{
		get;
		private set;
	}

	[Flow(Order.Control.ClientRead)]
	public StaticString MinigameTeamName
	{
		get;
		private set;
	}

	/// <summary>
	/// Every other overload chains into this constructor. It sets the optional name fields to
	/// StaticString.Empty, not null, and Pack writes them with no null check.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, System.Collections.Generic.Dictionary<StaticString, int> amountsByShipDesignName)
		: base(empireIndex)
	{
		Position = position;
		// Designs land in the array in the dictionary's enumeration order, with designIndex
		// advancing once per entry.
		NameAndAmount[] designAmounts = new NameAndAmount[amountsByShipDesignName.Count];
		uint designIndex = 0u;
		int shipCount = 0;
		foreach (System.Collections.Generic.KeyValuePair<StaticString, int> item in amountsByShipDesignName)
		{
			designAmounts[designIndex] = new NameAndAmount(item.Key, item.Value);
			designIndex++;
			// The summed amounts give the number of ship slots. For example, {A:2, B:3} yields two
			// ShipDesigns entries and shipCount 5. A negative total makes the array allocation
			// below throw.
			shipCount += item.Value;
		}
		ShipDesigns = designAmounts;
		ShipGUIDs = new GameEntityGUID[shipCount];
		// Each ship slot starts as GameEntityGUID.Zero, one slot per ship requested.
		for (int i = 0; i < shipCount; i++)
		{
			ShipGUIDs[i] = GameEntityGUID.Zero;
		}
		FleetName = StaticString.Empty;
		HeroDefinitionName = StaticString.Empty;
		MinigameTeamName = StaticString.Empty;
		FleetMinorStateAtCreation = StaticString.Empty;
	}

	/// <summary>
	/// Adds a hero definition name to the basic request; the name is asserted non-null before it is
	/// stored.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, System.Collections.Generic.Dictionary<StaticString, int> amountsByShipDesignName, StaticString heroDefinitionName)
		: this(empireIndex, position, amountsByShipDesignName)
	{
		Game.AssertNotNull(heroDefinitionName);
		HeroDefinitionName = heroDefinitionName;
	}

	/// <summary>
	/// Same as the hero overload, and also stores an existing fleet GUID.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, System.Collections.Generic.Dictionary<StaticString, int> amountsByShipDesignName, StaticString heroDefinitionName, GameEntityGUID fleetGUID)
		: this(empireIndex, position, amountsByShipDesignName, heroDefinitionName)
	{
		FleetGUID = fleetGUID;
	}

	/// <summary>
	/// Takes the fleet GUID as a raw ulong and casts it, the same form in which Pack writes it.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, System.Collections.Generic.Dictionary<StaticString, int> amountsByShipDesignName, ulong fleetGUID)
		: this(empireIndex, position, amountsByShipDesignName)
	{
		FleetGUID = (GameEntityGUID)fleetGUID;
	}

	/// <summary>
	/// Builds on the ulong fleet overload and stores minorState in FleetMinorStateAtCreation.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, System.Collections.Generic.Dictionary<StaticString, int> amountsByShipDesignName, ulong fleetGUID, StaticString minorState)
		: this(empireIndex, position, amountsByShipDesignName, fleetGUID)
	{
		FleetMinorStateAtCreation = minorState;
	}

	/// <summary>
	/// Sets the lock flag, fleet name and hero name on top of the ulong fleet overload. Both names
	/// are asserted non-null, so a caller with no name passes StaticString.Empty.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, System.Collections.Generic.Dictionary<StaticString, int> amountsByShipDesignName, ulong fleetGUID, bool lockShipsInTheFleet, StaticString fleetName, StaticString heroDefinitionName)
		: this(empireIndex, position, amountsByShipDesignName, fleetGUID)
	{
		LockShipsInTheFleet = lockShipsInTheFleet;
		Game.AssertNotNull(fleetName);
		Game.AssertNotNull(heroDefinitionName);
		FleetName = fleetName;
		HeroDefinitionName = heroDefinitionName;
	}

	/// <summary>
	/// Adds hero and minigame data; the minigame GUID arrives as a ulong and is cast like the fleet
	/// GUID.
	/// </summary>
	public OrderCreateFleetFromShipDesignName(int empireIndex, NodePosition position, System.Collections.Generic.Dictionary<StaticString, int> amountsByShipDesignName, ulong fleetGUID, StaticString heroDefinitionName, ulong minigameGUID, StaticString minigameTeamName)
		: this(empireIndex, position, amountsByShipDesignName, fleetGUID)
	{
		Game.AssertNotNull(heroDefinitionName);
		HeroDefinitionName = heroDefinitionName;
		MinigameGUID = (GameEntityGUID)minigameGUID;
		Game.AssertNotNull(minigameTeamName);
		MinigameTeamName = minigameTeamName;
	}

	/// <summary>
	/// Writes the base fields first, then this order's fields. Unpack must read them back in
	/// exactly this sequence, so any field added here needs a matching read at the same point
	/// there.
	/// </summary>
	public override void Pack(System.IO.BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)FleetGUID);
		NodePosition.Serialize(writer, Position);
		writer.Write(LockShipsInTheFleet);
		// Each design is written as a length-prefixed string followed by its 4-byte amount.
		writer.Write(ShipDesigns.Length);
		for (int i = 0; i < ShipDesigns.Length; i++)
		{
			writer.Write((string)ShipDesigns[i].Name);
			writer.Write(ShipDesigns[i].Amount);
		}
		// A null array is written as a zero count, so after Unpack the receiver holds an empty
		// array, never null.
		if (ShipDesignGUIDs != null)
		{
			writer.Write(ShipDesignGUIDs.Length);
			for (int j = 0; j < ShipDesignGUIDs.Length; j++)
			{
				writer.Write((ulong)ShipDesignGUIDs[j]);
			}
		}
		else
		{
			writer.Write(0);
		}
		if (ShipDesignModels != null)
		{
			writer.Write(ShipDesignModels.Length);
			for (int k = 0; k < ShipDesignModels.Length; k++)
			{
				writer.Write(ShipDesignModels[k]);
			}
		}
		else
		{
			writer.Write(0);
		}
		if (ShipGUIDs != null)
		{
			writer.Write(ShipGUIDs.Length);
			for (int l = 0; l < ShipGUIDs.Length; l++)
			{
				writer.Write((ulong)ShipGUIDs[l]);
			}
		}
		else
		{
			writer.Write(0);
		}
		// The constructors default these names to StaticString.Empty, so a newly built order has a
		// string to write for each of them.
		writer.Write((string)FleetName);
		writer.Write((ulong)HeroGUID);
		writer.Write((string)HeroDefinitionName);
		writer.Write((ulong)HeroShipDesignGUID);
		writer.Write((ulong)HeroShipGUID);
		writer.Write(HeroShipModel);
		writer.Write((ulong)MinigameGUID);
		writer.Write((string)MinigameTeamName);
		writer.Write((string)FleetMinorStateAtCreation);
	}

	/// <summary>
	/// Mirrors Pack field for field. Each array length goes through ReadCount before allocation, so
	/// a corrupt count fails with InvalidDataException instead of causing a huge allocation.
	/// </summary>
	public override void Unpack(System.IO.BinaryReader reader)
	{
		base.Unpack(reader);
		FleetGUID = (GameEntityGUID)reader.ReadUInt64();
		Position = NodePosition.Deserialize(reader);
		LockShipsInTheFleet = reader.ReadBoolean();
		// The minimum of 5 bytes per design is at least one byte of string length prefix plus the
		// 4-byte amount.
		int shipDesignCount = ReadCount(reader, 5);
		ShipDesigns = new NameAndAmount[shipDesignCount];
		for (int i = 0; i < shipDesignCount; i++)
		{
			StaticString name = reader.ReadString();
			int amount = reader.ReadInt32();
			ShipDesigns[i] = new NameAndAmount(name, amount);
		}
		// The sizes are 8 bytes per GUID here and 4 per model below, matching the widths Pack
		// writes.
		int shipDesignGUIDCount = ReadCount(reader, 8);
		ShipDesignGUIDs = new GameEntityGUID[shipDesignGUIDCount];
		for (int j = 0; j < shipDesignGUIDCount; j++)
		{
			ShipDesignGUIDs[j] = (GameEntityGUID)reader.ReadUInt64();
		}
		int shipDesignModelCount = ReadCount(reader, 4);
		ShipDesignModels = new uint[shipDesignModelCount];
		int modelIndex = 0;
		while (modelIndex < shipDesignModelCount)
		{
			ShipDesignModels[modelIndex] = reader.ReadUInt32();
			modelIndex++;
		}
		int shipGUIDCount = ReadCount(reader, 8);
		ShipGUIDs = new GameEntityGUID[shipGUIDCount];
		for (int k = 0; k < shipGUIDCount; k++)
		{
			ShipGUIDs[k] = (GameEntityGUID)reader.ReadUInt64();
		}
		FleetName = reader.ReadString();
		HeroGUID = (GameEntityGUID)reader.ReadUInt64();
		HeroDefinitionName = reader.ReadString();
		HeroShipDesignGUID = (GameEntityGUID)reader.ReadUInt64();
		HeroShipGUID = (GameEntityGUID)reader.ReadUInt64();
		HeroShipModel = reader.ReadUInt32();
		MinigameGUID = (GameEntityGUID)reader.ReadUInt64();
		MinigameTeamName = reader.ReadString();
		FleetMinorStateAtCreation = reader.ReadString();
	}

	/// <summary>
	/// Reads a 4-byte element count and rejects it if it is negative or, on a seekable stream,
	/// larger than the remaining bytes could hold. For example, with 40 bytes left and
	/// minElementSize 8 the count may be at most 5, so 6 throws. On a non-seekable stream only the
	/// negative check applies.
	/// </summary>
	private static int ReadCount(System.IO.BinaryReader reader, int minElementSize)
	{
		int count = reader.ReadInt32();
		System.IO.Stream stream = reader.BaseStream;
		if (count < 0 || (stream.CanSeek && count > (stream.Length - stream.Position) / minElementSize))
		{
			throw new System.IO.InvalidDataException("Invalid element count.");
		}
		return count;
	}

	/// <summary>
	/// Appends each design as "Name x Amount" after the base text and the fleet GUID, with a comma
	/// before every entry except the first, for example "A x 2, B x 3".
	/// </summary>
	public override string ToString()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		stringBuilder.AppendFormat("{0}; FleetGUID:{1}, ShipDesignGUIDs: ", base.ToString(), FleetGUID);
		for (int i = 0; i < ShipDesigns.Length; i++)
		{
			if (i > 0)
			{
				stringBuilder.AppendFormat(", {0} x {1}", ShipDesigns[i].Name, ShipDesigns[i].Amount);
			}
			else
			{
				stringBuilder.AppendFormat("{0} x {1}", ShipDesigns[i].Name, ShipDesigns[i].Amount);
			}
		}
		return stringBuilder.ToString();
	}
}
