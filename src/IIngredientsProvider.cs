/*
 * Exposes a list of GuiIngredient wrappers and an int slot index.
 */
using System.Collections.Generic;

public interface IIngredientsProvider
{
	List<GuiIngredient> GuiIngredients
	{
		get;
	}

	int SlotIndex
	{
		get;
	}
}
