using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An extra effect a recipe gets when it is made of exactly the needed ingredients.
/// </summary>
public class RecipeSpecialEffectDefinition : DatatableElement
{
	public RecipeSpecialEffectDefinition()
	{
		this.NeededIngredients = new RecipeIngredientDefinition[0];
		this.EffectDescriptors = new SimulationDescriptor[0];
	}

	[XmlAttribute]
	public bool Hidden { get; set; }

	public RecipeIngredientDefinition[] NeededIngredients { get; set; }

	public SimulationDescriptor[] EffectDescriptors { get; set; }
}
