/*
 * Lists the target's ingredients as slots in a table. Bind makes sure there are enough slot
 * children, binds each one to one GuiIngredient, arranges the table and fits the panel height. The
 * panel is hidden when there are no ingredients.
 */
using System;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureIngredients : GuiPanelFeature
{
    public Transform IngredientSlotPrefab;

    public AgeTransform IngredientSlotsTable;

    /// <summary>
    /// The slot index is copied from the provider on each bind so the per-row callback can pass it
    /// to every slot.
    /// </summary>
    private int slotIndex;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (target == null)
        {
            this.FailAndHide("Target is null.", new object[0]);
        }
        else
        {
            IIngredientsProvider ingredientsProvider = this.target as IIngredientsProvider;
            if (ingredientsProvider == null)
            {
                this.FailAndHide("Target '{0}' is not a IIngredientsProvider.", new object[]
                {
                    this.target
                });
            }
            else
            {
                this.slotIndex = ingredientsProvider.SlotIndex;
                // Children are reserved for the ingredient count before refreshing, so every
                // ingredient has a row to bind into.
                this.IngredientSlotsTable.ReserveChildren(ingredientsProvider.GuiIngredients.Count, this.IngredientSlotPrefab, "IngredientSlot");
                this.IngredientSlotsTable.RefreshChildrenIList<GuiIngredient>(ingredientsProvider.GuiIngredients, new AgeTransform.RefreshTableItem<GuiIngredient>(this.RefreshIngredientSlot));
                this.IngredientSlotsTable.ArrangeChildren(false);
                base.AgeTransform.FitToLastVisibleChildVertically();
                // The layout still runs for an empty list; only the final visibility depends on
                // the count being above zero.
                base.AgeTransform.Visible = (ingredientsProvider.GuiIngredients.Count > 0);
            }
        }
    }

    /// <summary>
    /// This callback runs for each row. A row whose object has no IngredientSlot is skipped. Each
    /// slot gets the player empire, the ingredient, the stored slot index and this panel's game
    /// object.
    /// </summary>
    private void RefreshIngredientSlot(AgeTransform tableItem, GuiIngredient guiIngredient, int index)
    {
        IngredientSlot component = tableItem.GetComponent<IngredientSlot>();
        if (component != null)
        {
            component.Bind(Gui.PlayerEmpire, guiIngredient, this.slotIndex, base.gameObject);
        }
    }
}
