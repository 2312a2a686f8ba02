using Cyrotor;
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

	public PlanetImprovementDefinition PlanetImprovementDefinition { get; private set; }

	public override IConstructible Constructible
	{
		get
		{
			return this.PlanetImprovementDefinition;
		}
	}
}
