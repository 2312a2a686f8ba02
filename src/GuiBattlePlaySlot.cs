using Cyrotor;
using UnityEngine;

/// <summary>
/// Custom version of the GuiWrapper that houses the GuiBattlePlayCards data and allows to define the status of a slot (filled, locked, or empty). It also has the same methods as the GuiBattlePlayCards for data access
/// </summary>
public class GuiBattlePlaySlot : GuiWrapper
{
    public GuiBattlePlaySlot(GuiBattlePlayCard card) : base(card.EncounterPlayDefinition.Name)
    {
        this.GuiCard = card;
        this.Status = EncounterPlayDeckSlot.SlotState.Filled;
    }

    /// <summary>
    /// A slot built this way holds no card. Its name is built from the state, for example
    /// "BattlePlayCard" followed by the state name.
    /// </summary>
    public GuiBattlePlaySlot(EncounterPlayDeckSlot.SlotState status) : base("BattlePlayCard" + status.ToString())
    {
        this.Status = status;
    }

    public GuiBattlePlayCard GuiCard { get; private set; }

    public EncounterPlayDeckSlot.SlotState Status { get; private set; }

    // 0 = long; 1 = medium; 2 = short
    public int GetFlotillaOptimalRangeIndex(int flotillaIndex)
    {
        if (this.GuiCard != null)
        {
            return this.GuiCard.GetFlotillaOptimalRangeIndex(flotillaIndex);
        }

        // Slots without a card give the same -1 as an unknown range name.
        return -1;
    }

}
