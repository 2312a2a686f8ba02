using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a hacking beacon.
/// </summary>
public class OrderDestroyHackingBeacon : Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDestroyHackingBeacon";

	public OrderDestroyHackingBeacon(int empireIndex) : base(empireIndex)
	{
	}

	public OrderDestroyHackingBeacon(GameEntityGUID beaconGUID) : base(-1)
	{
		this.BeaconGUID = beaconGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDestroyHackingBeacon.AuthenticationPath;
		}
	}

	public GameEntityGUID BeaconGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.BeaconGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.BeaconGUID = reader.ReadUInt64();
	}
}
