using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// An improvement built on a planet from a planet improvement definition.
/// </summary>
public class PlanetImprovement : Improvement
{
	public PlanetImprovement(GameEntityGUID guid, PlanetImprovementDefinition planetImprovementDefinition) : base(guid, new StaticString("PlanetImprovement#" + guid))
	{
		this.PlanetImprovementDefinition = planetImprovementDefinition;
	}

	protected PlanetImprovement()
	{
	}

	public PlanetImprovementDefinition PlanetImprovementDefinition { get; private set; }

	public override IConstructible Constructible
	{
		get
		{
			return this.PlanetImprovementDefinition;
		}
	}

	// The definition is written by name and found again in its database on read.
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.PlanetImprovementDefinition = (PlanetImprovementDefinition)serializer.SerializeElement<DatabaseElementSerializer<PlanetImprovementDefinition>>("Definition", new DatabaseElementSerializer<PlanetImprovementDefinition>(this.PlanetImprovementDefinition, Databases.GetDatabase<PlanetImprovementDefinition>(false)));
	}
}
