/*
 * Requests destroying a hacking beacon. Pack and Unpack carry the empire index and the beacon
 * GUID, in that order, after the base data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a hacking beacon.
/// </summary>
public class OrderDestroyHackingBeacon : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDestroyHackingBeacon";

	public OrderDestroyHackingBeacon(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	/// <summary>
	/// Builds the order for the given beacon with no issuing empire, which is marked by an
	/// EmpireIndex of -1.
	/// </summary>
	public OrderDestroyHackingBeacon(GameEntityGUID beaconGUID)
	{
		this.EmpireIndex = -1;
		this.BeaconGUID = beaconGUID;
	}

	public int EmpireIndex { get; private set; }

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
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.BeaconGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.BeaconGUID = reader.ReadUInt64();
	}
}
