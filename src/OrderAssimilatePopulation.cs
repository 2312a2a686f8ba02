/*
 * Order naming the affinity of a population for the empire to assimilate. Pack writes only that
 * name after the base data, and Unpack reads it back.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Makes the empire assimilate the population of an affinity.
/// </summary>
public class OrderAssimilatePopulation : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAssimilatePopulation";

	public OrderAssimilatePopulation()
	{
	}

	public OrderAssimilatePopulation(int empireIndex, StaticString assimilatedPopulationAffinity)
		: base(empireIndex)
	{
		this.AssimilatedPopulationAffinity = assimilatedPopulationAffinity;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAssimilatePopulation.AuthenticationPath;
		}
	}

	public StaticString AssimilatedPopulationAffinity { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null affinity is written as an empty string, since BinaryWriter rejects null, and
		// reads back as empty.
		writer.Write((string)this.AssimilatedPopulationAffinity ?? string.Empty);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.AssimilatedPopulationAffinity = reader.ReadString();
	}
}
