/*
 * Carries an empire index and the GUID of a war instance, sent on the GameServer path and packed
 * to a byte stream and back.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Ends a war.
/// </summary>
public class OrderDestroyWarInstance : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDestroyWarInstance";

	public OrderDestroyWarInstance(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyWarInstance.AuthenticationPath;
		}
	}

	public GameEntityGUID WarInstanceGUID { get; set; }

	/// <summary>
	/// Writes 12 bytes after the base fields: the index as 4 bytes, then the GUID as an 8-byte
	/// ulong, in the order Unpack reads them.
	/// </summary>
	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.WarInstanceGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.WarInstanceGUID = reader.ReadUInt64();
	}
}
