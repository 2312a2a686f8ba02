/*
 * Carries the GUID of a node effect to remove, together with an empire index kept on this class.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Removes a node effect.
/// </summary>
public class OrderRemoveNodeEffect : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderRemoveNodeEffect";

	public OrderRemoveNodeEffect(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderRemoveNodeEffect.AuthenticationPath;
		}
	}

	public GameEntityGUID GUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// The empire index is written before the GUID, and Unpack must read them in that same
		// order.
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.GUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.GUID = reader.ReadUInt64();
	}
}
