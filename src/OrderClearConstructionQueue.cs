/*
 * Names the context whose construction queue is cleared by its GUID, serialized as one 64-bit
 * value after the base order data.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Cancels every construction in the queue of a context.
/// </summary>
public class OrderClearConstructionQueue : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfIndustry/OrderClearConstructionQueue";

	public OrderClearConstructionQueue()
	{
	}

	public OrderClearConstructionQueue(int empireIndex, IGameEntity context)
		: base(empireIndex)
	{
		// Only the GUID is kept, not the entity, so context must be non-null here or the property
		// access throws a NullReferenceException.
		this.ContextGUID = context.GUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderClearConstructionQueue.AuthenticationPath;
		}
	}

	public GameEntityGUID ContextGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.ContextGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.ContextGUID = reader.ReadUInt64();
	}
}
