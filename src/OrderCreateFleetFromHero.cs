/*
 * Requests a new fleet built around a hero at a node position. Pack and Unpack move the position,
 * the hero GUID and the fleet GUID, in that fixed order, after the base order's data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a fleet around a hero at a node; the preprocessor fixes the fleet's GUID.
/// </summary>
public class OrderCreateFleetFromHero : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderCreateFleetFromHero";

	public OrderCreateFleetFromHero()
	{
	}

	public OrderCreateFleetFromHero(int empireIndex, NodePosition position, Hero hero)
		: base(empireIndex)
	{
		this.Position = position;
		// Only the hero's GUID is kept, so hero must not be null here. Neither constructor sets
		// FleetGUID, which stays at its default.
		this.HeroGUID = hero.GUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCreateFleetFromHero.AuthenticationPath;
		}
	}

	public NodePosition Position { get; set; }

	public GameEntityGUID HeroGUID { get; set; }

	public GameEntityGUID FleetGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		NodePosition.Serialize(writer, this.Position);
		writer.Write((ulong)this.HeroGUID);
		writer.Write((ulong)this.FleetGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.Position = NodePosition.Deserialize(reader);
		this.HeroGUID = reader.ReadUInt64();
		this.FleetGUID = reader.ReadUInt64();
	}
}
