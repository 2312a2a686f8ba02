/*
 * Defines the fleet action that settles a planet in the star system the fleet orbits. A context is
 * a single planet. It is either passed in, looked up by GUID, or found by GetAvailableContext
 * scanning the orbited system. CheckInitiator vets the empire and the fleet, and CheckContext vets
 * the chosen planet. BuildEntityAction then pairs the fleet and the planet context in a
 * ColonizeFleetAction. GetColonizer finds the ship carrying the role tag that ShipRoleName
 * supplies.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

[XmlRoot("ColonizeFleetAction"), XmlType("ColonizeFleetAction")]
public class ColonizeFleetActionDefinition : FleetActionWithFeedbackDefinition
{
    /// <summary>
    /// The tag a ship must carry to count as a colonizer, unless a subclass overrides ShipRoleName.
    /// </summary>
    private static readonly StaticString ReadOnlyShipRoleName = new StaticString("ShipRoleColonizer");

    public override bool IsContextNeeded
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return true; }
    }

    public override bool ConsiderForIdleFleets
    {
        get { return true; }
    }

    /// <summary>
    /// Virtual so that a derived definition can make GetColonizer look for a different role tag.
    /// </summary>
    protected virtual StaticString ShipRoleName
    {
        get { return ColonizeFleetActionDefinition.ReadOnlyShipRoleName; }
    }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Accepts a Planet or a raw ulong GUID as the first parameter. Any other type, an empty
        // array, or a GUID the repository cannot resolve falls through to the warning and returns
        // null.
        if (parameters.Length > 0)
        {
            if (parameters[0] is Planet)
            {
                EntityActionContext_Planet planet = new EntityActionContext_Planet((Planet)parameters[0]);
                return planet;
            }
            else if (parameters[0] is ulong)
            {
                // On the GUID path, the ulong is cast to GameEntityGUID and resolved through the
                // entity repository service.
                GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
                Planet planetFromGUID;
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                if (gameEntityRepositoryService.TryGetValue(gameEntityGUID, out planetFromGUID))
                {
                    EntityActionContext_Planet planet = new EntityActionContext_Planet(planetFromGUID);
                    return planet;
                }
                else
                {
                    //Don't crash if the LoadContext fails to find the EntityActionContext
                    Diagnostics.LogError("Croutage ColonizeFleetActionDefinition");
                }
            }
        }
        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // Both casts are checked, so a wrong context or initiator type logs an error and returns
        // null instead of throwing.
        EntityActionContext_Planet context_Planet = context as EntityActionContext_Planet;
        if (context_Planet == null)
        {
            Game.LogError("The context is not of type EntityActionContext_Planet.");
            return null;
        }
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }
        return new ColonizeFleetAction(entityActionID, this, fleet, context_Planet);
    }

    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
        }
        // The checks run in order: orbit, then a visible system with planets, then the
        // repository's outpost check. The first failure records its flag and returns null, so
        // later checks never run.
        if (!fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return null;
        }
        StarSystemNode starSystemNode = fleet.Position.GetOrbit() as StarSystemNode;
        // PlanetsVisibility is indexed by the empire's Index. If this empire cannot see the
        // planets, the node is reported the same way as one that is not a star system.
        if (starSystemNode == null || starSystemNode.Planets.Count == 0 || !starSystemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
            return null;
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        if (!colonizedStarSystemRepositoryService.CanSettleOutpost(fleet.Empire, starSystemNode.NodePosition, failureInfos))
        {
            FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
            return null;
        }
        Planet planet = null;
        // Returns the first planet, in list order, that is colonizable for the empire and also
        // passes CheckContext. For example, if planets 0 and 2 are colonizable but 0 fails
        // CheckContext, planet 2's context is returned.
        for (int i = 0; i < starSystemNode.Planets.Count && planet == null; i++)
        {
            if (starSystemNode.Planets[i].IsColonizable(fleet.Empire, failureInfos))
            {
                EntityActionContext_Planet entityActionContext_Planet = new EntityActionContext_Planet(starSystemNode.Planets[i]);
                if (this.CheckContext(initiator, entityActionContext_Planet, failureInfos))
                {
                    return entityActionContext_Planet;
                }
            }
        }
        // Reached when no planet qualified, including when every colonizable planet failed
        // CheckContext.
        FailureInfo.Add(FailureFlags.NoSuitablePlanetFound, failureInfos);
        return null;
    }

    public Ship GetColonizer(Fleet fleet)
    {
        // Linear scan that returns the first ship tagged with ShipRoleName. It returns null if no
        // ship has the tag, and CheckInitiator treats that as a refusal.
        for (int i = 0; i < fleet.Ships.Count; i++)
        {
            if (fleet.Ships[i].SimulationObject.Tags.Contains(this.ShipRoleName))
            {
                return fleet.Ships[i];
            }
        }
        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        Empire empire = initiator.GetEmpire();
        Game.AssertNotNull(empire);
        // An empire with CanRootSystems is refused here with only the Discard flag, before its
        // colonize ability is checked.
        if (empire.CanRootSystems)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            return false;
        }

        DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(agency);
        // Lacking the colonize ability adds both Discard and EmpireCannotColonize. The other
        // refusals in this method add Discard alone.
        if (!agency.CanColonize)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
            FailureInfo.Add(FailureFlags.EmpireCannotColonize, failureInfos);
            return false;
        }
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        Ship colonizer = this.GetColonizer(fleet);
        if (colonizer == null)
        {
            FailureInfo.Add(ConstructionFlags.Discard, failureInfos);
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

        EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
        if (entityActionContext_Planet == null)
        {
            throw new Diagnostics.Exception("The context is not an EntityActionContext_Planet (type = {0})", new object[] { context.GetType() });
        }
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        // Per-planet counterpart of the node-level CanSettleOutpost call in GetAvailableContext.
        // No flag is added here; any reason comes from the service through failureInfos.
        if (!colonizedStarSystemRepositoryService.CanSettleOutpost(fleet.Empire, entityActionContext_Planet.Planet, failureInfos))
        {
            return false;
        }
        return true;
    }
}
