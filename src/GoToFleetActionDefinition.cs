/*
 * Defines the go-to action for fleets. It checks whether a fleet may start moving, builds the
 * galaxy path the fleet will follow, and creates the running GoToFleetAction from that path. A
 * context comes either from a ready GalaxyPath or from an entity GUID; for a GUID, the pathfinding
 * service routes from the fleet's next valid node, or a ship's previous node, to that entity's
 * node. CheckInitiator and CheckContext gate the action, and CheckContext rejects any path whose
 * start differs from the fleet's NextValidNodePosition, so paths must be built from that same
 * position. GetAvailableContext reuses the GUID branch to path to the fleet's own next valid node.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;


[XmlRoot("GoToFleetAction"), XmlType("GoToFleetAction")]
public class GoToFleetActionDefinition : FleetActionDefinition
{
    public static readonly StaticString ActionDefinitionReference = "GoToFleetAction";

    public static readonly StaticString RetreatActionDefinitionReference = "RetreatFleetAction";

    public GoToFleetActionDefinition()
    {
    }

    /// <summary>
    /// Optional XML attribute that is false when omitted; this class only stores it and never reads
    /// it.
    /// </summary>
    [DefaultValue(false)]
    [XmlAttribute]
    public bool ClearInterceptionStatus { get; private set; }

    /// <summary>
    /// These four overrides are fixed: the action needs a context, can find one itself through
    /// GetAvailableContext, runs over time and is offered for idle fleets.
    /// </summary>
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

    // Find next node to the galaxy path
    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        // A non-fleet initiator throws here, whereas the check methods report problems through a
        // FailureInfo and return false.
        Fleet fleet = initiator as Fleet;

        if (fleet == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[] { initiator.GetType() });
        }

        IPositioningService positioningService = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);

        // The target is the node at the fleet's next valid position, the same position
        // BuildEntityActionContext uses as the path start when it is valid.
        GameNode gameNode = positioningService.GetGameNode(fleet.Position.NextValidNodePosition);
        Game.AssertNotNull(gameNode);

        // The GUID is passed as a ulong, so BuildEntityActionContext takes its entity-lookup branch
        // and paths to this node.
        return BuildEntityActionContext(fleet, (ulong)gameNode.GUID);  
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        // A wrong context or initiator type logs a warning and returns null rather than throwing,
        // so callers must handle a missing action.
        EntityActionContext_GalaxyPath entityActionContext_GalaxyPath = context as EntityActionContext_GalaxyPath;

        if (entityActionContext_GalaxyPath == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_GalaxyPath");
            return null;
        }

        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction action = new GoToFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_GalaxyPath);

        return action;
    }

    // Build a galaxy-path to the node position of the given entity.
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        // The first parameter is tested in order: a GalaxyPath is wrapped as it is, and a ulong is
        // looked up as an entity GUID and routed to. An empty array, another type, a GUID not in
        // the repository, an initiator that is no pathfinding data provider, or a null path all
        // fall through to the warning and a null result.
        if (parameters.Length > 0)
        {
            if (parameters[0] is GalaxyPath)
            {
                return new EntityActionContext_GalaxyPath(parameters[0] as GalaxyPath, true);
            }

            if (parameters[0] is ulong)
            {
                GameEntityGUID entityID = (GameEntityGUID)((ulong)parameters[0]);
                IGameEntity entity;

                IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();

                if (gameEntityRepositoryService.TryGetValue(entityID, out entity))
                {
                    INodePositionProvider thingToGoTo = entity as INodePositionProvider;

                    Fleet fleet = initiator as Fleet;

                    NodePosition startingPosition = fleet.Position.NextValidNodePosition;

                    // When the fleet has no valid next node, a ship's previous node is used
                    // instead. The loop runs only while no valid start is found, so the first ship
                    // with a valid PreviousNodePosition wins. For example, if ships 0 and 1 are
                    // invalid and ship 2 is valid, the start is set at i = 2 and the loop stops.
                    for (int i = 0; !startingPosition.IsValid && i < fleet.ShipsCount; i++)
                    {
                        NodePosition position = fleet.Ships[i].PreviousNodePosition;
                        if (position.IsValid)
                        {
                            startingPosition = position;
                        }
                    }

                    IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();

                    IPathfindingDataProvider pathfindingDataProvider = initiator as IPathfindingDataProvider;

                    if (pathfindingDataProvider != null)
                    {
                        // Default request settings are used, and a null path falls through to the
                        // warning below.
                        GalaxyPath path = pathfindingService.FindPath(pathfindingDataProvider, startingPosition, thingToGoTo.NodePosition, default(PathfindingRequestSettings));

                        if (path != null)
                        {
                            return new EntityActionContext_GalaxyPath(path, true);
                        }
                    }
                }
            }
        }

        Game.LogWarning("The given parameters did not allow the function to build the requested context.");

        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        Fleet fleet = initiator as Fleet;

        if (fleet != null)
        {
            // Every attached mothership must be able to detach before the fleet can move, and
            // failureInfos is passed through to CanDetach.
            for (int i = 0; i < fleet.Ships.Count; i++)
            {
                Mothership mothership = fleet.Ships[i] as Mothership;
                if (mothership != null && mothership.IsAttached)
                {
                    if (!mothership.CanDetach(failureInfos))
                    {
                        return false;
                    }
                }
            }
        }

        // The base check runs after the mothership test, so a blocked detach is reported before
        // any base failure.
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }

        // Only a fleet in orbit is tested further. It fails with NoMovementPoints when its maximum
        // movement is at or below Mathf.Epsilon, and with EncounterInPreparation when its node's
        // planning encounter index is anything other than -1.
        if (fleet.Position.IsInOrbit)
        {
            if (fleet.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement) <= Mathf.Epsilon)
            {
                FailureInfo.Add(FailureFlags.NoMovementPoints, failureInfos);
                return false;
            }

            GameNode gameNode = fleet.GetGameNode();
            if (gameNode != null && gameNode.EmpirePlanningEncounterIndex != -1)
            {
                FailureInfo.Add(FailureFlags.EncounterInPreparation, failureInfos);
                return false;
            }
        }

        return true;
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }

        EntityActionContext_GalaxyPath entityActionContext_GalaxyPath = context as EntityActionContext_GalaxyPath;

        if (entityActionContext_GalaxyPath == null)
        {
            throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_GalaxyPath (type = {0})", new object[] { context.GetType() });
        }

        IPathfindingService pathfindingService = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
        Game.AssertNotNull(pathfindingService);

        // The path must pass the pathfinding service's validity test and then start exactly at the
        // fleet's NextValidNodePosition. A path that BuildEntityActionContext started from a
        // ship's previous node fails this second test whenever that position differs.
        if (!pathfindingService.IsGalaxyPathValid(entityActionContext_GalaxyPath.Path))
        {
            FailureInfo.Add(FailureFlags.CannotFollowPath, failureInfos);
            return false;
        }

        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        NodePosition startingPosition = fleet.Position.NextValidNodePosition;

        if (startingPosition != entityActionContext_GalaxyPath.Path.Start)
        {
            Game.LogWarning("[EntityActions] Invalid GoTo path, as it does not start with the fleet's NextValidPosition");

            FailureInfo.Add(FailureFlags.CannotFollowPath, failureInfos);
            return false;
        }

        return true;
    }
}
