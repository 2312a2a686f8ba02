/*
 * Shows a marker tinted in the color of the empire that owns a planet's ghost colony, with a
 * tooltip explaining it. A ghost belonging to the player's own empire gets a short description. A
 * ghost from another empire names that empire's leader and adds a line on destroying it. That line
 * depends on whether the ghost sits in a star system the player owns.
 */
using System;
using UnityEngine;


public class HauntCircleItem : GuiBehaviour
{
    public AgePrimitiveImage Icon;

    public GuiPlanet GuiPlanet { get; private set; }

    public void Bind(GuiPlanet guiPlanet)
    {
        this.GuiPlanet = guiPlanet;
        // Bind reads GhostColonizedPlanet directly, so the bound planet must have one.
        GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.GuiPlanet.Planet.GhostColonizedPlanet.Empire);
        this.Icon.TintColor = guiEmpire.Color;
        if (guiEmpire.Index == Gui.PlayerEmpire.Index)
        {
            this.AgeTransform.AgeTooltip.Content = Gui.Localize("%PlanetStatusGhostDescription");
            return;
        }
        string tooltipText = Gui.Localize("%PlanetStatusGhostByDescription", new object[]
        {
            guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, false, false, "%EmpireYouTitle")
        });
        // Counts as the player's own system only when a colonized star system exists and belongs
        // to the player's empire.
        bool isGhostOnOwnSystem = this.GuiPlanet.Planet.GhostColonizedPlanet.ColonizedStarSystem != null && this.GuiPlanet.Planet.GhostColonizedPlanet.ColonizedStarSystem.Empire == Gui.PlayerEmpire;
        tooltipText = tooltipText + "\n" + Gui.Localize(isGhostOnOwnSystem ? "%HowToDestroyGhostOnOwnSystemDescription" : "%HowToDestroyGhostOnOtherSystemDescription");
        this.AgeTransform.AgeTooltip.Content = tooltipText;
    }

    public void Unbind()
    {
        this.GuiPlanet = null;
    }
}
