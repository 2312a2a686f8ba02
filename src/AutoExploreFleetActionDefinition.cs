/*
 * Builds auto-exploration moves for a fleet. It explores outward from the fleet's next valid node,
 * keeps the nodes ValidateContextPredicate accepts, picks the nearest one and returns a path to
 * it. The positioning service and the transportation department sit in fields only while Explore
 * or CanFindValidDestination runs, because the predicate is a callback that reads them; both are
 * cleared right afterwards. Contexts cannot be discovered automatically, so callers must build
 * them through BuildEntityActionContext.
 */
#region Using Directives

using System.Collections.Generic;
using System.Xml.Serialization;

using Cyrotor.Unity.Framework;

#endregion

[XmlRoot("AutoExploreFleetAction")]
[XmlType("AutoExploreFleetAction")]
public class AutoExploreFleetActionDefinition : GoToFleetActionDefinition
{
    #region Fields

    private IPositioningService positioningService;

    private DepartmentOfTransportation departmentOfTransportation;

    /// <summary>
    /// Output buffer that Explore fills. It is kept as a field and reused between calls instead of
    /// being allocated each time.
    /// </summary>
    private List<PathfindingEvaluatedNode> pathFindingNodes = new List<PathfindingEvaluatedNode>();

    #endregion

    #region Constructors

    public AutoExploreFleetActionDefinition()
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
            return false;
        }
    }

    #endregion

    #region Methods

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        if (context == null)
        {
            return null;
        }

        EntityActionContext_GalaxyPath context_GalaxyPath = context as EntityActionContext_GalaxyPath;
        if (context_GalaxyPath == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_GalaxyPath");
            return null;
        }

        // The initiator should be a fleet
        if (initiator is Fleet == false)
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet");
            return null;
        }

        EntityAction entityAction = new AutoExploreFleetAction(entityActionID, this, (Fleet)initiator, context as EntityActionContext_GalaxyPath);
        return entityAction;
    }

    /// <summary>
    /// The parameters argument is not read; the destination comes entirely from exploration.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, object[] parameters)
    {
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);

        PathfindingData pathfindingProvider = fleet.GeneratePathfindingData();
        NodePosition position = fleet.Position.NextValidNodePosition;
        PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(fleet, PathfindingFlags.Default);

        // This must be set before Explore runs, because the predicate dereferences it for every
        // evaluated node.
        this.positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(this.positioningService);

        this.departmentOfTransportation = fleet.Empire.GetAgency<DepartmentOfTransportation>();

        pathfindingRequestSettings.ValidatePredicate = this.ValidateContextPredicate;
        // A range of float.MaxValue places no distance cap on the search.
        pathfindingService.Explore(pathfindingProvider, position, float.MaxValue, 0, this.pathFindingNodes, pathfindingRequestSettings);

        this.positioningService = null;
        this.departmentOfTransportation = null;

        if (pathFindingNodes.Count > 0)
        {
            float minValue = float.MaxValue;
            NodePosition nodePosition = NodePosition.Invalid;
            for (int i = 0; i < pathFindingNodes.Count; i++)
            {
                PathfindingEvaluatedNode pathfindingEvaluatedNode = pathFindingNodes[i];
                // The comparison is <=, so among nodes at equal distance the last one in the list
                // wins. For distances 5, 3 and 3, the third node is chosen.
                if (pathfindingEvaluatedNode.Distance <= minValue)
                {
                    minValue = pathfindingEvaluatedNode.Distance;
                    nodePosition = pathfindingEvaluatedNode.Position;
                }
            }

            // Cleared before pathfinding so the shared buffer is empty for the next call.
            pathFindingNodes.Clear();

            if (nodePosition.IsValid)
            {
                PathfindingRequestSettings ps = new PathfindingRequestSettings(fleet, PathfindingFlags.Default);
                // Fresh settings without the predicate, so the route itself is an ordinary path to
                // the chosen node. A null path gives a null context.
                GalaxyPath galaxyPath = pathfindingService.FindPath(pathfindingProvider, position, nodePosition, ps);
                if (galaxyPath != null)
                {
                    return new EntityActionContext_GalaxyPath(galaxyPath, true);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Uses the same setup as BuildEntityActionContext but only asks whether any acceptable
    /// destination exists, without computing a path.
    /// </summary>
    public bool CanFindValidDestination(Fleet fleet)
    {
        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        PathfindingData pathfindingData = fleet.GeneratePathfindingData();
        NodePosition position = fleet.Position.NextValidNodePosition;
        PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(fleet, PathfindingFlags.Default);

        this.positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(this.positioningService);

        this.departmentOfTransportation = fleet.Empire.GetAgency<DepartmentOfTransportation>();

        pathfindingRequestSettings.ValidatePredicate = this.ValidateContextPredicate;
        bool success = pathfindingService.CanFindValidDestination(pathfindingData, position, float.MaxValue, pathfindingRequestSettings);

        this.positioningService = null;
        this.departmentOfTransportation = null;

        return success;
    }

    /// <summary>
    /// Accepts only nodes that the empire has not yet Revealed, that are not invisible to it, and
    /// that the transportation department does not mark as ignored for auto-exploration.
    /// </summary>
    private bool ValidateContextPredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
    {
        GameNode positionObject = this.positioningService.GetGameNode(evaluatedPosition);
        Game.AssertNotNull(positionObject);

        if (positionObject.Exploration[pathfindingContext.EmpireIndex] >= EntityExploration.State.Revealed)
        {
            return false;
        }

        if (positionObject.Visibility.IsInvisible(pathfindingContext.EmpireIndex))
        {
            return false;
        }
        
        if (this.departmentOfTransportation != null && this.departmentOfTransportation.IsNodeIgnoredForAutoExploration(positionObject.NodePosition))
        {
            return false;
        }

        // A node with no links is rejected once it is Identified. A linked node needs at least one
        // neighbour explored to Localized or beyond, so only nodes adjacent to known space
        // qualify.
        if (positionObject.Links.Count == 0)
        {
            if (positionObject.Exploration[pathfindingContext.EmpireIndex] == EntityExploration.State.Identified)
            {
                return false;
            }
        }
        else
        {
            bool found = false;
            for (int i = 0; i < positionObject.Links.Count; i++)
            {
                if (positionObject.Links[i].Exploration[pathfindingContext.EmpireIndex] >= EntityExploration.State.Localized)
                {
                    found = true;
                    break;
                }
            }

            if (found == false)
            {
                return false;
            }
        }

        return true;
    }

    #endregion
}
