/*
 * Carries a contract GUID, a target state, an option index and two point costs, one for each side
 * of the contract. These are serialized after the base data and this class's own empire index.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Moves a diplomatic contract to a new state; the server fills in the empire point costs.
/// </summary>
public class OrderChangeDiplomaticContractState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderChangeDiplomaticContractState";

	public OrderChangeDiplomaticContractState(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractState.AuthenticationPath;
		}
	}

	public GameEntityGUID ContractGUID { get; set; }

	public DiplomaticContractState DiplomaticContractNewState { get; set; }

	public int OptionIndex { get; set; }

	public float EmpireWhichProposesEmpirePointCost { get; set; }

	public float EmpireWhichReceivesEmpirePointCost { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.ContractGUID);
		// The state enum travels as its 32-bit integer value, and on read any integer casts back
		// without a range check, so sender and receiver must agree on the enum's values.
		writer.Write((int)this.DiplomaticContractNewState);
		writer.Write(this.OptionIndex);
		// Both costs are 4-byte floats written proposer first; swapping the order here or in
		// Unpack would exchange the costs between the two empires.
		writer.Write(this.EmpireWhichProposesEmpirePointCost);
		writer.Write(this.EmpireWhichReceivesEmpirePointCost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ContractGUID = reader.ReadUInt64();
		this.DiplomaticContractNewState = (DiplomaticContractState)reader.ReadInt32();
		this.OptionIndex = reader.ReadInt32();
		this.EmpireWhichProposesEmpirePointCost = reader.ReadSingle();
		this.EmpireWhichReceivesEmpirePointCost = reader.ReadSingle();
	}
}
