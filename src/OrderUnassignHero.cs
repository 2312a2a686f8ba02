/*
 * Records which hero to unassign and whether to force it, taking the GUID from a Hero object. Pack
 * writes the GUID and then the flag, and Unpack reads them back in that order.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderUnassignHero : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderUnassignHero";

	public override StaticString Path
	{
		get
		{
			return OrderUnassignHero.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public GameEntityGUID HeroGUID { get; set; }

	[Flow(Order.Control.GameClient)]
	public bool Force { get; set; }

	/// <summary>
	/// hero must not be null, because its GUID is read here; force defaults to false.
	/// </summary>
	public OrderUnassignHero(int empireIndex, Hero hero, bool force = false) : base(empireIndex)
	{
		this.HeroGUID = hero.GUID;
		this.Force = force;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.HeroGUID);
		writer.Write(this.Force);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = reader.ReadUInt64();
		this.Force = reader.ReadBoolean();
	}
}
