/*
 * Lists a colonized system's populations by affinity as count bars, largest first, with a total
 * label and an overflow counter. Bind stores the system and the tooltip anchor. Refresh hides the
 * panel when nothing is bound; otherwise it reads populations from the mothership for an exploited
 * system and from the system itself for any other. SetPopulationDetails keeps the populations with
 * a positive count, tracks the total and the highest count, sorts them in descending order and has
 * the container call RefreshPopulationAffinityCount per row. Rows past MaxDisplayedPopulations are
 * hidden, and their counts are summed into the other-population label.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class StarSystemPopulationDetails : GuiBehaviour
{
    public AgePrimitiveLabel TotalPopulationValue;

    public AgeTransform PopulationCountsContainer;

    public Transform PopulationCountPrefab;

    public AgeTransform OtherPopulationContainer;

    public AgePrimitiveLabel OtherPopulationValue;

    /// <summary>
    /// Rows shown before the rest are folded into the other total. With the default of 5, the
    /// sixth-largest population onward is counted there.
    /// </summary>
    public int MaxDisplayedPopulations = 5;

    /// <summary>
    /// Filled by SetPopulationDetails with positive-count populations only, sorted by descending
    /// count.
    /// </summary>
    private List<PopulationStarSystem> populations = new List<PopulationStarSystem>();

    /// <summary>
    /// Largest single count from the last fill, used as the full height for each row's bar.
    /// </summary>
    private int highestPopulationCount;

    /// <summary>
    /// Sum of the counts on rows hidden past the display limit. It is zeroed before the rows
    /// refresh and grown by the row callback.
    /// </summary>
    private int unaccountedPopulation;

    public ReadOnlyCollection<PopulationStarSystem> Populations
    {
        get
        {
            return this.populations.AsReadOnly();
        }
    }

    private ColonizedStarSystem ColonizedStarSystem
    {
        get;
        set;
    }

    private AgeTransform TooltipAnchor
    {
        get;
        set;
    }

    public void Bind(ColonizedStarSystem colonizedStarSystem, AgeTransform tooltipAnchor)
    {
        this.ColonizedStarSystem = colonizedStarSystem;
        this.TooltipAnchor = tooltipAnchor;
    }

    public void Unbind()
    {
        // Tooltip data is released on the container's PopulationCount children before the
        // references are dropped.
        foreach (PopulationCount current in this.PopulationCountsContainer.GetChildren<PopulationCount>(true))
        {
            current.Tooltip.ReleaseData();
        }
        this.ColonizedStarSystem = null;
        this.TooltipAnchor = null;
    }

    public void Refresh()
    {
        // With nothing bound the whole panel hides, and the list from an earlier refresh is not
        // cleared.
        if (this.ColonizedStarSystem == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        base.AgeTransform.Visible = true;
        this.populations.Clear();
        // An exploited system shows its mothership's populations instead of its own.
        ExploitedStarSystem exploitedStarSystem = this.ColonizedStarSystem as ExploitedStarSystem;
        if (exploitedStarSystem != null)
        {
            this.SetPopulationDetails(exploitedStarSystem.Mothership.PopulationsByAffinity, this.PopulationCountsContainer, this.TotalPopulationValue);
            return;
        }
        this.SetPopulationDetails(this.ColonizedStarSystem.PopulationsByAffinity, this.PopulationCountsContainer, this.TotalPopulationValue);
    }

    private void SetPopulationDetails(Dictionary<StaticString, Population> populationsByAffinity, AgeTransform populationCountsContainer, AgePrimitiveLabel totalCountLabel)
    {
        int totalPopulationCount = 0;
        this.highestPopulationCount = 0;
        // Each value is cast to PopulationStarSystem. Populations with zero or lower counts get no
        // row and don't affect the total or the maximum.
        foreach (PopulationStarSystem current in populationsByAffinity.Values)
        {
            if (current.Count > 0)
            {
                this.populations.Add(current);
                totalPopulationCount += current.Count;
                if (current.Count > this.highestPopulationCount)
                {
                    this.highestPopulationCount = current.Count;
                }
            }
        }
        totalCountLabel.Text = totalPopulationCount.ToString();
        // Starts hidden and is shown again only when rows were folded.
        this.OtherPopulationContainer.Visible = false;
        if (totalPopulationCount > 0)
        {
            populationCountsContainer.Visible = true;
            // Negating the comparison sorts in descending order, so counts 3, 9, 5 become 9, 5, 3.
            this.populations.Sort((PopulationStarSystem left, PopulationStarSystem right) => -1 * left.Count.CompareTo(right.Count));
            // Must be zeroed before RefreshChildrenIList, because the row callback adds to it.
            this.unaccountedPopulation = 0;
            // One row is reserved per population, even past the display limit. The callback hides
            // the extra rows.
            populationCountsContainer.ReserveChildren(this.populations.Count, this.PopulationCountPrefab, "PopulationAffinityPercentage");
            populationCountsContainer.RefreshChildrenIList<PopulationStarSystem>(this.populations, new AgeTransform.RefreshTableItem<PopulationStarSystem>(this.RefreshPopulationAffinityCount));
            populationCountsContainer.ArrangeChildren(false);
            this.OtherPopulationContainer.Visible = (this.unaccountedPopulation > 0);
            if (this.OtherPopulationContainer.Visible)
            {
                this.OtherPopulationValue.Text = this.unaccountedPopulation.ToString();
                return;
            }
        }
        else
        {
            // With no population at all, the rows are hidden and the total reads 0.
            populationCountsContainer.Visible = false;
        }
    }

    private void RefreshPopulationAffinityCount(AgeTransform tableItem, PopulationStarSystem populationStarSystem, int index)
    {
        PopulationCount component = tableItem.GetComponent<PopulationCount>();
        if (component != null)
        {
            if (index < this.MaxDisplayedPopulations)
            {
                // Bar fill is relative to the largest population. Count 4 against a maximum of 8
                // gives 0.5, so PercentTop becomes 50.
                float countRatio = (this.highestPopulationCount == 0) ? 1f : ((float)populationStarSystem.Count / (float)this.highestPopulationCount);
                component.Background.AgeTransform.PercentTop = 100f * (1f - countRatio);
                component.Count.Text = populationStarSystem.Count.ToString();
                DepartmentOfTheInterior agency = this.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
                Gui.AssertNotNull(agency);
                // The empire-wide population of the same affinity is needed to build the
                // GuiPopulation used for the icon and the tooltip.
                PopulationEmpire populationEmpire = agency.GetPopulationByAffinity(populationStarSystem.Affinity) as PopulationEmpire;
                Gui.AssertNotNull(populationEmpire);
                GuiPopulation guiPopulation = new GuiPopulation(populationStarSystem, populationEmpire, this.ColonizedStarSystem.Empire);
                component.Symbol.Image = guiPopulation.GetImage(Gui.ImageSize.Small);
                // Populations tagged as parasiting get a different icon style template.
                if (populationStarSystem.SimulationObject.Tags.Contains(Population.ParasitingPopulationTag))
                {
                    component.Symbol.AgeTransform.AgeFirstModifierSet.Template = Gui.GetStyleTemplate("IconParasited");
                }
                else
                {
                    component.Symbol.AgeTransform.AgeFirstModifierSet.Template = Gui.GetStyleTemplate("IconPassive");
                }
                // Corners is optional on the prefab. When present, it shows only for super
                // populations.
                if (component.Corners != null)
                {
                    component.Corners.Visible = guiPopulation.GuiDefinition.Definition.IsSuperPopulation;
                }
                component.Tooltip.Target = guiPopulation;
                component.Tooltip.Context = guiPopulation.EmpirePopulationSimulationObject;
                component.Tooltip.Anchor = this.TooltipAnchor;
                // Without a bound anchor the tooltip uses Follow mode; with one, it uses
                // BottomCenter on that anchor.
                component.Tooltip.AnchorMode = ((this.TooltipAnchor == null) ? AgeTooltipAnchorMode.Follow : AgeTooltipAnchorMode.BottomCenter);
                return;
            }
            // A row past the limit is hidden, and its count goes into the other total.
            tableItem.Visible = false;
            this.unaccountedPopulation += populationStarSystem.Count;
        }
    }
}
