/*
 * Order under the interior department's path that carries a population name, plus the resource,
 * cost and duration of a boost. Pack and Unpack write and read these fields in one fixed order
 * after the base order data, so the two must change together.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Boosts the growth of one of the empire's populations for a while, for a cost worked out by the preprocessor.
/// </summary>
public class OrderApplyPopulationBoost : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderApplyPopulationBoost";

	public OrderApplyPopulationBoost()
	{
	}

	public OrderApplyPopulationBoost(int empireIndex, StaticString populationName)
		: base(empireIndex)
	{
		this.PopulationName = populationName;
	}

	public override StaticString Path
	{
		get
		{
			return OrderApplyPopulationBoost.AuthenticationPath;
		}
	}

	public StaticString PopulationName { get; set; }

	public StaticString ResourceName { get; set; }

	public float Cost { get; set; }

	public int Duration { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// A null name is written as an empty string, because BinaryWriter.Write(string) throws on
		// null. It reads back as empty, not null.
		writer.Write((string)this.PopulationName ?? string.Empty);
		writer.Write((string)this.ResourceName ?? string.Empty);
		writer.Write(this.Cost);
		writer.Write(this.Duration);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PopulationName = reader.ReadString();
		this.ResourceName = reader.ReadString();
		this.Cost = reader.ReadSingle();
		this.Duration = reader.ReadInt32();
	}
}
