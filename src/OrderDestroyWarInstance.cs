using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Ends a war.
/// </summary>
public class OrderDestroyWarInstance : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDestroyWarInstance";

	public OrderDestroyWarInstance(int empireIndex) : base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderDestroyWarInstance.AuthenticationPath;
		}
	}

	public GameEntityGUID WarInstanceGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.WarInstanceGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.WarInstanceGUID = reader.ReadUInt64();
	}
}
