/*
 * Carries an alliance GUID and a new display name, with the issuing empire index kept in this
 * class's own property. Pack writes that index right after the base data, then the GUID as a
 * 64-bit value, then the name as a string.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Renames an alliance.
/// </summary>
public class OrderChangeAllianceName : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderChangeAllianceName";

	public OrderChangeAllianceName(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderChangeAllianceName(GameEntityGUID allianceGUID, string localizedName)
	{
		// Orders built from an alliance and a name carry -1 here instead of an empire index.
		this.EmpireIndex = -1;
		this.AllianceGUID = allianceGUID;
		this.LocalizedName = localizedName;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeAllianceName.AuthenticationPath;
		}
	}

	public GameEntityGUID AllianceGUID { get; set; }

	public string LocalizedName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.AllianceGUID);
		// A null name is written as empty, since the writer rejects null; it unpacks as an empty
		// string.
		writer.Write(this.LocalizedName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.AllianceGUID = reader.ReadUInt64();
		this.LocalizedName = reader.ReadString();
	}
}
