/*
 * Carries a star system GUID and a list of descriptors, each saying how many people of a named
 * affinity go on one planet of that system. Pack writes the list as a count followed by each
 * descriptor's planet GUID, affinity name and count. Unpack rebuilds the list from scratch in the
 * same order.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Lays the populations of a star system out again on its planets, as described.
/// </summary>
public class OrderReorganizePopulationsOnSystem : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderReorganizePopulationsOnSystem";

	public OrderReorganizePopulationsOnSystem()
	{
	}

	public OrderReorganizePopulationsOnSystem(int empireIndex, GameEntityGUID starSystemGUID)
		: base(empireIndex)
	{
		this.StarSystemGUID = starSystemGUID;
	}

	public override StaticString Path
	{
		get
		{
			return OrderReorganizePopulationsOnSystem.AuthenticationPath;
		}
	}

	public GameEntityGUID StarSystemGUID { get; set; }

	/// <summary>
	/// Starts as an empty list, so descriptors can be added right after construction without a null
	/// check.
	/// </summary>
	public List<OrderReorganizePopulationsOnSystem.PopulationDescriptor> PopulationDescriptors { get; set; } = new List<OrderReorganizePopulationsOnSystem.PopulationDescriptor>();

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.StarSystemGUID);
		// A null list is written as count 0, so it comes back from Unpack as an empty list, not
		// null.
		writer.Write(this.PopulationDescriptors != null ? this.PopulationDescriptors.Count : 0);
		for (int index = 0; this.PopulationDescriptors != null && index < this.PopulationDescriptors.Count; index++)
		{
			writer.Write((ulong)this.PopulationDescriptors[index].PlanetGUID);
			// Two descriptors give count 2, then for each descriptor 8 bytes of GUID, a
			// length-prefixed name and a 4-byte count. A name that converts to a null string is
			// written empty.
			writer.Write((string)this.PopulationDescriptors[index].AffinityName ?? string.Empty);
			writer.Write(this.PopulationDescriptors[index].Count);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.StarSystemGUID = reader.ReadUInt64();
		this.PopulationDescriptors = new List<OrderReorganizePopulationsOnSystem.PopulationDescriptor>();
		int count = reader.ReadInt32();
		for (int index = 0; index < count; index++)
		{
			OrderReorganizePopulationsOnSystem.PopulationDescriptor descriptor = new OrderReorganizePopulationsOnSystem.PopulationDescriptor();
			descriptor.PlanetGUID = reader.ReadUInt64();
			descriptor.AffinityName = reader.ReadString();
			descriptor.Count = reader.ReadInt32();
			this.PopulationDescriptors.Add(descriptor);
		}
	}

	/// <summary>
	/// How many people of an affinity go on a planet.
	/// </summary>
	public class PopulationDescriptor
	{
		public GameEntityGUID PlanetGUID { get; set; }

		public StaticString AffinityName { get; set; }

		public int Count { get; set; }
	}
}
