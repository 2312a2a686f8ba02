using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Buys an outpost on a planet with money; the preprocessor fixes the cost and the star system.
/// </summary>
public class OrderColonizeWithDust : OrderColonize
{
	public static new StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderColonizeWithDust";

	public OrderColonizeWithDust()
	{
	}

	public OrderColonizeWithDust(int empireIndex, GameEntityGUID planetGUID)
		: base(empireIndex, planetGUID, StarSystemState.Outpost, null)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderColonizeWithDust.AuthenticationPath;
		}
	}

	public float MoneyCost { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.MoneyCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.MoneyCost = reader.ReadSingle();
	}
}
