using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Assigns a hero to something that takes heroes (a fleet, a star system, a post), or unassigns it
/// when the assignation is null.
/// </summary>
public class OrderAssignHero : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderAssignHero";

	public OrderAssignHero()
	{
	}

	public OrderAssignHero(int empireIndex, IGameEntity hero, IHeroAssignation assignation)
		: base(empireIndex)
	{
		this.HeroGUID = hero.GUID;
		this.AssignationGUID = (assignation != null) ? assignation.GUID : GameEntityGUID.Zero;
	}

	public override StaticString Path
	{
		get
		{
			return OrderAssignHero.AuthenticationPath;
		}
	}

	public GameEntityGUID HeroGUID { get; set; }

	public GameEntityGUID AssignationGUID { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.HeroGUID);
		writer.Write((ulong)this.AssignationGUID);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = reader.ReadUInt64();
		this.AssignationGUID = reader.ReadUInt64();
	}
}
