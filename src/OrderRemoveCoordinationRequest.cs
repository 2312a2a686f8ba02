using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes a coordination request.
/// </summary>
public class OrderRemoveCoordinationRequest : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRemoveCoordinationRequest";

	public OrderRemoveCoordinationRequest(int empireIndex) : base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderRemoveCoordinationRequest.AuthenticationPath;
		}
	}

	public GameEntityGUID CoordinationRequestGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.CoordinationRequestGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.CoordinationRequestGUID = reader.ReadUInt64();
	}
}
