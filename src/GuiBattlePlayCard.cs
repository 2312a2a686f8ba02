/*
 * Wraps an encounter play definition as an unlockable card for the battle GUI, always in the
 * filled slot state. Its category and category color are fixed to the battle play category.
 * GetFlotillaOptimalRangeIndex turns a flotilla's optimal range name into an index.
 */
using Cyrotor;
using UnityEngine;

/// <summary>
/// Custom version of the GuiUnlock that houses the data informations of a Battle Play card, and defines methods for access to these data
/// </summary>
public class GuiBattlePlayCard : GuiUnlock
{
    public static int DeckMaxSize = 5;

    /// <summary>
    /// The new modifier hides a CategoryBattlePlay member inherited from GuiUnlock; Category
    /// returns this one.
    /// </summary>
    public new static string CategoryBattlePlay = "CategoryBattlePlay";

    public GuiBattlePlayCard(EncounterPlayDefinition encounterPlayDefinition) : base(encounterPlayDefinition)
    {
        this.EncounterPlayDefinition = encounterPlayDefinition;
        this.Status = EncounterPlayDeckSlot.SlotState.Filled;
    }

    public override string TooltipClass
    {
        get
        {
            return "BattlePlayCard";
        }
    }

    public override string Category
    {
        get
        {
            return GuiBattlePlayCard.CategoryBattlePlay;
        }
    }

    public override Color SubCategoryColor
    {
        get
        {
            return Gui.GetColor(this.Category, false);
        }
    }

    public EncounterPlayDefinition EncounterPlayDefinition { get; private set; }

    public EncounterPlayDeckSlot.SlotState Status { get; private set; }

    // 0 = long; 1 = medium; 2 = short
    public int GetFlotillaOptimalRangeIndex(int flotillaIndex)
    {
        // flotillaIndex must be valid for Flotillas. The name is compared with each range's enum
        // ToString, so "Medium" gives 1; any other name logs a warning and returns -1, which
        // callers must handle.
        string optimalRange = this.EncounterPlayDefinition.Flotillas[flotillaIndex].OptimalRangeName;

        if (optimalRange == GuiShip.ShipEfficiencyRange.Long.ToString())
        {
            return 0;
        }
        else if (optimalRange == GuiShip.ShipEfficiencyRange.Medium.ToString())
        {
            return 1;
        }
        else if (optimalRange == GuiShip.ShipEfficiencyRange.Short.ToString())
        {
            return 2;
        }

        Gui.LogWarning("[BattlePlayCard] No FlotillaOptimalRangeIndex for Range {0}", new object[] { this.EncounterPlayDefinition.Flotillas[flotillaIndex].OptimalRangeName });
        return -1;
    }

}
