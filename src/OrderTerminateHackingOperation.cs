/*
 * Carries the GUID of a hacking operation to terminate. The GUID is written after the base order
 * fields and read back as a 64-bit value, and ToString appends it to the base text. The base is
 * built with its parameterless constructor, so no empire index is set here.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTerminateHackingOperation : Cyrotor.Unity.Game.Orders.Order
{
	public OrderTerminateHackingOperation(GameEntityGUID operationGUID)
	{
		this.OperationGUID = operationGUID;
	}

	public static StaticString AuthenticationPath = "GameClient/OrderTerminateHackingOperation";

	public override StaticString Path
	{
		get
		{
			return OrderTerminateHackingOperation.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public GameEntityGUID OperationGUID { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.OperationGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.OperationGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}; OperationGUID:{1}", base.ToString(), this.OperationGUID);
	}
}
