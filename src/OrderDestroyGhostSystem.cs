using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Destroys a ghost star system.
/// </summary>
public class OrderDestroyGhostSystem : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderDestroyGhostSystem";

	public OrderDestroyGhostSystem()
	{
	}

	public OrderDestroyGhostSystem(int empireIndex, GameEntityGUID colonizeStarSystemGUID)
		: base(empireIndex)
	{
		this.ColonizeStarSystemGUID = colonizeStarSystemGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderDestroyGhostSystem.AuthenticationPath;
		}
	}

	public GameEntityGUID ColonizeStarSystemGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ColonizeStarSystemGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ColonizeStarSystemGUID = reader.ReadUInt64();
	}
}
