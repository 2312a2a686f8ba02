/*
 * Holds an entity action ID for an empire and writes it as a single 64-bit value after the base
 * order data; ToString appends the ID to the base description.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

/// <summary>
/// Order from the server that completes a running movement entity action once its fleet arrived.
/// </summary>
public class OrderCompleteUsePortalFleetAction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfLabour/OrderCompleteUsePortalFleetAction";

	public OrderCompleteUsePortalFleetAction(int empireIndex, ulong entityActionId) : base(empireIndex)
	{
		this.EntityActionId = entityActionId;
	}

	public override StaticString Path
	{
		get
		{
			return OrderCompleteUsePortalFleetAction.AuthenticationPath;
		}
	}

	/// <summary>
	/// Because of the private setter, the value comes only from the constructor or from Unpack.
	/// </summary>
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
		// Reads the ID from the same position Pack wrote it, right after the base fields.
		this.EntityActionId = reader.ReadUInt64();
	}

	public override string ToString()
	{
		return string.Format("{0}; EntityActionId: {1}", base.ToString(), this.EntityActionId);
	}
}
