/*
 * Sends population from a minor empire's home system to the nearest suitable colony of the major
 * empire. ServerInitialize keeps the major empire's systems in Colony state that pass the
 * definition's IsDestinationFull and CanAutomatedShipReachDestination checks. It sorts those
 * systems by distance from the minor home system and posts an OrderSendAutomatedShip to the first,
 * carrying PopulationCount population of the minor faction's affinity. The home system is stored
 * in a field because the sort comparer measures from it.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class EmpireDiplomaticMigrationAction : EmpireDiplomaticAction
{
    /// <summary>
    /// Must be set before sorting, since StarSystemDistanceComparer reads its node.
    /// </summary>
    private ColonizedStarSystem homeSystem;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    public EmpireDiplomaticMigrationAction()
    {
    }

    public EmpireDiplomaticMigrationAction(ulong entityActionID, EmpireDiplomaticMigrationActionDefinition definition, Empire empire, EntityActionContext_EmpireWithRelation context) : base(entityActionID, definition, empire, context)
    {
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }
        EmpireDiplomaticMigrationActionDefinition def = this.Definition as EmpireDiplomaticMigrationActionDefinition;
        this.homeSystem = Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
        int populationCount = (this.Definition as EmpireDiplomaticMigrationActionDefinition).PopulationCount;
        DepartmentOfTheInterior agency = Context_Empire.MajorEmpire.GetAgency<DepartmentOfTheInterior>();
        List<ColonizedStarSystem> list = new List<ColonizedStarSystem>();
        foreach (ColonizedStarSystem colonizedStarSystem in agency.ColonizedStarSystems)
        {
            if (colonizedStarSystem.State == StarSystemState.Colony)
            {
                if (def.IsDestinationFull(colonizedStarSystem, populationCount) && def.CanAutomatedShipReachDestination(Context_Empire.MajorEmpire, this.homeSystem.NodePosition, colonizedStarSystem.NodePosition))
                {
                    list.Add(colonizedStarSystem);
                }
            }
        }
        // With no candidate system, initialization fails with a logged error and no ship is sent.
        if (list.Count == 0)
        {
            Diagnostics.LogError("No valid star system found for EmpireDiplomaticMigrationAction");
            return false;
        }
        // Sorts in ascending distance, so list[0] is the closest. List.Sort is unstable, so
        // equally distant systems have no fixed order.
        list.Sort(new Comparison<ColonizedStarSystem>(StarSystemDistanceComparer));
        ColonizedStarSystem destination = list[0];
        TransitingPopulation transitingPopulation = new TransitingPopulation(populationCount, Context_Empire.MinorEmpire.Faction.MajorPopulationAffinity.Affinity, false);
        // The ship is ordered in the major empire's name and departs from the minor home system's
        // node.
        OrderSendAutomatedShip order = new OrderSendAutomatedShip(Context_Empire.MajorEmpire.Index, this.homeSystem.NodePosition, destination.GUID, transitingPopulation);
        Context_Empire.MajorEmpire.PlayerControllers.Server.PostOrder(order);
        return true;
    }

    /// <summary>
    /// Compares the galaxy distances from the home system's node to each system's node.
    /// </summary>
    private int StarSystemDistanceComparer(ColonizedStarSystem left, ColonizedStarSystem right)
    {
        float distance = this.homeSystem.Node.GetDistance(left.Node);
        float distance2 = this.homeSystem.Node.GetDistance(right.Node);
        return distance.CompareTo(distance2);
    }
}
