using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The player selected an ingredient for a recipe (for the tutorial).
/// </summary>
public class EventTutorial_IngredientSelectedForRecipe : EmpireEvent
{
	public EventTutorial_IngredientSelectedForRecipe(Empire empire) : base(empire)
	{
	}
}
