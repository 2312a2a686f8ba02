/*
 * Ends an entity action as its base order does and adds an optional list of mission GUIDs. The
 * list is written after the base fields as an int count followed by each GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderTerminateAttackSystemPirateDiplomaticAction : OrderTerminateEntityAction
{
	public OrderTerminateAttackSystemPirateDiplomaticAction(int empireIndex, ulong entityActionId) : base(empireIndex, entityActionId)
	{
	}

	/// <summary>
	/// Hides the base AuthenticationPath so that this order reports its own path.
	/// </summary>
	public new static StaticString AuthenticationPath = "DepartmentOfLabour/OrderTerminateAttackSystemPirateDiplomaticAction";

	public override StaticString Path
	{
		get
		{
			return OrderTerminateAttackSystemPirateDiplomaticAction.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Optional)]
	public GameEntityGUID[] MissionGUIDs { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null list is sent as count 0, so Unpack yields an empty array rather than null.
		if (this.MissionGUIDs != null)
		{
			writer.Write(this.MissionGUIDs.Length);
			for (int i = 0; i < this.MissionGUIDs.Length; i++)
			{
				writer.Write(this.MissionGUIDs[i]);
			}
		}
		else
		{
			writer.Write(0);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		int missionCount = reader.ReadInt32();
		// Each GUID is read as an 8-byte integer, so on a seekable stream 4 missions need 32 bytes
		// left. Fewer bytes, or a negative count, throws.
		if (missionCount < 0 || (reader.BaseStream.CanSeek && (long)missionCount * 8L > reader.BaseStream.Length - reader.BaseStream.Position))
		{
			throw new InvalidDataException("Invalid mission count.");
		}
		this.MissionGUIDs = new GameEntityGUID[missionCount];
		for (int i = 0; i < this.MissionGUIDs.Length; i++)
		{
			this.MissionGUIDs[i] = (GameEntityGUID)reader.ReadUInt64();
		}
	}
}
