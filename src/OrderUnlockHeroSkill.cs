/*
 * Describes unlocking a hero skill at a level, with flags for a free unlock and for spending
 * specialization points. The first constructor reads the GUID and the skill name from live Hero
 * and HeroSkillDefinition objects. The second takes raw values and sets both flags to false. Pack
 * and Unpack move five fields in the order GUID, name, level, IsFree, SpendSpecializationPoints.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System.IO;

public class OrderUnlockHeroSkill : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderUnlockHeroSkill";

	public override StaticString Path
	{
		get
		{
			return OrderUnlockHeroSkill.AuthenticationPath;
		}
	}

	[Flow(Order.Control.GameClient)]
	public GameEntityGUID HeroGUID { get; set; }

	[Flow(Order.Control.GameClient)]
	public StaticString HeroSkillDefinitionName { get; set; }

	[Flow(Order.Control.GameClient)]
	public int Level { get; set; }

	[Flow(Order.Control.GameClient)]
	public bool IsFree { get; set; }

	[Flow(Order.Control.GameClient)]
	public bool SpendSpecializationPoints { get; set; }

	/// <summary>
	/// hero and definition must not be null, because their GUID and Name are read here. Both flags
	/// default to false.
	/// </summary>
	public OrderUnlockHeroSkill(int empireIndex, Hero hero, HeroSkillDefinition definition, int level, bool free = false, bool spendSpecializationPoints = false) : base(empireIndex)
	{
		this.HeroGUID = hero.GUID;
		this.HeroSkillDefinitionName = definition.Name;
		this.Level = level;
		this.IsFree = free;
		this.SpendSpecializationPoints = spendSpecializationPoints;
	}

	/// <summary>
	/// Raw-value form: the ulong and string are converted implicitly to GameEntityGUID and
	/// StaticString.
	/// </summary>
	public OrderUnlockHeroSkill(int empireIndex, ulong heroGUID, string definitionName, int level) : base(empireIndex)
	{
		this.HeroGUID = heroGUID;
		this.HeroSkillDefinitionName = definitionName;
		this.Level = level;
		this.IsFree = false;
		this.SpendSpecializationPoints = false;
	}

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write(this.HeroGUID);
		writer.Write(this.HeroSkillDefinitionName);
		writer.Write(this.Level);
		writer.Write(this.IsFree);
		writer.Write(this.SpendSpecializationPoints);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = reader.ReadUInt64();
		this.HeroSkillDefinitionName = reader.ReadString();
		this.Level = reader.ReadInt32();
		this.IsFree = reader.ReadBoolean();
		this.SpendSpecializationPoints = reader.ReadBoolean();
	}
}
