/*
 * Ends a sleep fleet action as its base order does and also records why the action was
 * interrupted. The cause is written after the base fields as an int and read back by casting that
 * int to the enum, so the enum values must match between sender and receiver.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTerminateSleepFleetAction : OrderTerminateEntityAction
{
	public OrderTerminateSleepFleetAction(int empireIndex, ulong entityActionId, SleepFleetAction.InterruptionCause interruptionCause) : base(empireIndex, entityActionId)
	{
		this.InterruptionCause = interruptionCause;
	}

	/// <summary>
	/// Hides the base path so that this order uses its own.
	/// </summary>
	public new static StaticString AuthenticationPath = "DepartmentOfLabour/OrderTerminateSleepFleetAction";

	public override StaticString Path
	{
		get
		{
			return OrderTerminateSleepFleetAction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Registration)]
	public SleepFleetAction.InterruptionCause InterruptionCause { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((int)this.InterruptionCause);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.InterruptionCause = (SleepFleetAction.InterruptionCause)reader.ReadInt32();
	}

	public override string ToString()
	{
		return string.Format("{0}, InterruptionCause:{1}", base.ToString(), this.InterruptionCause);
	}
}
