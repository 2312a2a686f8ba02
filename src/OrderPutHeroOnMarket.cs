/*
 * Carries the GUIDs of a hero, its ship design and its ship, along with the ship model, a UID and
 * the hero level, all packed after the empire index.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Puts a hero for sale on the market; the server creates its hero, ship and ship design.
/// </summary>
public class OrderPutHeroOnMarket : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderPutHeroOnMarket";

	public OrderPutHeroOnMarket(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderPutHeroOnMarket.AuthenticationPath;
		}
	}

	public HeroDefinition HeroDefinition { get; set; }

	public GameEntityGUID HeroGUID { get; set; }

	public GameEntityGUID ShipDesignGUID { get; set; }

	public GameEntityGUID ShipGUID { get; set; }

	public uint ShipModel { get; set; }

	public ulong UID { get; set; }

	public int HeroLevel { get; set; }

	/// <summary>
	/// Writes 44 bytes after the base fields: 4 for the index, 24 for three GUIDs, 4 for the uint
	/// model, 8 for UID and 4 for the level.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.HeroGUID);
		writer.Write((ulong)this.ShipDesignGUID);
		writer.Write((ulong)this.ShipGUID);
		writer.Write(this.ShipModel);
		writer.Write(this.UID);
		writer.Write(this.HeroLevel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.HeroGUID = reader.ReadUInt64();
		this.ShipDesignGUID = reader.ReadUInt64();
		this.ShipGUID = reader.ReadUInt64();
		// ShipModel is read as a 4-byte uint, matching the uint Pack writes, and reading it as a
		// ulong would shift every later field.
		this.ShipModel = reader.ReadUInt32();
		this.UID = reader.ReadUInt64();
		this.HeroLevel = reader.ReadInt32();
	}
}
