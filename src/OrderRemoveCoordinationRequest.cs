/*
 * Carries the GUID of a coordination request to remove, plus the issuing empire index. This class
 * stores that index itself and writes it right after the base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes a coordination request.
/// </summary>
public class OrderRemoveCoordinationRequest : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRemoveCoordinationRequest";

	public OrderRemoveCoordinationRequest(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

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
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.CoordinationRequestGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Fields are read back in the order Pack wrote them: the empire index as a 4-byte int,
		// then the GUID as an 8-byte unsigned value.
		this.EmpireIndex = reader.ReadInt32();
		this.CoordinationRequestGUID = reader.ReadUInt64();
	}
}
