/*
 * Order naming a technology link of an empire by its StaticString name. The name is written as a
 * single string after the base fields and read back with ReadString.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderInteractWithTechnologyLink : Order
{
	public OrderInteractWithTechnologyLink(int empireIndex, Cyrotor.StaticString interactiveTechnologyLinkName) : base(empireIndex)
	{
		this.InteractiveTechnologyLinkName = interactiveTechnologyLinkName;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderInteractWithTechnologyLink.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public Cyrotor.StaticString InteractiveTechnologyLinkName { get; private set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		// Unpack reads this back with ReadString, so it must stay the only field written after the
		// base data.
		writer.Write(this.InteractiveTechnologyLinkName);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.InteractiveTechnologyLinkName = reader.ReadString();
	}

	public override string ToString()
	{
		return string.Format("{0}; InteractiveTechnologyLinkName:{1}", base.ToString(), this.InteractiveTechnologyLinkName);
	}

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfScience/OrderInteractWithTechnologyLink";
}
