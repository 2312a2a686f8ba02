using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Runs the faction trait commands that were waiting for the empire to have a home system.
/// </summary>
public class OrderExecuteCommandsWaitingForHomeSystem : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderExecuteCommandsWaitingForHomeSystem";

	public OrderExecuteCommandsWaitingForHomeSystem()
	{
	}

	public OrderExecuteCommandsWaitingForHomeSystem(int empireIndex)
		: base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderExecuteCommandsWaitingForHomeSystem.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
	}
}
