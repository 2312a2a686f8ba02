using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Renames an alliance.
/// </summary>
public class OrderChangeAllianceName : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderChangeAllianceName";

	public OrderChangeAllianceName(int empireIndex) : base(empireIndex)
	{
	}

	public OrderChangeAllianceName(GameEntityGUID allianceGUID, string localizedName) : base(-1)
	{
		this.AllianceGUID = allianceGUID;
		this.LocalizedName = localizedName;
	}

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
		writer.Write((ulong)this.AllianceGUID);
		writer.Write(this.LocalizedName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AllianceGUID = reader.ReadUInt64();
		this.LocalizedName = reader.ReadString();
	}
}
