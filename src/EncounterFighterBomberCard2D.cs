/*
 * Adds up fighter and bomber counts across ships and shows them in four slots: surviving fighters,
 * destroyed fighters, surviving bombers and destroyed bombers. Both Refresh overloads clear the
 * totals, pass every ship to CountShip, then let RefreshValues write the labels and hide empty
 * slots. If the label array does not hold exactly four entries, all label parents are hidden and a
 * warning is logged instead.
 */
#define ENABLE_DIAGNOSTICS
#pragma warning disable 168
#pragma warning disable 219
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;

public class EncounterFighterBomberCard2D : GuiBehaviour
{
    public AgePrimitiveLabel[] FighterBombersCounts;
    /// <summary>
    /// Running totals, indexed the same way as FighterBombersCounts and reused across refreshes.
    /// </summary>
    private float[] fighterBomberCounts = new float[4];

    public void Refresh(IEncounterFlotillaRequestedData flotillaData, bool useSetup)
    {
        if (this.FighterBombersCounts != null && this.FighterBombersCounts.Length == 4)
        {
            Array.Clear(this.fighterBomberCounts, 0, this.fighterBomberCounts.Length);
            foreach (IEncounterShipRequestedData ship in flotillaData.ShipsData)
            {
                this.CountShip(ship, useSetup);
            }
            this.RefreshValues();
        }
        else
        {
            if (this.FighterBombersCounts != null)
            {
                Array.ForEach(this.FighterBombersCounts, delegate(AgePrimitiveLabel label)
                {
                    label.AgeTransform.Parent.Visible = false;
                });
            }
            Gui.LogWarning("EncounterPlayFlotillaCard3D expects 4 members in FighterBombersCounts. Found {0}", new object[] { (this.FighterBombersCounts != null) ? this.FighterBombersCounts.Length.ToString() : "none" });
        }
    }

    /// <summary>
    /// Adds up the ships of every flotilla. Afterwards it sets strict visibility and rearranges the
    /// children once their visibility has changed.
    /// </summary>
    public void Refresh(IEnumerable<IEncounterFlotillaRequestedData> flotillas, bool useSetup)
    {
        Array.Clear(this.fighterBomberCounts, 0, this.fighterBomberCounts.Length);
        if (this.FighterBombersCounts != null && this.FighterBombersCounts.Length == 4)
        {
            Array.Clear(this.fighterBomberCounts, 0, this.fighterBomberCounts.Length);
            foreach (IEncounterFlotillaRequestedData flotilla in flotillas)
            {
                foreach (IEncounterShipRequestedData ship in flotilla.ShipsData)
                {
                    this.CountShip(ship, useSetup);
                }
            }
            this.RefreshValues();
        }
        else
        {
            if (this.FighterBombersCounts != null)
            {
                Array.ForEach(this.FighterBombersCounts, delegate(AgePrimitiveLabel label)
                {
                    label.AgeTransform.Parent.Visible = false;
                });
            }
            Gui.LogWarning("EncounterPlayFlotillaCard3D expects 4 members in FighterBombersCounts. Found {0}", new object[] { (this.FighterBombersCounts != null) ? this.FighterBombersCounts.Length.ToString() : "none" });
        }

        this.AgeTransform.StrictVisibility = true;
        this.AgeTransform.ArrangeChildren(false);
    }

    private void RefreshValues()
    {
        // visible stays true only while every slot is hidden, so the card shows when at least one
        // slot has a positive count. The 1E-45f threshold hides zero and negative totals.
        bool visible = true;
        for (int i = 0; i < this.fighterBomberCounts.Length; i++)
        {
            this.FighterBombersCounts[i].Text = this.fighterBomberCounts[i].ToString(0, false, false);
            this.FighterBombersCounts[i].AgeTransform.Parent.Visible = (this.fighterBomberCounts[i] > 1E-45f);
            visible &= !this.FighterBombersCounts[i].AgeTransform.Parent.Visible;
        }
        this.AgeTransform.Visible = !visible;
    }

    private void CountShip(IEncounterShipRequestedData ship, bool useSetup)
    {
        // In setup mode only slots 0 and 2 grow, so the two destroyed slots stay at zero and are
        // hidden. In battle mode the initial units are split into survivors and losses: 10
        // fighters with 3 destroyed add 7 to slot 0 and 3 to slot 1.
        if (useSetup)
        {
            this.fighterBomberCounts[0] += ship.GetPropertyValue(SimulationProperties.Ship.FighterUnitsCount);
            this.fighterBomberCounts[2] += ship.GetPropertyValue(SimulationProperties.Ship.BomberUnitsCount);
        }
        else
        {
            float initialFighters = ship.GetPropertyValue(SimulationProperties.Ship.InitialFightersCount);
            float initialBombers = ship.GetPropertyValue(SimulationProperties.Ship.InitialBombersCount);
            float destroyedFighters = ship.GetPropertyValue(SimulationProperties.Ship.DestroyedFightersCount);
            float destroyedBombers = ship.GetPropertyValue(SimulationProperties.Ship.DestroyedBombersCount);
            this.fighterBomberCounts[0] += initialFighters - destroyedFighters;
            this.fighterBomberCounts[1] += destroyedFighters;
            this.fighterBomberCounts[2] += initialBombers - destroyedBombers;
            this.fighterBomberCounts[3] += destroyedBombers;
        }
    }
}
