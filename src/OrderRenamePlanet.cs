/*
 * Carries the GUID of a planet and a new name for it, written after the base order data in the
 * order Unpack reads them.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives a planet a new name.
/// </summary>
public class OrderRenamePlanet : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderRenamePlanet";

	public OrderRenamePlanet()
	{
	}

	public OrderRenamePlanet(int empireIndex, IGameEntity planet, string planetName)
		: base(empireIndex)
	{
		// Only the entity's GUID is kept, so the order holds no reference to the planet object
		// itself.
		this.PlanetGUID = planet.GUID;
		this.PlanetName = planetName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRenamePlanet.AuthenticationPath;
		}
	}

	public GameEntityGUID PlanetGUID { get; set; }

	public string PlanetName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.PlanetGUID);
		// A null name goes out as an empty string.
		writer.Write(this.PlanetName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PlanetGUID = reader.ReadUInt64();
		this.PlanetName = reader.ReadString();
	}
}
