using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An improvement built in a star system from an improvement definition.
/// </summary>
public class StarSystemImprovement : Improvement
{
	private static readonly StaticString MoneyUpkeepProperty = new StaticString("MoneyUpkeep");

	public StarSystemImprovement(GameEntityGUID guid, StarSystemImprovementDefinition starSystemImprovementDefinition) : base(guid, new StaticString("StarSystemImprovement#" + guid))
	{
		this.StarSystemImprovementDefinition = starSystemImprovementDefinition;
	}

	public StarSystemImprovementDefinition StarSystemImprovementDefinition { get; private set; }

	public override IConstructible Constructible
	{
		get
		{
			return this.StarSystemImprovementDefinition;
		}
	}

	public bool IsTransferable
	{
		get
		{
			return !this.IsEternal;
		}
	}

	public float MoneyUpkeep
	{
		get
		{
			return this.GetPropertyValue(StarSystemImprovement.MoneyUpkeepProperty);
		}
	}

	public IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
	{
		return this.StarSystemImprovementDefinition.GetEncounterEntities();
	}

	public IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
	{
		return this.StarSystemImprovementDefinition.GetEncounterGlobalEffectDescriptors();
	}
}
