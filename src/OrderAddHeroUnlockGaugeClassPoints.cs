/*
 * Adds points to a named resource for an empire. The empire index goes to the base order, and Pack
 * and Unpack move the resource name and then the float points in that order. Points is the only
 * property here with a public setter, so it can change after construction.
 */
using System.IO;
using Cyrotor;

public class OrderAddHeroUnlockGaugeClassPoints : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderAddClassGaugePoints";

	public OrderAddHeroUnlockGaugeClassPoints(int empireIndex, StaticString resourceName, float points) : base(empireIndex)
	{
		this.ResourceName = resourceName;
		this.Points = points;
	}

	[Order.Flow(Order.Control.GameClientToModel)]
	public float Points { get; set; }

	[Order.Flow(Order.Control.GameClientToModel)]
	public StaticString ResourceName { get; private set; }

	public override StaticString Path
	{
		get
		{
			return OrderAddHeroUnlockGaugeClassPoints.AuthenticationPath;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(ResourceName);
		writer.Write(Points);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		ResourceName = reader.ReadString();
		Points = reader.ReadSingle();
	}
}
