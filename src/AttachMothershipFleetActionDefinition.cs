/*
 * Defines an over-time fleet action aimed at the star system the fleet orbits, and decides when
 * the action is allowed. A context is a star-system node, built either from the node itself or
 * from its GUID looked up in the entity repository. GetAvailableContext takes the node the fleet
 * orbits, builds a context from it and returns the context only if CheckContext accepts it;
 * BuildEntityAction then pairs that context with the fleet. CheckInitiator requires the fleet to
 * carry a mothership. CheckContext requires a system with planets visible to the fleet's empire,
 * no live colony, no neighbouring empire that forbids colonization, and at least one planet the
 * empire can colonize.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation.Advanced;

#endregion

[XmlRoot("AttachMothershipFleetAction")]
[XmlType("AttachMothershipFleetAction")]
public class AttachMothershipFleetActionDefinition : FleetActionDefinition
{
    #region Constructors

    public AttachMothershipFleetActionDefinition()
    {
    }

    #endregion

    #region Properties

    public override bool IsContextNeeded
    {
        get
        {
            return true;
        }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get
        {
            return true;
        }
    }

    public override bool ActionOverTime
    {
        get
        {
            return true;
        }
    }

    public override bool ConsiderForIdleFleets
    {
        get
        {
            return true;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Accepts the node directly or its GUID as a ulong. No parameters, any other first parameter,
    /// or a GUID missing from the repository all log a warning and yield null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0)
        {
            if (parameters[0] is StarSystemNode)
            {
                return new EntityActionContext_StarSystemNode(parameters[0] as StarSystemNode);
            }
            else if (parameters[0] is ulong)
            {
                GameEntityGUID starSystemGUID = (GameEntityGUID)(ulong)parameters[0];
                IGameEntity gameEntity;
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService.TryGetValue(starSystemGUID, out gameEntity))
                {
                    // The cast uses `as`, so an entity that is not a StarSystemNode gives a
                    // context whose StarSystemNode is null, a case CheckContext reports as
                    // FleetNotInOrbit.
                    return new EntityActionContext_StarSystemNode(gameEntity as StarSystemNode);
                }
            }
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    /// <summary>
    /// A context or initiator of the wrong type logs an error and returns null rather than
    /// throwing.
    /// </summary>
    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_StarSystemNode context_StarSystemNode = context as EntityActionContext_StarSystemNode;
        if (context_StarSystemNode == null)
        {
            Game.LogError("The context is not of type EntityActionContext_StarSystemNode.");
            return null;
        }

        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }

        return new AttachMothershipFleetAction(entityActionID, this, fleet, context_StarSystemNode);
    }

    /// <summary>
    /// Only the node the fleet currently orbits is a candidate, so at most one context can come
    /// back.
    /// </summary>
    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());
        }

        StarSystemNode systemNode = fleet.Position.GetOrbit() as StarSystemNode;
        // This is the same condition CheckContext tests, checked early so no context is built.
        // PlanetsVisibility is indexed by empire index, so the planets must be visible to this
        // fleet's own empire.
        if (systemNode == null || systemNode.Planets.Count == 0 || !systemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return null;
        }

        EntityActionContext context = this.BuildEntityActionContext(fleet, systemNode);
        if (this.CheckContext(initiator, context, failureInfos))
        {
            return context;
        }

        return null;
    }

    /// <summary>
    /// A missing mothership makes the check fail without adding any failure info, so the caller
    /// sees only false.
    /// </summary>
    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        Mothership mothership = Mothership.GetMothershipInFleet(fleet);
        if (mothership == null)
        {
            return false;
        }

        return true;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        EntityActionContext_StarSystemNode targetContext = context as EntityActionContext_StarSystemNode;
        if (targetContext == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_StarSystemNode (type = {0})", context.GetType());
        }

        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());
        }

        if (targetContext.StarSystemNode == null || targetContext.StarSystemNode.Planets.Count == 0 || !targetContext.StarSystemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        // A node can have several colonized-system records. Any record whose state is neither Lost
        // nor Ghost blocks the action; for example, one Lost record plus one Colony record is
        // rejected with SystemAlreadyColonized.
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(targetContext.StarSystemNode.NodePosition);
        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
        {
            if (colonizedStarSystem.State != StarSystemState.Lost && colonizedStarSystem.State != StarSystemState.Ghost)
            {
                FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                return false;
            }
        }

        DepartmentOfForeignAffairs departmentOfForeignAffairs = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);

        IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(service);

        // Systems of the fleet's own empire are skipped. The first other empire whose diplomacy
        // refuses neighbour colonization ends the check, and CanColonizeNeighbours fills
        // failureInfos itself.
        foreach (ColonizedStarSystem ss in service.GetNeighboursAndCloseSystems(targetContext.GameNode))
        {
            if (ss.Empire == fleet.Empire)
            {
                continue;
            }

            // If one empire forbids us to colonize, return false.
            if (departmentOfForeignAffairs.CanColonizeNeighbours(ss.Empire, failureInfos) == false)
            {
                return false;
            }
        }

        // Succeeds on the first colonizable planet; PlanetsArentColonizable is recorded only when
        // none qualifies.
        for (int i = 0; i < targetContext.StarSystemNode.Planets.Count; i++)
        {
            Planet planet = targetContext.StarSystemNode.Planets[i];
            if (planet.IsColonizable(fleet.Empire, null))
            {
                return true;
            }
        }

        FailureInfo.Add(FailureFlags.PlanetsArentColonizable, failureInfos);
        return false;
    }

    #endregion
}
