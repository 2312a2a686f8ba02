/*
 * Lets a major empire absorb a minor empire by ghost-colonizing its home system. On the server,
 * each colonized planet there without a ghost colony gets a hacking-context OrderColonize in Ghost
 * state for the initiator. The home system is then decolonized, and the action orders its own
 * termination. On the client, initialization flags the minor empire as being integrated, makes
 * ghost systems at the home node visible to the initiator, and calls IntegrateTo. Termination
 * raises a colonization-by-assimilation event if a home system remains, and finalization clears
 * the flag.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using UnityEngine;

public class GhostifyEmpireAction : EmpireDiplomaticAction
{
    public GhostifyEmpireAction(ulong entityActionID, GhostifyEmpireActionDefinition definition, Empire initiator, EntityActionContext_EmpireWithRelation context) : base(entityActionID, definition, initiator, context)
    {
    }

    protected GhostifyEmpireAction()
    {
    }

    public override bool ServerInitialize()
    {
        if (!base.ServerInitialize())
        {
            return false;
        }
        DepartmentOfTheInterior agency = Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(agency);
        ColonizedStarSystem homeSystem = agency.HomeSystem;
        // A minor empire without a home system cannot be absorbed: initialization fails with a
        // warning and posts nothing.
        if (homeSystem == null)
        {
            Game.LogWarning("{0} has no HomeSystem", new object[]
            {
                Context_Empire.MinorEmpire
            });
            return false;
        }
        // Passed as an empty array, so the ghost colonies carry no transiting population.
        TransitingPopulation[] transitingPopulations = new TransitingPopulation[0];
        for (int i = 0; i < homeSystem.PlanetsColonized.Count; i++)
        {
            Planet planet = homeSystem.PlanetsColonized[i].Planet;
            // Planets that already have a ghost colony are skipped, so none gets a second one.
            if (planet.GhostColonizedPlanet == null)
            {
                OrderColonize orderColonize = new OrderColonize(this.Empire.Index, planet.GUID, StarSystemState.Ghost, transitingPopulations);
                orderColonize.Context = ColonizationContext.Hacking;
                this.Empire.PlayerControllers.Server.PostOrder(orderColonize);
            }
        }
        // Posted after every colonize order, addressed with the index of the home system's owning
        // empire.
        Order order = new OrderDecolonize(homeSystem.Empire.Index, homeSystem.GUID, false, false);
        this.Empire.PlayerControllers.Server.PostOrder(order);
        // The action's own termination is posted last, after the colonize and decolonize orders.
        Order terminateOrder = new OrderTerminateEntityAction(this.Empire.Index, this.Id);
        this.Empire.PlayerControllers.Server.PostOrder(terminateOrder);
        return true;
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        Context_Empire.MinorEmpire.IsBeingIntegrated = true;
        DepartmentOfTheInterior agency = Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(agency);
        IColonizedStarSystemRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(service);
        foreach (ColonizedStarSystem colonizedStarSystem in service.GetValues(agency.HomeSystemNode.NodePosition))
        {
            // Only raises visibility: a layer already at Visible or above is left as it is, so it
            // is never lowered here.
            if (colonizedStarSystem.State == StarSystemState.Ghost && colonizedStarSystem.Visibility[this.Empire] < EntityVisibility.Layer.Visible)
            {
                colonizedStarSystem.Visibility.SetLayer(this.Empire, EntityVisibility.Layer.Visible, false, false);
            }
        }
        Context_Empire.MinorEmpire.IntegrateTo(this.Empire);
    }

    protected override void ClientTerminate()
    {
        base.ClientTerminate();
        DepartmentOfTheInterior agency = Context_Empire.MinorEmpire.GetAgency<DepartmentOfTheInterior>();
        // The event names the home system, so it is sent only while one still exists.
        if (agency.HomeSystem != null)
        {
            IEventService service = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            Game.AssertNotNull(service);
            service.Notify(new EventColonizationByAssimilation(this.Empire, agency.HomeSystem));
        }        
    }

    protected override void ClientFinalize()
    {
        // Clears the flag set in ClientInitialize before base finalization runs.
        Context_Empire.MinorEmpire.IsBeingIntegrated = false;
        base.ClientFinalize();
    }
}
