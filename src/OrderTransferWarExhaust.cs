/*
 * Carries a war exhaust amount for one role in a war instance. The constructor uses the
 * parameterless base constructor, so no empire index is passed to the base. Pack writes the GUID,
 * then the role as an int, then the float, which differs from the order the properties are
 * declared in; Unpack must read in that same order.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTransferWarExhaust : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameClient/OrderTransferWarExhaust";

	public override StaticString Path
	{
		get
		{
			return OrderTransferWarExhaust.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameServer)]
	public GameEntityGUID WarInstanceGUID { get; private set; }

	[Flow(Order.Control.GameServer)]
	public float WarExhaust { get; private set; }

	[Flow(Order.Control.GameServer)]
	public WarGroup.Role Role { get; private set; }

	public OrderTransferWarExhaust(GameEntityGUID warInstanceGuid, float warExhaust, WarGroup.Role role)
	{
		this.WarInstanceGUID = warInstanceGuid;
		this.WarExhaust = warExhaust;
		this.Role = role;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.WarInstanceGUID);
		// The role travels as its int value and is cast back in Unpack. Any int read back converts
		// to the enum without a range check.
		writer.Write((int)this.Role);
		writer.Write(this.WarExhaust);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.WarInstanceGUID = reader.ReadUInt64();
		this.Role = (WarGroup.Role)reader.ReadInt32();
		this.WarExhaust = reader.ReadSingle();
	}

	public override string ToString()
	{
		return string.Format("{0}: WarInstanceGUID:{1}, Role:{2}, WarExhaust:{3}", new object[]
		{
			base.ToString(),
			this.WarInstanceGUID,
			this.Role,
			this.WarExhaust
		});
	}
}
