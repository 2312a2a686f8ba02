/*
 * Order that carries a list of (affinity, desire name) pairs to apply for an empire. Callers add
 * pairs with AddDesireToApply. Pack writes the count and then each pair, and Unpack clears the
 * list and rebuilds it through the same method, so the order of the pairs is kept.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Applies the desires the empire's populations have come to, one (affinity, desire) pair each.
/// </summary>
public class OrderApplyPopulationDesires : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderApplyPopulationDesires";

	public OrderApplyPopulationDesires()
	{
	}

	public OrderApplyPopulationDesires(int empireIndex)
		: base(empireIndex)
	{
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplyPopulationDesires.AuthenticationPath;
		}
	}

	/// <summary>
	/// Created with the instance, so AddDesireToApply and Unpack never meet a null list. Repeated
	/// pairs are allowed.
	/// </summary>
	public List<OrderApplyPopulationDesires.DesireToApplyData> DesiresToApply { get; private set; } = new List<OrderApplyPopulationDesires.DesireToApplyData>();

	public void AddDesireToApply(StaticString affinity, StaticString name)
	{
		this.DesiresToApply.Add(new OrderApplyPopulationDesires.DesireToApplyData(affinity, name));
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.DesiresToApply.Count);
		for (int index = 0; index < this.DesiresToApply.Count; index++)
		{
			// A null affinity or name is written as an empty string and reads back as empty.
			writer.Write((string)this.DesiresToApply[index].Affinity ?? string.Empty);
			writer.Write((string)this.DesiresToApply[index].Name ?? string.Empty);
		}
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.DesiresToApply.Clear();
		int count = reader.ReadInt32();
		for (int index = 0; index < count; index++)
		{
			// Reading into a local makes the read order explicit: affinity, then name, as Pack
			// wrote them.
			StaticString affinity = reader.ReadString();
			this.AddDesireToApply(affinity, reader.ReadString());
		}
	}

	/// <summary>
	/// One desire, by name, of the population of an affinity.
	/// </summary>
	public struct DesireToApplyData
	{
		public DesireToApplyData(StaticString affinity, StaticString name)
		{
			this.Affinity = affinity;
			this.Name = name;
		}

		public StaticString Affinity;

		public StaticString Name;
	}
}
