/*
 * Asks for a number of representatives with a given population affinity to be added to a named
 * politics entry for one empire. The empire index goes to the base order. Pack writes the politics
 * name, the affinity and the Int32 count after the base data, and Unpack reads them back in that
 * order, storing each string in a StaticString property.
 */
using System;
using System.IO;
using Cyrotor;

public class OrderAddRepresentatives : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfTheInterior/OrderAddRepresentatives";

	public OrderAddRepresentatives(int empireIndex, StaticString politicsName, StaticString populationAffinity, int count) : base(empireIndex)
	{
		this.PoliticsName = politicsName;
		this.PopulationAffinity = populationAffinity;
		this.Count = count;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAddRepresentatives.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString PoliticsName { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString PopulationAffinity { get; private set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public int Count { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.PoliticsName);
		writer.Write(this.PopulationAffinity);
		writer.Write(this.Count);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.PoliticsName = reader.ReadString();
		this.PopulationAffinity = reader.ReadString();
		this.Count = reader.ReadInt32();
	}
}
