/*
 * Order naming a rebellion suppression action and the star system it targets. Pack writes the
 * system GUID as a ulong and then the action name, and Unpack reads them back in that order, so
 * the two methods must change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Applies a rebellion suppression action, by name, to a star system.
/// </summary>
public class OrderApplyRebellionSuppressionAction : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderApplyRebellionSuppressionAction";

	public OrderApplyRebellionSuppressionAction()
	{
	}

	public OrderApplyRebellionSuppressionAction(int empireIndex, GameEntityGUID starSystemGUID, StaticString actionName)
		: base(empireIndex)
	{
		this.StarSystemGUID = starSystemGUID;
		this.ActionName = actionName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplyRebellionSuppressionAction.AuthenticationPath;
		}
	}

	public GameEntityGUID StarSystemGUID { get; set; }

	public StaticString ActionName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.StarSystemGUID);
		// A null action name goes out as an empty string and comes back as empty.
		writer.Write((string)this.ActionName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StarSystemGUID = reader.ReadUInt64();
		this.ActionName = reader.ReadString();
	}
}
