/*
 * A game entity for an improvement built in a star system, holding the definition it was built
 * from. Its constructible, encounter entities and encounter global-effect descriptors all come
 * from that definition. Its money upkeep is read from the entity's own MoneyUpkeep property. When
 * the entity is serialized, the definition is stored by reference into the definition database.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An improvement built in a star system from an improvement definition.
/// </summary>
public class StarSystemImprovement : Improvement
{
	private static readonly StaticString MoneyUpkeepProperty = new StaticString("MoneyUpkeep");

	/// <summary>
	/// The entity's name is "StarSystemImprovement#" followed by the GUID.
	/// </summary>
	public StarSystemImprovement(GameEntityGUID guid, StarSystemImprovementDefinition starSystemImprovementDefinition) : base(guid, new StaticString("StarSystemImprovement#" + guid))
	{
		this.StarSystemImprovementDefinition = starSystemImprovementDefinition;
	}

	/// <summary>
	/// This constructor leaves the definition null until SerializeElements fills it in.
	/// </summary>
	protected StarSystemImprovement()
	{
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
			// An eternal improvement cannot be transferred; every other improvement can.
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

	// The definition is written by name and found again in its database on read.
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// On read, the value the serializer returns replaces the definition. It is looked up in
		// the StarSystemImprovementDefinition database.
		this.StarSystemImprovementDefinition = (StarSystemImprovementDefinition)serializer.SerializeElement<DatabaseElementSerializer<StarSystemImprovementDefinition>>("Definition", new DatabaseElementSerializer<StarSystemImprovementDefinition>(this.StarSystemImprovementDefinition, Databases.GetDatabase<StarSystemImprovementDefinition>(false)));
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
