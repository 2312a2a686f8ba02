/*
 * Describes a contract that one empire proposes to another, with the empire-point investment on
 * each side. Pack and Unpack write and read the contract GUID and the integer fields in one shared
 * order after the base order's data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Creates a diplomatic contract between two empires.
/// </summary>
public class OrderCreateDiplomaticContract : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderCreateDiplomaticContract";

	/// <summary>
	/// Sets only the sending empire, while the remaining fields stay at their defaults until
	/// assigned through their setters.
	/// </summary>
	public OrderCreateDiplomaticContract(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderCreateDiplomaticContract.AuthenticationPath;
		}
	}

	public GameEntityGUID ContractGUID { get; set; }

	public int EmpireWhichInitiatedIndex { get; set; }

	public int EmpireWhichReceivesIndex { get; set; }

	public DiplomaticOption[] Options { get; set; }

	public int EmpireWhichProposesEmpirePointInvestment { get; set; }

	public int EmpireWhichReceivesEmpirePointInvestment { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		// The GUID is written as a 64-bit unsigned value and read back with ReadUInt64. This
		// relies on GameEntityGUID converting both to and from ulong.
		writer.Write((ulong)this.ContractGUID);
		writer.Write(this.EmpireWhichInitiatedIndex);
		writer.Write(this.EmpireWhichReceivesIndex);
		writer.Write(this.EmpireWhichProposesEmpirePointInvestment);
		writer.Write(this.EmpireWhichReceivesEmpirePointInvestment);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ContractGUID = reader.ReadUInt64();
		this.EmpireWhichInitiatedIndex = reader.ReadInt32();
		this.EmpireWhichReceivesIndex = reader.ReadInt32();
		this.EmpireWhichProposesEmpirePointInvestment = reader.ReadInt32();
		this.EmpireWhichReceivesEmpirePointInvestment = reader.ReadInt32();
	}
}
