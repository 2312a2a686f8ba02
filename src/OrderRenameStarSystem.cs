/*
 * Carries the GUID of a star system and a new name for it. The constructor copies the GUID from
 * the entity, and Pack and Unpack move the two fields in the same order.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Gives a star system a new name.
/// </summary>
public class OrderRenameStarSystem : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderRenameStarSystem";

	public OrderRenameStarSystem()
	{
	}

	public OrderRenameStarSystem(int empireIndex, IGameEntity system, string systemName)
		: base(empireIndex)
	{
		this.SystemGUID = system.GUID;
		this.SystemName = systemName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRenameStarSystem.AuthenticationPath;
		}
	}

	public GameEntityGUID SystemGUID { get; set; }

	public string SystemName { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.SystemGUID);
		// A null name is sent as an empty string, which Unpack returns as the empty string rather
		// than null.
		writer.Write(this.SystemName ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.SystemGUID = reader.ReadUInt64();
		this.SystemName = reader.ReadString();
	}
}
