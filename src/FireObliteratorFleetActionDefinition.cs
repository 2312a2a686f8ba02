/*
 * Defines an instant fleet action aimed at a star system node. BuildEntityActionContext accepts
 * either a StarSystemNode or a ulong GUID looked up in the entity repository. BuildEntityAction
 * requires that context type and a Fleet initiator. CheckInitiator adds an in-orbit requirement to
 * the shared fleet checks. CheckContext refuses a target that is the fleet's own node, that is not
 * visible enough, that is protected from destruction, that is colonized by the fleet's own empire
 * or a lesser empire, or whose star type has no StarDestructionDefinition.
 */
using System.Xml.Serialization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Xsl;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;
using UnityEngine;

[XmlRoot("FireObliteratorFleetAction"), XmlType("FireObliteratorFleetAction")]
public class FireObliteratorFleetActionDefinition : FleetActionDefinition
{
    public FireObliteratorFleetActionDefinition()
    {
    }

    public override bool IsContextNeeded { get { return true; } }
    public override bool IsAbleToFindAvailableContexts { get { return false; } }
    public override bool ActionOverTime { get { return false; } }
    /// <summary>
    /// Offered to idle fleets, unlike the default.
    /// </summary>
    public override bool ConsiderForIdleFleets { get { return true; } }

    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // Only the first parameter is read. Unsupported types and GUIDs that resolve to no
        // StarSystemNode fall through to the warning and a null result.
        if (parameters.Length > 0)
        {
            if (parameters[0] is StarSystemNode)
                return new EntityActionContext_StarSystemNode(parameters[0] as StarSystemNode);

            else if (parameters[0] is ulong)
            {
                // The raw ulong is cast to a GameEntityGUID and resolved through the repository as
                // a StarSystemNode.
                GameEntityGUID key = (GameEntityGUID)((ulong)parameters[0]);
                IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(service);

                StarSystemNode value;
                if (service.TryGetValue(key, out value))
                    return new EntityActionContext_StarSystemNode(value);
            }
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // A wrong context type or initiator type is logged and yields null, not an exception.
        EntityActionContext_StarSystemNode starSystemContext = context as EntityActionContext_StarSystemNode;

        if (starSystemContext == null)
        {
            Game.LogError("The context is not of type EntityActionContext_StarSystemNode.");
            return null;
        }

        var fleet = initiator as Fleet;
        if (fleet == null)
        {
            Game.LogError("The initiator is not of type Fleet.");
            return null;
        }

        return new FireObliteratorFleetAction(entityActionID, this, fleet, starSystemContext);
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        // The base checks run first and already reject null or destroyed initiators, which is what
        // keeps the assertion below from failing.
        if (!base.CheckInitiator(initiator, failureInfos, flag))
            return false;

        var fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        // Only the fleet's orbit is checked here; every check on the target is left to
        // CheckContext.
        if (!fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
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

        // Unlike the null returns in BuildEntityAction, a wrong type here throws.
        Fleet fleet = initiator as Fleet;
        if (fleet == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", initiator.GetType());
        }

        EntityActionContext_StarSystemNode starSystemNodeContext = context as EntityActionContext_StarSystemNode;
        if (starSystemNodeContext == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_StarSystemNode (type = {0})", context.GetType());
        }

        StarSystemNode starSystemNode = starSystemNodeContext.StarSystemNode;
        Game.AssertNotNull(starSystemNode);

        // Targeting the node the fleet is at fails without a failure entry, as do the two
        // visibility checks below.
        if (fleet.NodePosition == starSystemNode.NodePosition)
        {
            return false;
        }

        // Make sure it is visible
        if (starSystemNode.Visibility[fleet.Empire] < EntityVisibility.Layer.Known)
        {
            return false;
        }

        // Make sure the planets of this system are visible
        if (!starSystemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            return false;
        }

        // We ought not to be able to destroy an invulnerable system.
        if (starSystemNode.SimulationObject.Tags.Contains((StaticString)"SystemCannotBeDestroyed"))
        {
            // A tagged system gets the quest-specific flag when it also carries the quest node
            // tag, and the generic flag otherwise.
            if (starSystemNode.SimulationObject.Tags.Contains(StarSystemNode.QuestNodeTag))
            {
                FailureInfo.Add(FailureFlags.QuestPlanetCannotBeDestroyed, failureInfos);
            }
            else
            {
                FailureInfo.Add(FailureFlags.PlanetCannotBeDestroyed, failureInfos);
            }

            return false;
        }

        // A single indestructible planet blocks the whole system, and the first one found ends the
        // check using the same quest-or-generic flag choice.
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet planet = starSystemNode.Planets[i];
            if (planet.CannotBeDestroyed)
            {
                if (starSystemNode.SimulationObject.Tags.Contains(StarSystemNode.QuestNodeTag))
                {
                    FailureInfo.Add(FailureFlags.QuestPlanetCannotBeDestroyed, failureInfos);
                }
                else
                {
                    FailureInfo.Add(FailureFlags.PlanetCannotBeDestroyed, failureInfos);
                }

                return false;
            }
        }

        // Systems that are not colonized skip both ownership checks.
        IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(service);

        ColonizedStarSystem colonizedStarSystem;
        if (service.TryGetColony(starSystemNode.NodePosition, out colonizedStarSystem))
        {
            if (colonizedStarSystem.Empire == fleet.Empire)
            {
                FailureInfo.Add(FailureFlags.CannotDestroyYourOwnSystem, failureInfos);
                return false;
            }

            // Colonies of lesser empires are reported with the quest planet flag.
            if (colonizedStarSystem.Empire is LesserEmpire)
            {
                FailureInfo.Add(FailureFlags.QuestPlanetCannotBeDestroyed, failureInfos);
                return false;
            }
        }

        // Only the presence of a definition for the star type matters here; the definition itself
        // is not used.
        IDatabase<StarDestructionDefinition> database = Databases.GetDatabase<StarDestructionDefinition>(false);
        Game.AssertNotNull(database);

        StarDestructionDefinition definition;
        if (!database.TryGetValue(starSystemNode.Type, out definition))
        {
            FailureInfo.Add(FailureFlags.CannotDestroyThisStarType, failureInfos);
            return false;
        }

        return true;
    }
}
