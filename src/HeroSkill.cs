/*
 * Pairs a skill definition with the index of the level a hero reached. Serialization writes the
 * level as an attribute and the definition as a database element.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A skill a hero has unlocked, at a level (an index into the definition's skill levels).
/// </summary>
public class HeroSkill : ISerializable
{
	public HeroSkill(HeroSkillDefinition definition, int level)
	{
		this.Definition = definition;
		this.Level = level;
	}

	private HeroSkill()
	{
	}

	public HeroSkillDefinition Definition { get; private set; }

	public int Level { get; set; }

	public HeroSkillDefinition.HeroSkillLevelDefinition CurrentLevel
	{
		get
		{
			// An out-of-range level index gives null rather than an exception. E.g. Level 3 on a
			// skill with three levels (indices 0 to 2) gives null, as does any negative level.
			if (this.Definition.SkillLevels == null || this.Level < 0 || this.Level >= this.Definition.SkillLevels.Length)
			{
				return null;
			}
			return this.Definition.SkillLevels[this.Level];
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Level = serializer.SerializeAttribute<int>("Level", this.Level);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Definition = (HeroSkillDefinition)serializer.SerializeElement<DatabaseElementSerializer<HeroSkillDefinition>>("Definition", new DatabaseElementSerializer<HeroSkillDefinition>(this.Definition, Databases.GetDatabase<HeroSkillDefinition>(false)));
	}

	public SimulationDescriptor[] SenateDescriptors
	{
		get
		{
			HeroSkillDefinition.HeroSkillLevelDefinition currentLevel = this.CurrentLevel;
			// Never returns null: a missing level or missing senate descriptors give an empty
			// array.
			return (currentLevel != null && currentLevel.SenateDescriptors != null) ? currentLevel.SenateDescriptors : new SimulationDescriptor[0];
		}
	}
}
