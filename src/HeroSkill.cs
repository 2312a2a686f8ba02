using Cyrotor.Unity.Simulation;

/// <summary>
/// A skill a hero has unlocked, at a level (an index into the definition's skill levels).
/// </summary>
public class HeroSkill
{
	public HeroSkill(HeroSkillDefinition definition, int level)
	{
		this.Definition = definition;
		this.Level = level;
	}

	public HeroSkillDefinition Definition { get; private set; }

	public int Level { get; set; }

	public HeroSkillDefinition.HeroSkillLevelDefinition CurrentLevel
	{
		get
		{
			if (this.Definition.SkillLevels == null || this.Level < 0 || this.Level >= this.Definition.SkillLevels.Length)
			{
				return null;
			}
			return this.Definition.SkillLevels[this.Level];
		}
	}

	public SimulationDescriptor[] SenateDescriptors
	{
		get
		{
			HeroSkillDefinition.HeroSkillLevelDefinition currentLevel = this.CurrentLevel;
			return (currentLevel != null && currentLevel.SenateDescriptors != null) ? currentLevel.SenateDescriptors : new SimulationDescriptor[0];
		}
	}
}
