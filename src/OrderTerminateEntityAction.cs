/*
 * Identifies an entity action to end by its numeric id for the given empire. Pack and Unpack add
 * only that 64-bit id after the base order, and subclasses append their own fields after it.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTerminateEntityAction : Order
{
	public OrderTerminateEntityAction(int empireIndex, ulong entityActionId) : base(empireIndex)
	{
		this.EntityActionId = entityActionId;
	}

	public static StaticString AuthenticationPath = "DepartmentOfLabour/OrderEndEntityAction";

	public override StaticString Path
	{
		get
		{
			return OrderTerminateEntityAction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Deserialization)]
	public ulong EntityActionId { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.EntityActionId);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.EntityActionId = reader.ReadUInt64();
	}

	/// <summary>
	/// Appends the action id to the base text.
	/// </summary>
	public override string ToString()
	{
		return string.Format("{0}; EntityActionId: {1}", base.ToString(), this.EntityActionId);
	}
}
