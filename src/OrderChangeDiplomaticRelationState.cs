/*
 * Describes a change of relation state between an initiator and a target empire, given by state
 * name, with a notify flag. The empire index lives in this class's own property and is written
 * first after the base data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Changes the diplomatic relation between two empires.
/// </summary>
public class OrderChangeDiplomaticRelationState : Cyrotor.Unity.Game.Orders.Order
{
	public static StaticString AuthenticationPath = "GameServer/OrderChangeDiplomaticRelationState";

	public OrderChangeDiplomaticRelationState(int empireIndex)
	{
		this.EmpireIndex = empireIndex;
	}

	public OrderChangeDiplomaticRelationState(int initiatorEmpireIndex, int targetEmpireIndex, StaticString newDiplomaticRelationStateName, bool notify)
	{
		// This constructor stores -1 as the empire index and fills in the two empire indices, the
		// state name and the notify flag instead.
		this.EmpireIndex = -1;
		this.InitiatorEmpireIndex = initiatorEmpireIndex;
		this.TargetEmpireIndex = targetEmpireIndex;
		this.NewDiplomaticRelationStateName = newDiplomaticRelationStateName;
		this.Notify = notify;
	}

	public int EmpireIndex { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderChangeDiplomaticRelationState.AuthenticationPath;
		}
	}

	public int InitiatorEmpireIndex { get; set; }

	public int TargetEmpireIndex { get; set; }

	public StaticString NewDiplomaticRelationStateName { get; set; }

	public bool Notify { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EmpireIndex);
		writer.Write(this.InitiatorEmpireIndex);
		writer.Write(this.TargetEmpireIndex);
		// A null or empty state name is written as an empty string because the writer rejects
		// null; on read, that empty string is assigned back through the StaticString conversion.
		writer.Write(StaticString.IsNullOrEmpty(this.NewDiplomaticRelationStateName) ? string.Empty : this.NewDiplomaticRelationStateName.ToString());
		writer.Write(this.Notify);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EmpireIndex = reader.ReadInt32();
		this.InitiatorEmpireIndex = reader.ReadInt32();
		this.TargetEmpireIndex = reader.ReadInt32();
		this.NewDiplomaticRelationStateName = reader.ReadString();
		this.Notify = reader.ReadBoolean();
	}
}
