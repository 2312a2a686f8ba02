/*
 * Requests destroying a hacking operation's backdoor, with flags for doing it silently and for
 * recovering a fleet. Pack and Unpack carry the empire index, the backdoor GUID and both flags, in
 * that order, after the base data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a hacking operation's backdoor.
/// </summary>
public class OrderDestroyHackingOperationBackdoor : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderDestroyHackingOperationBackdoor";

	public OrderDestroyHackingOperationBackdoor(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	/// <summary>
	/// Sets the backdoor, the issuing empire and the silent flag, while RecoverFleet stays false
	/// until set.
	/// </summary>
	public OrderDestroyHackingOperationBackdoor(GameEntityGUID backdoorGUID, int empireIndex, bool silent)
	{
		this.EmpireIndex = -1;
		this.BackdoorGUID = backdoorGUID;
		this.EmpireIndex = empireIndex;
		this.Silent = silent;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderDestroyHackingOperationBackdoor.AuthenticationPath;
		}
	}

	public GameEntityGUID BackdoorGUID { get; set; }

	public bool Silent { get; set; }

	public bool RecoverFleet { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.BackdoorGUID);
		// The two flags follow the GUID as one byte each, in the order Unpack reads them.
		writer.Write(this.Silent);
		writer.Write(this.RecoverFleet);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.BackdoorGUID = reader.ReadUInt64();
		this.Silent = reader.ReadBoolean();
		this.RecoverFleet = reader.ReadBoolean();
	}
}
