/// <summary>
/// Outcome of a recipe check: Valid, or the one reason it fails.
/// </summary>
public enum RecipeValidityState
{
	Valid,
	InvalidIngredients,
	RecipeSlotTaken,
	NoIngredientSlots,
	WrongNumberOfIngredients,
	IncompleteIngredients,
	DuplicateIngredients,
	AlreadyExists
}
