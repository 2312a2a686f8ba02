/*
 * Shows the population slots of one planet, whether it is colonized or not. Bind hands the
 * colonized planet to the base enumerator as the population owner and keeps the planet aside. For
 * an uncolonized planet, the slot counts come from the planet itself and the population map is
 * empty, so only empty and locked slots can appear. Refresh also gates marker interaction on the
 * star system's move rule and can resize markers. CanAcceptPopulationDrop tests the shared drag
 * state against this planet.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PlanetPopulationEnumerator : PopulationEnumerator
{
    // Fields
    public bool DynamicSizing;

    // Properties
    protected Planet Planet { get; private set; }

    protected ColonizedPlanet ColonizedPlanet { get; private set; }

    // Methods
    public virtual void Bind(Planet planet, ColonizedPlanet colonizedPlanet, GameObject client)
    {
        Game.AssertNotNull(planet);
        // colonizedPlanet may be null here; the base class then has no owner, and IsAvailable
        // below stays false.
        base.Bind(colonizedPlanet, client);
        this.Planet = planet;
        this.ColonizedPlanet = colonizedPlanet;
    }

    public override void Unbind()
    {
        this.Planet = null;
        this.ColonizedPlanet = null;
        base.Unbind();
    }

    public bool CanAcceptPopulationDrop()
    {
        // A drop is refused on an uncolonized planet and on the owner the drag started from.
        if (this.ColonizedPlanet == null || this.ColonizedPlanet == DragInfo.SourcePopulationOwner)
        {
            return false;
        }
        if (this.ColonizedPlanet.Empire.Index != Gui.PlayerEmpire.Index)
        {
            return false;
        }
        // The last check asks the colonized planet whether it can take at least part of the
        // transiting population.
        return this.ColonizedPlanet.CanWelcomeSomeOfPopulation(DragInfo.TransitingPopulation);
    }

    protected override void Refresh()
    {
        // An uncolonized planet with HideUncolonized set keeps its previous markers untouched.
        if (this.ColonizedPlanet == null && this.HideUncolonized)
        {
            return;
        }
        base.Refresh();
        if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem != null)
        {
            this.PopMarkersContainer.Enable = this.ColonizedPlanet.ColonizedStarSystem.CanMovePopulation && Gui.GuiGameWindowService.IsCurrentClientStateReady();
        }
        if (this.DynamicSizing)
        {
            int visibleCount = this.PopMarkersContainer.GetVisibleChildrenCount();
            foreach (PopulationMarker marker in this.PopMarkersContainer.GetChildren<PopulationMarker>(true))
            {
                // Height starts equal to the width. With ten or fewer visible markers it grows by
                // half of width plus spacing; for example, width 20 and spacing 4 give 20 + 12 =
                // 32.
                float height = marker.AgeTransform.Width;
                if (visibleCount <= 10)
                {
                    height += (marker.AgeTransform.Width + this.PopMarkersContainer.VerticalSpacing) * 0.5f;
                }
                marker.AgeTransform.Height = height;
            }
        }
    }

    protected override void GetPopulationOwnerData()
    {
        if (this.ColonizedPlanet != null)
        {
            base.GetPopulationOwnerData();
        }
        else
        {
            this.populationCount = this.Planet.PopulationCount;
            this.populationMaxCount = this.Planet.MaxPopulation;
            this.populationBaseMaxCount = this.Planet.BaseMaxPopulation;
            // With an empty map, BuildListOfGuiPopulations adds only null slots, up to the larger
            // of the two maximums.
            this.populationMap = new Dictionary<StaticString, Population>();
        }
    }

    protected override bool IsAvailable()
    {
        if (!base.IsAvailable())
        {
            return false;
        }
        if (this.Planet == null)
        {
            return false;
        }
        if (this.ColonizedPlanet == null)
        {
            return false;
        }
        return true;
    }
}
