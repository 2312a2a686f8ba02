/*
 * Carries a request to hand a colonized star system to another empire, with flags for what happens
 * to ships, growth and trading company improvements. The constructor copies only GUIDs and indices
 * out of the passed system and empires, so the order holds no references to those objects. Three
 * more values are left to be assigned after construction: the new system GUID, its hangar GUID and
 * the fleets made from the hangar. Pack and Unpack share one fixed field order, which differs from
 * the constructor's parameter order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderSwapColonizedStarSystemOwner : Order
{
	/// <summary>
	/// The constructor dereferences colonizedStarSystem, newOwner and displayedNewOwner at once, so
	/// none of them may be null. The displayed owner is a separate argument from the real new
	/// owner.
	/// </summary>
	public OrderSwapColonizedStarSystemOwner(int empireIndex, ColonizedStarSystem colonizedStarSystem, Empire newOwner, Empire displayedNewOwner, bool destroyShips, bool keepOriginGrowth = false, bool fromMinorFactionAssimilation = false, bool destroyTradingCompanyImprovements = false) : base(empireIndex)
	{
		this.ColonizedStarSystemGUID = colonizedStarSystem.GUID;
		this.NewOwnerEmpireIndex = newOwner.Index;
		this.DisplayedNewOwnerEmpireIndex = displayedNewOwner.Index;
		this.DestroyShips = destroyShips;
		this.KeepOriginGrowth = keepOriginGrowth;
		this.FromMinorFactionAssimilation = fromMinorFactionAssimilation;
		this.DestroyTradingCompanyImprovements = destroyTradingCompanyImprovements;
	}

	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderSwapColonizedStarSystemOwner";

	public override StaticString Path
	{
		get
		{
			return OrderSwapColonizedStarSystemOwner.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID ColonizedStarSystemGUID { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public int NewOwnerEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public int DisplayedNewOwnerEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public bool DestroyShips { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public bool KeepOriginGrowth { get; private set; }

	/// <summary>
	/// The constructor does not set these three values; their public setters let the order be
	/// completed after it is built.
	/// </summary>
	[Order.Flow(Order.Control.Registration)]
	public GameEntityGUID NewColonizedStarSystemGUID { get; set; }

	[Order.Flow(Order.Control.Registration)]
	public GameEntityGUID NewColonizedStarSystemHangarGUID { get; set; }

	[Order.Flow(Order.Control.Registration)]
	public OrderCreateFleetsFromGarrison.FleetDescription[] FleetsFromHangar { get; set; }

	[Order.Flow(Order.Control.Deserialization)]
	public bool FromMinorFactionAssimilation { get; private set; }

	[Order.Flow(Order.Control.Deserialization)]
	public bool DestroyTradingCompanyImprovements { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.ColonizedStarSystemGUID);
		writer.Write(this.NewOwnerEmpireIndex);
		writer.Write(this.DisplayedNewOwnerEmpireIndex);
		// The new system and hangar GUIDs are written between the owner indices and DestroyShips,
		// and Unpack must read them at the same position.
		writer.Write(this.NewColonizedStarSystemGUID);
		writer.Write(this.NewColonizedStarSystemHangarGUID);
		writer.Write(this.DestroyShips);
		writer.Write(this.KeepOriginGrowth);
		// A null fleet array is written as count 0, so after a round trip it comes back as an
		// empty array rather than null.
		writer.Write((this.FleetsFromHangar != null) ? this.FleetsFromHangar.Length : 0);
		if (this.FleetsFromHangar != null)
		{
			for (int i = 0; i < this.FleetsFromHangar.Length; i++)
			{
				this.FleetsFromHangar[i].Serialize(writer);
			}
		}
		// These two flags come after the fleet list, so they are read only after every fleet
		// description has been consumed.
		writer.Write(this.FromMinorFactionAssimilation);
		writer.Write(this.DestroyTradingCompanyImprovements);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
		this.NewOwnerEmpireIndex = reader.ReadInt32();
		this.DisplayedNewOwnerEmpireIndex = reader.ReadInt32();
		this.NewColonizedStarSystemGUID = (GameEntityGUID)reader.ReadUInt64();
		this.NewColonizedStarSystemHangarGUID = (GameEntityGUID)reader.ReadUInt64();
		this.DestroyShips = reader.ReadBoolean();
		this.KeepOriginGrowth = reader.ReadBoolean();
		int fleetDescriptionCount = reader.ReadInt32();
		// Rejects negative counts and, on seekable streams, counts larger than the remaining
		// bytes, allowing at least one byte per fleet description.
		if (fleetDescriptionCount < 0 || (reader.BaseStream.CanSeek && (long)fleetDescriptionCount > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid fleet description count.");
		}
		this.FleetsFromHangar = new OrderCreateFleetsFromGarrison.FleetDescription[fleetDescriptionCount];
		for (int i = 0; i < this.FleetsFromHangar.Length; i++)
		{
			this.FleetsFromHangar[i] = new OrderCreateFleetsFromGarrison.FleetDescription(reader);
		}
		this.FromMinorFactionAssimilation = reader.ReadBoolean();
		this.DestroyTradingCompanyImprovements = reader.ReadBoolean();
	}

	public override string ToString()
	{
		return string.Format("{0}, ColonizedStarSystemGUID:{1}, NewOwnerEmpireIndex:{2}, DisplayedNewOwnerEmpireIndex:{3}, DestroyShips:{4}, KeepOriginGrowth:{5}, FromMinorFactionAssimilation:{6}", new object[]
		{
			base.ToString(),
			this.ColonizedStarSystemGUID,
			this.NewOwnerEmpireIndex,
			this.DisplayedNewOwnerEmpireIndex,
			this.DestroyShips,
			this.KeepOriginGrowth,
			this.FromMinorFactionAssimilation
		});
	}
}
