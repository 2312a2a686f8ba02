using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Buys an outpost on a planet with money; the preprocessor fixes the cost and the star system.
/// </summary>
public class OrderColonizeWithDust : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonizeWithDust";

	public OrderColonizeWithDust()
	{
	}

	public OrderColonizeWithDust(int empireIndex, GameEntityGUID planetGUID)
		: base(empireIndex)
	{
		this.PlanetGUID = planetGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderColonizeWithDust.AuthenticationPath;
		}
	}

	public GameEntityGUID PlanetGUID { get; set; }

	public GameEntityGUID ColonizedStarSystemGUID { get; set; }

	public float MoneyCost { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.PlanetGUID);
		writer.Write((ulong)this.ColonizedStarSystemGUID);
		writer.Write(this.MoneyCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PlanetGUID = reader.ReadUInt64();
		this.ColonizedStarSystemGUID = reader.ReadUInt64();
		this.MoneyCost = reader.ReadSingle();
	}
}
