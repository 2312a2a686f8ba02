/*
 * Sets a hero's experience, cooldown and health in one order, packed as the hero GUID and three
 * floats after the base order fields.
 */
using System.IO;
using Cyrotor;

public class OrderSetHeroProperties : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderSetHeroProperties";

	[Order.Flow(Order.Control.Check)]
	public GameEntityGUID HeroGUID { get; set; }

	[Order.Flow(Order.Control.Check)]
	public float Experience { get; set; }

	[Order.Flow(Order.Control.Check)]
	public float Cooldown { get; set; }

	[Order.Flow(Order.Control.Check)]
	public float Health { get; set; }

	public override StaticString Path => AuthenticationPath;

	/// <summary>
	/// Each null argument falls back to the hero's current value, so the order always carries all
	/// three numbers. For example, experience null, cooldown 2 and health null give Experience =
	/// hero.Experience, Cooldown = 2 and Health = hero.Health. hero must be non-null, since its
	/// GUID is read first.
	/// </summary>
	public OrderSetHeroProperties(int empireIndex, Hero hero, float? experience, float? cooldown, float? health)
		: base(empireIndex)
	{
		HeroGUID = hero.GUID;
		if (experience.HasValue)
		{
			Experience = experience.Value;
		}
		else
		{
			Experience = hero.Experience;
		}
		if (cooldown.HasValue)
		{
			Cooldown = cooldown.Value;
		}
		else
		{
			Cooldown = hero.GetAssignmentCooldownRaw();
		}
		if (health.HasValue)
		{
			Health = health.Value;
		}
		else
		{
			Health = hero.Health;
		}
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(HeroGUID);
		writer.Write(Experience);
		writer.Write(Cooldown);
		writer.Write(Health);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		// Read in Pack's order: GUID, experience, cooldown, health.
		HeroGUID = reader.ReadUInt64();
		Experience = reader.ReadSingle();
		Cooldown = reader.ReadSingle();
		Health = reader.ReadSingle();
	}
}
