/*
 * Draws one slot of a ship design overview as a circular sector whose shape, color and tooltip
 * depend on whether the slot holds a module.
 */
using System.Linq;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ShipDesignOverviewSlotItem : ShipDesignBaseSlotItem
{
    public AgePrimitiveSector SlotSector;
    public Color EquippedSlotColor = Color.blue;
    public Color EmptySlotColor = Color.white;

    private const float InnerCircleRatio = .8f;
    private const float StandardWidth = 16f;

    public void Bind(GuiSlot guiSlot, Vector2 position, object context, GameObject client)
    {
        base.Bind(guiSlot, position, client, context, StandardWidth, ShipDesignEditionPanel.ModuleCategoryFilter.All);

        SlotTooltip.Class = GuiSlot.TooltipClass;
        SlotTooltip.Target = GuiSlot;
        SlotTooltip.Context = context;

        // An empty slot becomes a ring: with MaxRadius 10, MinRadius is 8. An equipped slot is
        // drawn solid from radius 0, and its tooltip shows the module name instead of the tooltip
        // class.
        if (GuiSlot.Slot.ModuleDefinition == null)
        {
            SlotSector.TintColor = EmptySlotColor;
            SlotSector.MinRadius = SlotSector.MaxRadius * InnerCircleRatio;
            SlotTooltip.Content = GuiSlot.TooltipClass;
        }
        else
        {
            SlotSector.TintColor = EquippedSlotColor;
            SlotSector.MinRadius = 0;
            SlotTooltip.Content = GuiSlot.Slot.ModuleDefinition.Name;
        }
    }
}
