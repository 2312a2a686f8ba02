/*
 * Carries a pressure amount between two empires identified by index, and passes no empire index to
 * the base order. Pack writes the two indexes and the float pressure after the base data, and
 * Unpack must read them in exactly that order. ToString appends the three values to the base
 * order's text.
 */
using System.IO;
using Cyrotor;

public class OrderAddDiplomaticPressure : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderAddDiplomaticPressure";

	public OrderAddDiplomaticPressure(int firstEmpireIndex, int secondEmpireIndex, float pressure)
	{
		this.FirstEmpireIndex = firstEmpireIndex;
		this.SecondEmpireIndex = secondEmpireIndex;
		this.Pressure = pressure;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddDiplomaticPressure.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public int FirstEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public int SecondEmpireIndex { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public float Pressure { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.FirstEmpireIndex);
		writer.Write(this.SecondEmpireIndex);
		// Pressure is a 4-byte float, matched by ReadSingle in Unpack; changing its type means
		// changing both sides.
		writer.Write(this.Pressure);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.FirstEmpireIndex = reader.ReadInt32();
		this.SecondEmpireIndex = reader.ReadInt32();
		this.Pressure = reader.ReadSingle();
	}

	public override string ToString()
	{
		return string.Format("{0}: FirstEmpireIndex:{1}, SecondEmpireIndex:{2}, Pressure:{3}", new object[]
		{
			base.ToString(),
			this.FirstEmpireIndex,
			this.SecondEmpireIndex,
			this.Pressure
		});
	}
}
