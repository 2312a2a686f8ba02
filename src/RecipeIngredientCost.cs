/// <summary>
/// Copies a model cost, replacing every "$(SlotIndex)" in its interpreter text with the given
/// index. The index defaults to -1 and is written as "-1". Clone repeats the copy with the stored
/// index.
/// </summary>
public class RecipeIngredientCost : CustomConstructionCost
{
	private int slotIndex = -1;

	public RecipeIngredientCost(RecipeIngredientCost model, int slotIndex = -1)
	{
		this.ResourceName = model.ResourceName;
		this.XmlSerializableInterperterValue = model.XmlSerializableInterperterValue.Replace("$(SlotIndex)", slotIndex.ToString());
		this.Instant = model.Instant;
		this.InstantOnCompletion = model.InstantOnCompletion;
		this.slotIndex = slotIndex;
	}

	public RecipeIngredientCost()
	{
	}

	public override ICost Clone()
	{
		return new RecipeIngredientCost(this, this.slotIndex);
	}
}
