/*
 * Order to injure one hero. Only the hero's GUID is kept from the constructor, and it is
 * serialized after the base fields.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderInjureHero : Order
{
	/// <summary>
	/// The hero is dereferenced immediately to read its GUID, so it must not be null.
	/// </summary>
	public OrderInjureHero(int empireIndex, Hero hero, bool force = false) : base(empireIndex)
	{
		this.HeroGUID = hero.GUID;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderInjureHero.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID HeroGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.HeroGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
	}

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfEducation/OrderInjureHero";
}
