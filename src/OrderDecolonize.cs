/*
 * Requests giving up a colonized star system, with flags for spawning a colony ship, refunding the
 * outpost buyout, grouping with a source order and destroying all structures. Further fields hold
 * the capturing empire, the refund amount, and the design, ship and fleet GUIDs of what is
 * spawned. Pack and Unpack carry every property in one fixed order after the base data.
 * OrderDestroyGhostSystem reuses this layout unchanged.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives up a colonized star system. A colony ship can be spawned from it, and the outpost buyout
/// refunded (the preprocessor fixes the amount and the GUIDs of what is spawned).
/// </summary>
public class OrderDecolonize : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDecolonize";

	public OrderDecolonize()
	{
		// Both constructors set -1 here rather than leaving the default of 0.
		this.EmpireThatCapturedTheOutpostIndex = -1;
	}

	/// <summary>
	/// By default a colony ship is spawned and the other three flags are off;
	/// OrderDestroyGhostSystem passes false for the first two.
	/// </summary>
	public OrderDecolonize(int empireIndex, GameEntityGUID colonizeStarSystemGUID, bool spawnColonyShip = true, bool refoundOutpostBuyout = false, bool groupWithSourceOrder = false, bool destroyAllStructures = false)
		: base(empireIndex)
	{
		this.EmpireThatCapturedTheOutpostIndex = -1;
		this.ColonizeStarSystemGUID = colonizeStarSystemGUID;
		this.SpawnColonyShip = spawnColonyShip;
		this.RefoundOutpostBuyout = refoundOutpostBuyout;
		this.GroupWithSourceOrder = groupWithSourceOrder;
		this.DestroyAllStructures = destroyAllStructures;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDecolonize.AuthenticationPath;
		}
	}

	public GameEntityGUID ColonizeStarSystemGUID { get; set; }

	public bool SpawnColonyShip { get; set; }

	public bool RefoundOutpostBuyout { get; set; }

	public bool GroupWithSourceOrder { get; set; }

	public bool DestroyAllStructures { get; set; }

	public int EmpireThatCapturedTheOutpostIndex { get; set; }

	public float RefoundOutpostBuyoutAmount { get; set; }

	public GameEntityGUID ShipDesignGUID { get; set; }

	public uint ShipDesignModel { get; set; }

	public GameEntityGUID ColonyShipGUID { get; set; }

	public GameEntityGUID ColonyFleetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ColonizeStarSystemGUID);
		writer.Write(this.SpawnColonyShip);
		writer.Write(this.RefoundOutpostBuyout);
		writer.Write(this.GroupWithSourceOrder);
		writer.Write(this.DestroyAllStructures);
		// The derived values follow the four flags: the capturing empire, the refund amount, the
		// design GUID and model, and then the colony ship and fleet GUIDs.
		writer.Write(this.EmpireThatCapturedTheOutpostIndex);
		writer.Write(this.RefoundOutpostBuyoutAmount);
		writer.Write((ulong)this.ShipDesignGUID);
		writer.Write(this.ShipDesignModel);
		writer.Write((ulong)this.ColonyShipGUID);
		writer.Write((ulong)this.ColonyFleetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizeStarSystemGUID = reader.ReadUInt64();
		this.SpawnColonyShip = reader.ReadBoolean();
		this.RefoundOutpostBuyout = reader.ReadBoolean();
		this.GroupWithSourceOrder = reader.ReadBoolean();
		this.DestroyAllStructures = reader.ReadBoolean();
		this.EmpireThatCapturedTheOutpostIndex = reader.ReadInt32();
		this.RefoundOutpostBuyoutAmount = reader.ReadSingle();
		this.ShipDesignGUID = reader.ReadUInt64();
		this.ShipDesignModel = reader.ReadUInt32();
		this.ColonyShipGUID = reader.ReadUInt64();
		this.ColonyFleetGUID = reader.ReadUInt64();
	}
}
