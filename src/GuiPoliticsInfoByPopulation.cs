/*
 * Pairs a target and a selected politics with system populations and a support value for display,
 * and reads per-population scores from the player's interior agency.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class GuiPoliticsInfoByPopulation : GuiWrapper
{
    public GuiPoliticsInfoByPopulation(GuiPolitics targetGuiPolitics, GuiPolitics selectedGuiPolitics, List<PopulationStarSystem> systemPopulations, float support) : base(targetGuiPolitics.Name)
    {
        this.TargetGuiPolitics = targetGuiPolitics;
        this.SelectedGuiPolitics = selectedGuiPolitics;
        this.SystemPopulations = systemPopulations;
        this.Support = support;
        // The agency is captured once at construction from the player empire.
        this.DepartmentOfTheInterior = Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>();
    }

    #region Public properties

    public DepartmentOfTheInterior DepartmentOfTheInterior { get; set; }

    public GuiPolitics SelectedGuiPolitics { get; set; }

    public GuiPolitics TargetGuiPolitics { get; set; }

    public List<PopulationStarSystem> SystemPopulations { get; set; }

    public float Support { get; private set; }        
    #endregion

    #region GuiWrapper implementation

    public override string Title
    {
        get
        {
            return this.TargetGuiPolitics.Title;
        }
    }
    #endregion

    public float GetScoreForPopulation(string affinity)
    {
        // Reads the property named target name, To, then selected name from the population with
        // that affinity, e.g. names A and B read AToB; returns 0 when no population matches.
        Population populationByAffinity = this.DepartmentOfTheInterior.GetPopulationByAffinity(affinity);
        if (populationByAffinity != null)
        {
            return populationByAffinity.GetPropertyValue(this.TargetGuiPolitics.Name + "To" + this.SelectedGuiPolitics.Name);
        }
        return 0f;
    }
}
