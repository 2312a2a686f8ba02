/*
 * Names a contract, a list of term changes and a flag about simulating their application, with the
 * empire index stored in this class's own property.
 */
using System.IO;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Adds or removes terms of a diplomatic contract.
/// </summary>
public class OrderChangeDiplomaticContractTermsCollection : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderChangeDiplomaticContractTermsCollection";

	public OrderChangeDiplomaticContractTermsCollection(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticContractTermsCollection.AuthenticationPath;
		}
	}

	public GameEntityGUID ContractGUID { get; set; }

	public List<DiplomaticTermChange> DiplomaticTermChanges { get; set; }

	public bool SimulateTermsApplicationOnPreprocessor { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Pack writes the empire index, the contract GUID as a 64-bit value and the simulation
		// flag, and Unpack reads the same three values in the same order after the base data.
		writer.Write(this.EmpireIndex);
		writer.Write((ulong)this.ContractGUID);
		writer.Write(this.SimulateTermsApplicationOnPreprocessor);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.ContractGUID = reader.ReadUInt64();
		this.SimulateTermsApplicationOnPreprocessor = reader.ReadBoolean();
	}
}
