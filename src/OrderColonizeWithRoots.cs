using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Colonizes a planet through the roots of the empire; the preprocessor fixes the star system.
/// </summary>
public class OrderColonizeWithRoots : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonizeWithRoots";

	public OrderColonizeWithRoots()
	{
	}

	public OrderColonizeWithRoots(int empireIndex, GameEntityGUID planetGUID)
		: base(empireIndex)
	{
		this.PlanetGUID = planetGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderColonizeWithRoots.AuthenticationPath;
		}
	}

	public GameEntityGUID PlanetGUID { get; set; }

	public GameEntityGUID ColonizedStarSystemGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.PlanetGUID);
		writer.Write((ulong)this.ColonizedStarSystemGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PlanetGUID = reader.ReadUInt64();
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
	}
}
