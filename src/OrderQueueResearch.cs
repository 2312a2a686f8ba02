/*
 * Carries a request to put a named technology into the research queue, at the end or at the head,
 * as a packable order. Pack and Unpack handle the same fields in the same order after the base
 * order data. A field added to one must be added to the other at the same place.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Queues the research of a technology, by name, at the end of the research queue or at its head.
/// </summary>
public class OrderQueueResearch : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfScience/OrderQueueResearch";

	public OrderQueueResearch()
	{
	}

	public OrderQueueResearch(int empireIndex, StaticString technologyName, OrderQueueResearch.QueuePosition position = OrderQueueResearch.QueuePosition.Normal)
		: base(empireIndex)
	{
		this.TechnologyName = technologyName;
		this.Position = position;
	}

	public override StaticString Path
	{
		get
		{
			return OrderQueueResearch.AuthenticationPath;
		}
	}

	public StaticString TechnologyName { get; set; }

	public OrderQueueResearch.QueuePosition Position { get; set; }

	[Order.Flow(Order.Control.Server)]
	public GameEntityGUID ConstructionGameEntityGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// If the name converts to a null string, an empty string is written instead, so Unpack
		// always finds a string to read.
		writer.Write((string)this.TechnologyName ?? string.Empty);
		// The position is written as its int value, so Normal goes out as 0 and Head as 1.
		writer.Write((int)this.Position);
		writer.Write((ulong)this.ConstructionGameEntityGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.TechnologyName = reader.ReadString();
		this.Position = (OrderQueueResearch.QueuePosition)reader.ReadInt32();
		this.ConstructionGameEntityGUID = reader.ReadUInt64();
	}

	public enum QueuePosition
	{
		Normal,
		Head
	}
}
