/*
 * Order to heal one hero of an empire, with a force flag chosen by the caller and a Cost that the
 * constructor leaves at its default. The three fields follow the base data as GUID, flag, float.
 */
using Cyrotor;
using System.IO;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class OrderHealHero : Order
{
	public OrderHealHero(int empireIndex, GameEntityGUID heroGUID, bool force = false) : base(empireIndex)
	{
		this.HeroGUID = heroGUID;
		this.Force = force;
	}

	public override Cyrotor.StaticString Path
	{
		get
		{
			return OrderHealHero.AuthenticationPath;
		}
	}

	[Order.Flow(Order.Control.Client)]
	public GameEntityGUID HeroGUID { get; set; }

	[Order.Flow(Order.Control.Client)]
	public bool Force { get; set; }

	/// <summary>
	/// Cost is public and settable on both sides of the flow, and it is packed even when never
	/// assigned, in which case it goes out as 0.
	/// </summary>
	[Order.Flow(Order.Control.Both)]
	public float Cost { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.HeroGUID);
		writer.Write(this.Force);
		writer.Write(this.Cost);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = (GameEntityGUID)reader.ReadUInt64();
		this.Force = reader.ReadBoolean();
		this.Cost = reader.ReadSingle();
	}

	public static Cyrotor.StaticString AuthenticationPath = "DepartmentOfEducation/OrderHealHero";
}
