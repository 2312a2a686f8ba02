/*
 * Presents an anomaly reduction definition as a constructible, and when costs are resolved for a
 * fleet it appends the estimated number of turns to the base cost text. The estimate comes from
 * the fleet action definition registered under the reduction action's initiate reference.
 * CanAddTurnsToFinalCostsString returns false for exactly the fleet contexts, the same case in
 * which this class adds the turns itself.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// Custom version of the GuiConstructibleElement that allows the use of an AnomalyReductionDefinition in a clean way
/// It also has some tricks in GetFinalCostsString to show how many turns it'll take to do this
/// </summary>
public class GuiAnomalyReductionConstructible : GuiConstructibleElement, IFinalCostsProviderExtended, IFinalCostsProvider
{
    private static readonly StaticString ReadOnlyPlanetSize = "PlanetSize";
    private static readonly StaticString ReadOnlyPlanetType = "PlanetType";
    private static readonly StaticString ReadOnlyPlanetGameplayType = "PlanetGameplayType";

    private List<Cyrotor.Unity.Simulation.SimulationDescriptor> replacedDescriptors = new List<Cyrotor.Unity.Simulation.SimulationDescriptor>();

    public GuiAnomalyReductionConstructible(AnomalyReductionDefinition anomalyReductionDefinition) : base(anomalyReductionDefinition)
    {
    }

    public AnomalyReductionDefinition AnomalyReductionConstructible
    {
        get
        {
            // The as cast yields null if the stored constructible is of another type.
            return this.Constructible as AnomalyReductionDefinition;
        }
    }

    public override string GetFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        string result = base.GetFinalCostsString(costResolutionContext);

        Fleet fleet = costResolutionContext as Fleet;
        // Non-fleet contexts, or a fleet without a valid node position, get the base cost string
        // unchanged.
        if (!(fleet == null))
        {
            if (fleet.NodePosition.IsValid)
            {
                InitiateAnomalyReductionEmpireActionFleetActionDefinition fleetActionDefinition = EntityActionDefinition.GetEntityActionDefinition(ReduceAnomalyEmpireLocalAction.InitiateActionDefinitionReference) as InitiateAnomalyReductionEmpireActionFleetActionDefinition;
                Gui.AssertNotNull(fleetActionDefinition);

                int estimatedTurns = fleetActionDefinition.GetEstimatedTurns(fleet, this.Constructible);

                // Estimates of zero or below, or above 1000, keep the base string; an estimate of
                // 3 is formatted together with the base cost through CostWithTurnsFormat.
                if (estimatedTurns > 0 && estimatedTurns <= 1000)
                {
                    result = string.Format(PanelFeatureCosts.CostWithTurnsFormat, result, estimatedTurns.ToString());
                }
            }
        }

        return result;
    }

    public bool CanAddTurnsToFinalCostsString(ICostResolutionContext costResolutionContext)
    {
        return !(costResolutionContext is Fleet);
    }
}
