using System;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A one-off action built on a colonized planet, queued like a planet improvement under its own category.
/// </summary>
public class PlanetActionImprovementDefinition : IndustryConstructibleElement
{
	public static readonly string ReadOnlyCategory = "CategoryPlanetActionImprovement";

	public PlanetActionImprovementDefinition()
	{
		this.Category = PlanetActionImprovementDefinition.ReadOnlyCategory;
		this.DefaultClass = PlanetImprovementDefinition.ReadOnlyDefaultClass;
	}

	public override Tags IgnoreContextTags
	{
		get
		{
			return PlanetImprovementDefinition.ReadOnlyIgnoreContextTags;
		}
	}
}
