/*
 * Sends a contract GUID and a new option count, with the empire index held in this class's own
 * property. Pack writes the index, the GUID as a 64-bit value, then the count, and Unpack reads
 * them back in that order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Changes how many options a diplomatic contract offers.
/// </summary>
public class OrderChangeDiplomaticContractOptionCount : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderChangeDiplomaticContractOptionCount";

	/// <summary>
	/// Only the empire index is set here; ContractGUID and OptionCount stay at their defaults until
	/// they are assigned or unpacked.
	/// </summary>
	public OrderChangeDiplomaticContractOptionCount(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractOptionCount.AuthenticationPath;
		}
	}

	public GameEntityGUID ContractGUID { get; set; }

	public int OptionCount { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.ContractGUID);
		writer.Write(this.OptionCount);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ContractGUID = reader.ReadUInt64();
		this.OptionCount = reader.ReadInt32();
	}
}
