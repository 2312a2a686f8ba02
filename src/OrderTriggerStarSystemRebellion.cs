/*
 * Names the star system in which to trigger a rebellion and serializes only its GUID after the
 * base order data. The empire index goes to the base constructor.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTriggerStarSystemRebellion : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderTriggerStarSystemRebellion";

	public override StaticString Path
	{
		get
		{
			return OrderTriggerStarSystemRebellion.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public GameEntityGUID StarSystemGUID { get; private set; }

	public OrderTriggerStarSystemRebellion(int empireIndex, GameEntityGUID starSystemGUID) : base(empireIndex)
	{
		this.StarSystemGUID = starSystemGUID;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.StarSystemGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StarSystemGUID = reader.ReadUInt64();
	}
}
