using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An improvement a star system got from a recipe; its descriptors are the recipe's.
/// </summary>
public class RecipeImprovement : Improvement
{
	public RecipeImprovement(GameEntityGUID guid, Recipe recipe) : base(guid, new StaticString("RecipeImprovement#" + guid))
	{
		this.Recipe = recipe;
	}

	public Recipe Recipe { get; private set; }

	public override IConstructible Constructible
	{
		get
		{
			return this.Recipe;
		}
	}

	public override IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		if (this.Recipe == null)
		{
			return new SimulationDescriptor[0];
		}
		return this.Recipe.GetDescriptors();
	}
}
