/*
 * Wraps a fire-obliterator fleet action for the GUI and reports how many turns remain before a
 * free obliterator shot. The count is read from a fleet's ships when RefreshFromFleet is called,
 * and RemainingTurns keeps it until the next refresh.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
public class GuiFireObliteratorFleetAction : GuiEntityAction, IDurationProvider
{
    public GuiFireObliteratorFleetAction(FireObliteratorFleetActionDefinition definition)
        : base(definition, ActionCategory.CategoryFleetAction)
    { }
    /// <summary>
    /// Always zero; only the remaining count changes.
    /// </summary>
    public int DurationTurns
    {
        get
        {
            return 0;
        }
    }
    public int RemainingTurns { get; private set; }
    /// <summary>
    /// Both localization keys return the same title.
    /// </summary>
    public StaticString DurationLocalizationKey
    {
        get
        {
            return FireObliteratorFleetActionDurationTitle;
        }
    }
    public StaticString RemainingTurnsLocalizationKey
    {
        get
        {
            return FireObliteratorFleetActionDurationTitle;
        }
    }
    public void RefreshFromFleet(Fleet fleet)
    {
        // Reset first, so a fleet with no ship waiting for its free shot shows zero.
        this.RemainingTurns = 0;
        foreach (Ship ship in fleet.ShipsIncludingHero)
        {
            float turnsBeforeNextFreeObliteratorShot = ship.GetPropertyValue(SimulationProperties.Ship.TurnsBeforeNextFreeObliteratorShot);
            // The first ship in iteration order with a positive wait sets the value, and the loop
            // stops; e.g. 2.7 floors to 2.
            if (turnsBeforeNextFreeObliteratorShot > 0.0f)
            {
                this.RemainingTurns = Mathf.FloorToInt(turnsBeforeNextFreeObliteratorShot);
                break;
            }
        }
    }
    private static readonly StaticString FireObliteratorFleetActionDurationTitle = (StaticString)"%FireObliteratorFleetActionDurationTitle";
}
