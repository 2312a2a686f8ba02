using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Recruits a hero: one the academy offers, or a new one of a definition from an unlock gauge.
/// </summary>
public class OrderRecruitHero : Order
{
	public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderRecruitHero";

	public OrderRecruitHero()
	{
	}

	public OrderRecruitHero(int empireIndex, HeroDefinition heroDefinition)
		: base(empireIndex)
	{
		this.HeroDefinitionName = heroDefinition.Name;
		this.GaugeIndex = -1;
	}

	public OrderRecruitHero(int empireIndex, StaticString heroDefinitionName, int gaugeIndex)
		: base(empireIndex)
	{
		this.HeroDefinitionName = heroDefinitionName;
		this.GaugeIndex = gaugeIndex;
	}

	public override StaticString Path
	{
		get
		{
			return OrderRecruitHero.AuthenticationPath;
		}
	}

	public GameEntityGUID HeroGUID { get; set; }

	public StaticString HeroDefinitionName { get; set; }

	/// <summary>
	/// The unlock gauge that offered the hero; -1 for a hero of the academy.
	/// </summary>
	public int GaugeIndex { get; set; }

	public GameEntityGUID HeroShipGUID { get; set; }

	public GameEntityGUID HeroShipDesignGUID { get; set; }

	public uint HeroShipModel { get; set; }

	public override void Pack(BinaryWriter writer)
	{
		base.Pack(writer);
		writer.Write((ulong)this.HeroGUID);
		writer.Write((string)this.HeroDefinitionName ?? string.Empty);
		writer.Write(this.GaugeIndex);
		writer.Write((ulong)this.HeroShipGUID);
		writer.Write((ulong)this.HeroShipDesignGUID);
		writer.Write(this.HeroShipModel);
	}

	public override void Unpack(BinaryReader reader)
	{
		base.Unpack(reader);
		this.HeroGUID = reader.ReadUInt64();
		this.HeroDefinitionName = reader.ReadString();
		this.GaugeIndex = reader.ReadInt32();
		this.HeroShipGUID = reader.ReadUInt64();
		this.HeroShipDesignGUID = reader.ReadUInt64();
		this.HeroShipModel = reader.ReadUInt32();
	}
}
