/// <summary>
/// Tooltip wrapper for an improvement built from a recipe; it is named after the recipe.
/// </summary>
public class GuiRecipeImprovement : GuiImprovement
{
	public GuiRecipeImprovement(RecipeImprovement improvement) : base(improvement, (improvement.Recipe != null) ? improvement.Recipe.Name : improvement.Name)
	{
		this.RecipeImprovement = improvement;
	}

	public RecipeImprovement RecipeImprovement { get; private set; }
}
