/*
 * Runs a best-first search over every node of a galaxy, with an IPathfindingService pricing each
 * hop and saying which nodes are dockable; movement points drain along the way and refill at docks
 * or on refill hops. Initialize builds one Node per galaxy node and must run before any search,
 * and Release tears that down. Each public search copies the caller's PathfindingData into a
 * shared context, bumps a request id so that node data left by earlier searches can be recognised
 * and reset lazily, seeds the start node, then drains the heap. The searches differ in what they
 * stop on and what they return: a yes or no for a destination or goal, a list of reached nodes, a
 * total cost, or a GalaxyPath that BuildWorldPath rebuilds from the Previous links.
 */
using System;
using System.Collections.Generic;

public class PathfindingAStar
{
    /// <summary>
    /// Per-node search record, reused across searches. The heap orders nodes through CompareTo,
    /// which looks only at Score.
    /// </summary>
    public class Node : IComparable<Node>
    {
        /// <summary>
        /// Close marks a node already expanded in the current request; Open marks a node waiting in
        /// the heap.
        /// </summary>
        public enum NodeEvaluationState : byte
        {
            None,
            Open,
            Close
        }

        /// <summary>
        /// Movement points left on arrival at this node along the best route found so far. The
        /// search copies it into the shared context before pricing hops out of the node.
        /// </summary>
        public float CurrentMovementPoints;

        /// <summary>
        /// Sum of hop weights from the start, run-dry penalties included. This is the value the
        /// searches report as distance or cost.
        /// </summary>
        public float Dist;

        /// <summary>
        /// Index of the galaxy node this record stands for, fixed at construction.
        /// </summary>
        public NodePosition Position;

        /// <summary>
        /// Link to the node this one was reached from. It is followed back to rebuild a path or to
        /// measure the cost since the last dock.
        /// </summary>
        public Node Previous;

        /// <summary>
        /// How the hop into this node was made, as given by the transition cost; BuildWorldPath
        /// checks it for portals.
        /// </summary>
        public PathfindingTransitionMethod Method;

        /// <summary>
        /// Heap priority. It starts equal to Dist but is lowered by refill refunds, so it can drop
        /// below Dist or under zero.
        /// </summary>
        public float Score;

        /// <summary>
        /// Stamp of the request that last wrote this node; byte.MaxValue means no request has
        /// stamped it.
        /// </summary>
        public byte PathfindingRequestId;

        /// <summary>
        /// Read together with PathfindingRequestId. An Open or Close left by an earlier request is
        /// treated as stale and is reset when the node is next reached as a neighbour.
        /// </summary>
        public NodeEvaluationState State;

        /// <summary>
        /// Starts unvisited, with infinite Dist and Score so that any real route beats it, and with
        /// the unstamped request id.
        /// </summary>
        public Node(NodePosition position)
        {
            this.CurrentMovementPoints = 0f;
            this.Dist = float.PositiveInfinity;
            this.Score = float.PositiveInfinity;
            this.Previous = null;
            this.Method = PathfindingTransitionMethod.None;
            this.PathfindingRequestId = byte.MaxValue;
            this.Position = position;
            this.State = NodeEvaluationState.None;
        }

        /// <summary>
        /// Returns the node to its constructed state and keeps only Position.
        /// </summary>
        public void ResetAStarCache()
        {
            this.CurrentMovementPoints = 0f;
            this.Dist = float.PositiveInfinity;
            this.Score = float.PositiveInfinity;
            this.Previous = null;
            this.Method = PathfindingTransitionMethod.None;
            this.PathfindingRequestId = byte.MaxValue;
            this.State = NodeEvaluationState.None;
        }


        /// <summary>
        /// Compares Score alone, so two nodes of equal Score rank as equal and Dist plays no part
        /// in heap order.
        /// </summary>
        public int CompareTo(Node other)
        {
            return this.Score.CompareTo(other.Score);
        }

        /// <summary>
        /// Drops the Previous link so that nodes stop referencing each other once the grid is
        /// released.
        /// </summary>
        public void Release()
        {
            this.Previous = null;
        }
    }

    /// <summary>
    /// Extra weight for entering evaluatedPosition; FindPath adds it to the service's hop cost.
    /// </summary>
    public delegate float NodeCostPredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags);

    /// <summary>
    /// Returning true ends the search at evaluatedPosition. The destination and explore searches
    /// pass NodePosition.Invalid as goal.
    /// </summary>
    public delegate bool StopPredicate(NodePosition start, NodePosition goal, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags);

    /// <summary>
    /// Returning false rejects evaluatedPosition. In the destination and explore searches it
    /// rejects the position as a result; in FindPath and FindPathCost it rejects it as a neighbour.
    /// </summary>
    public delegate bool ValidatePredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags);

    /// <summary>
    /// One Node per galaxy node, indexed by NodeIndex, so astar[position.NodeIndex] finds a node's
    /// record. It is null before Initialize and after Release.
    /// </summary>
    private Node[] astar;

    /// <summary>
    /// Set once Initialize has built the node grid.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Open nodes ordered by Score. Every search skips a node that is already Close when popped, so
    /// a repeated entry costs only the pop.
    /// </summary>
    private Cyrotor.Collections.BinaryHeap<Node> openSet = new Cyrotor.Collections.BinaryHeap<Node>();

    /// <summary>
    /// Prices hops and reports dockable nodes; every search calls it several times per expanded
    /// node, once per candidate neighbour at least.
    /// </summary>
    private IPathfindingService pathfindingService;

    /// <summary>
    /// Scratch copy of the caller's movement data. Every search rewrites it and changes its
    /// CurrentMovementPoints as nodes are expanded, so searches on one instance must not overlap.
    /// </summary>
    private readonly PathfindingData pathfindingContext = new PathfindingData();

    /// <summary>
    /// Reused list for BuildWorldPath; each GalaxyPath receives an array copy, so clearing the list
    /// on the next call leaves earlier paths untouched.
    /// </summary>
    private readonly List<NodePosition> pathBuildingCache = new List<NodePosition>();

    /// <summary>
    /// Generation stamp of the current search, cycling from 0 to 254. It starts at byte.MaxValue,
    /// so the first search takes the wrap branch and clears every node.
    /// </summary>
    private byte pathfindingRequestId = byte.MaxValue;

    public PathfindingAStar()
    {
        this.initialized = false;
    }

    /// <summary>
    /// Answers whether some node that passes the validate predicate can be reached with Dist at
    /// most maximumDistance. It expands in heap order and returns true at the first such node. With
    /// the default predicates the origin itself qualifies at Dist 0, so unless the stop predicate
    /// fires first, any maximumDistance of zero or more gives true.
    /// </summary>
    public bool CanFindValidDestination(PathfindingData pathfindingData, NodePosition start, float maximumDistance, PathfindingRequestSettings settings)
    {
        Game.AssertNotNull(this.initialized);
        Game.AssertNotNull(this.astar);
        if (pathfindingData == null) {
            throw new ArgumentNullException("pathfindingData");
        }

        Game.AssertNotNull(pathfindingContext);
        // Everything below reads movement values from the context rather than from
        // pathfindingData.
        pathfindingContext.Copy(pathfindingData);
        StopPredicate stopPredicate = DefaultStopPredicate;
        if (settings.StopPredicate != null) {
            stopPredicate = settings.StopPredicate;
        }

        ValidatePredicate validatePredicate = DefaultValidatePredicate;
        if (settings.ValidatePredicate != null) {
            validatePredicate = settings.ValidatePredicate;
        }

        // Worked example: ids step 0, 1, and so on up to 254. At 254 the sum 255 fails the test,
        // so the id wraps to 0 and every node is cleared, because stamps from the old cycle would
        // not compare as older than the fresh ids. The first call, with the id at 255, also lands
        // in the wrap branch.
        if (pathfindingRequestId + 1 < 255) {
            pathfindingRequestId = (byte)(pathfindingRequestId + 1);
        } else {
            pathfindingRequestId = 0;
            // Clears route data and unstamps each node. With the stamp at byte.MaxValue, the stale
            // check further down never fires for these nodes.
            for (short i = 0; i < astar.Length; i++) {
                Node node = astar[i];
                node.Dist = float.PositiveInfinity;
                node.Score = float.PositiveInfinity;
                node.Previous = null;
                node.Method = PathfindingTransitionMethod.None;
                node.PathfindingRequestId = byte.MaxValue;
            }
        }

        Game.AssertNotNull(openSet);
        openSet.Clear();
        // start.NodeIndex must be a valid index into astar, which Initialize sized to the galaxy's
        // node count.
        Node originNode = astar[start.NodeIndex];
        Game.AssertNotNull(originNode);
        // The origin starts with the caller's current points, or with a full tank when those are
        // zero or below.
        originNode.CurrentMovementPoints = (((pathfindingContext.CurrentMovementPoints > 0f) ? pathfindingContext.CurrentMovementPoints : pathfindingContext.MaximumMovementPoints));
        originNode.Dist = (0f);
        originNode.Previous = (null);
        originNode.Method = (PathfindingTransitionMethod.None);
        originNode.PathfindingRequestId = (pathfindingRequestId);
        originNode.Score = (originNode.Dist);
        originNode.State = (Node.NodeEvaluationState.Open);
        // Seeded with Dist and Score 0, so the origin is the first node popped.
        openSet.Add(originNode);
        while (openSet.Count > 0) {
            Node expandedNode = openSet.Remove();
            // A node can be popped after it was already expanded. Skipping it keeps each node
            // expanded at most once per request.
            if (expandedNode.State == Node.NodeEvaluationState.Close)
            {
                continue;
            }

            expandedNode.State = Node.NodeEvaluationState.Close;
            // Goal is NodePosition.Invalid here, so the default predicate matches only a node
            // whose index equals Invalid's. A custom StopPredicate can end the search early, and
            // the method then answers false.
            if (stopPredicate(start, NodePosition.Invalid, pathfindingContext, expandedNode.Position, settings))
            {
                break;
            }

            // Tested after closing, so a node counts only once it is expanded at its best known
            // Score.
            if (!float.IsPositiveInfinity(expandedNode.Dist) && expandedNode.Dist <= maximumDistance && validatePredicate(start, pathfindingContext, expandedNode.Position, settings))
            {
                return true;
            }

            // Hop prices and dockability are asked with the points held at this node, so the
            // service sees the state a fleet would have there.
            pathfindingContext.CurrentMovementPoints = expandedNode.CurrentMovementPoints;
            bool isCurrentNodeDockable = pathfindingService.IsNodeDockable(pathfindingContext, expandedNode.Position, settings);
            float costSinceLastDock = 0f;
            // Worked example: for a chain D (dockable), then A, then B, with hop costs 2 and 3 and
            // B expanded, costSinceLastDock is 5. The walk stops on D, or on the origin when no
            // dock lies behind.
            if (!isCurrentNodeDockable && expandedNode.Previous != null) {
                Node backtrackNode = expandedNode;
                for (Node backtrackPrevious = expandedNode.Previous; backtrackNode != null && backtrackPrevious != null && !pathfindingService.IsNodeDockable(pathfindingContext, backtrackNode.Position, settings); backtrackPrevious = backtrackNode.Previous) {
                    PathfindingTransitionCost backHopCost = pathfindingService.GetTransitionCost(pathfindingContext, backtrackPrevious.Position, backtrackNode.Position, settings);
                    costSinceLastDock += backHopCost.Cost;
                    backtrackNode = backtrackPrevious;
                }
            }

            // Base from which each neighbour's arrival points are worked out, as this value minus
            // the raw hop cost.
            float movementPointsBeforeHop = expandedNode.CurrentMovementPoints;
            // Every node is a candidate neighbour, and a hop priced at positive infinity is
            // skipped. Each expansion therefore asks the service about every node in the grid.
            for (int j = 0; j < astar.Length; j++) {
                Node neighbourNode = astar[j];
                // Skips the node itself and nodes already expanded in this request; a Close stamp
                // from an earlier request does not count.
                if (neighbourNode.Position == expandedNode.Position || (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close))
                {
                    continue;
                }

                PathfindingTransitionCost neighbourHopCost = pathfindingService.GetTransitionCost(pathfindingContext, expandedNode.Position, neighbourNode.Position, settings);
                float cost = neighbourHopCost.Cost;
                if (float.IsPositiveInfinity(cost))
                {
                    continue;
                }

                float hopWeight = cost;
                bool isNeighbourDockable = pathfindingService.IsNodeDockable(pathfindingContext, neighbourNode.Position, settings);
                // Moving into an undockable node without enough points costs the leftover points
                // as a penalty, and the fleet is assumed to start the hop full. For example, 3
                // points left and a cost of 5 gives a weight of 8 and leaves MaximumMovementPoints
                // - 5 on arrival. movementPointsBeforeHop stays raised for the remaining neighbours of this node.
                if (!isNeighbourDockable && pathfindingContext.CurrentMovementPoints <= hopWeight) {
                    hopWeight += pathfindingContext.CurrentMovementPoints;
                    movementPointsBeforeHop = pathfindingContext.MaximumMovementPoints;
                }

                // Worked example: with 10 maximum points, an undockable node reached for 10 or
                // more since the last dock expands to no neighbour at all, since this test does
                // not depend on the neighbour.
                if (!isCurrentNodeDockable && pathfindingContext.MaximumMovementPoints <= costSinceLastDock)
                {
                    continue;
                }

                // A stamp below the current id comes from an earlier request in this cycle, so the
                // node's data is reset before use. Unstamped nodes at byte.MaxValue skip this
                // reset.
                if (neighbourNode.PathfindingRequestId < pathfindingRequestId) {
                    neighbourNode.Previous = null;
                    neighbourNode.Method = PathfindingTransitionMethod.None;
                    neighbourNode.Dist = float.PositiveInfinity;
                    neighbourNode.Score = float.PositiveInfinity;
                    neighbourNode.PathfindingRequestId = byte.MaxValue;
                    neighbourNode.State = Node.NodeEvaluationState.None;
                }

                // Both values grow by hopWeight, penalty included; only Score later receives the
                // refill refund.
                float newDist = expandedNode.Dist + hopWeight;
                float newScore = expandedNode.Score + hopWeight;
                // An open node keeps its current route unless the new Score is strictly lower, so
                // on a tie the first route stays.
                if (neighbourNode.State == Node.NodeEvaluationState.Open && newScore >= neighbourNode.Score)
                {
                    continue;
                }

                bool wasOpen = neighbourNode.State == Node.NodeEvaluationState.Open;
                neighbourNode.State = Node.NodeEvaluationState.Open;
                neighbourNode.Previous = expandedNode;
                neighbourNode.Method = neighbourHopCost.Method;
                neighbourNode.Dist = newDist;
                neighbourNode.Score = newScore;
                // Arrival points subtract the raw cost, not hopWeight, so the penalty affects
                // ranking but not the points left.
                neighbourNode.CurrentMovementPoints = movementPointsBeforeHop - cost;
                // Worked example: with a maximum of 10, having 6 points before a hop that costs 4
                // leaves 2. The refund is 10 - 2 = 8, so Score drops by 8 and the node arrives
                // full. When the hop overdraws, as with 3 points before and a cost of 5 giving -2,
                // the refund is 2 % 10 = 2.
                if (neighbourHopCost.RefillMovementOnArrival)
                {
                    float refillRefund;
                    if (neighbourNode.CurrentMovementPoints < 0f) {
                        // The modulo keeps the refund below MaximumMovementPoints, so an overdraw
                        // of 12 with a maximum of 10 refunds 2.
                        refillRefund = (0f - neighbourNode.CurrentMovementPoints) % pathfindingContext.MaximumMovementPoints;
                    } else {
                        refillRefund = pathfindingContext.MaximumMovementPoints - neighbourNode.CurrentMovementPoints;
                    }

                    neighbourNode.Score -= refillRefund;
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }
                else if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable) {
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }

                // Stamped last, after the stale check has already compared the old stamp.
                neighbourNode.PathfindingRequestId = pathfindingRequestId;
                // wasOpen picks AddOnce for a node the heap already holds and Add for one newly
                // opened.
                if (wasOpen)
                {
                    openSet.AddOnce(neighbourNode);
                }
                else
                {
                    openSet.Add(neighbourNode);
                }
            }
        }

        // Reached when the heap empties, or when the stop predicate fires, before any node
        // qualifies.
        return false;
    }

    /// <summary>
    /// Collects nodes in expansion order with their Dist and stops at the first expanded node that
    /// fails the acceptance test, so the result is a prefix of the expansion order.
    /// minimumEvaluationCount lets it go past maximumDistance until that many nodes are collected.
    /// </summary>
    public PathfindingEvaluatedNode[] Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, PathfindingRequestSettings settings)
    {
        Game.AssertNotNull(this.initialized);
        Game.AssertNotNull(this.astar);
        if (pathfindingData == null) {
            throw new ArgumentNullException("pathfindingData");
        }

        Game.AssertNotNull(pathfindingContext);
        // The context is refreshed with Copy and then drives every hop price, as in
        // CanFindValidDestination.
        pathfindingContext.Copy(pathfindingData);
        StopPredicate stopPredicate = DefaultStopPredicate;
        if (settings.StopPredicate != null) {
            stopPredicate = settings.StopPredicate;
        }

        ValidatePredicate validatePredicate = DefaultValidatePredicate;
        if (settings.ValidatePredicate != null) {
            validatePredicate = settings.ValidatePredicate;
        }

        // Same id cycle as CanFindValidDestination, sharing the same counter, so every search
        // method advances it.
        if (pathfindingRequestId + 1 < 255) {
            pathfindingRequestId = (byte)(pathfindingRequestId + 1);
        } else {
            pathfindingRequestId = 0;
            for (short i = 0; i < astar.Length; i++) {
                Node node = astar[i];
                node.Dist = float.PositiveInfinity;
                node.Score = float.PositiveInfinity;
                node.Previous = null;
                node.Method = PathfindingTransitionMethod.None;
                node.PathfindingRequestId = byte.MaxValue;
            }
        }
        Game.AssertNotNull(openSet);
        openSet.Clear();
        Node originNode = astar[(int)start.NodeIndex];
        Game.AssertNotNull(originNode);
        originNode.CurrentMovementPoints = ((pathfindingContext.CurrentMovementPoints > 0f) ? pathfindingContext.CurrentMovementPoints : pathfindingContext.MaximumMovementPoints);
        originNode.Dist = (0f);
        originNode.Previous = (null);
        originNode.Method = (PathfindingTransitionMethod.None);
        originNode.PathfindingRequestId = (pathfindingRequestId);
        originNode.Score = (originNode.Dist);
        originNode.State = (Node.NodeEvaluationState.Open);
        openSet.Add(originNode);
        // Built fresh on each call, so the returned array never shares storage with a later
        // search.
        List<PathfindingEvaluatedNode> evaluatedNodes = new List<PathfindingEvaluatedNode>();
        while (openSet.Count > 0) {
            Node expandedNode = openSet.Remove();
            if (expandedNode.State == Node.NodeEvaluationState.Close)
            {
                continue;
            }

            expandedNode.State = Node.NodeEvaluationState.Close;
            if (stopPredicate(start, NodePosition.Invalid, pathfindingContext, expandedNode.Position, settings))
            {
                break;
            }

            // Worked example: with a maximum of 5 and a minimum of 3, and expansions at Dist 0, 7,
            // 9 and 10, it takes 0, then 7 and 9 while the count is under 3, and breaks at 10 with
            // three nodes collected. A node that fails the validate predicate also ends the whole
            // search.
            if (!(!float.IsPositiveInfinity(expandedNode.Dist) && (expandedNode.Dist <= maximumDistance || evaluatedNodes.Count < minimumEvaluationCount) && validatePredicate(start, pathfindingContext, expandedNode.Position, settings)))
            {
                break;
            }

            // Recorded before its neighbours are opened. Distance is Dist, penalties included, not
            // Score.
            evaluatedNodes.Add(new PathfindingEvaluatedNode
            {
                Position = expandedNode.Position,
                Distance = expandedNode.Dist
            });

            // From here each expansion matches CanFindValidDestination step for step.
            pathfindingContext.CurrentMovementPoints = expandedNode.CurrentMovementPoints;
            bool isCurrentNodeDockable = pathfindingService.IsNodeDockable(pathfindingContext, expandedNode.Position, settings);
            float costSinceLastDock = 0f;
            if (!isCurrentNodeDockable && expandedNode.Previous != null) {
                Node backtrackNode = expandedNode;
                for (Node backtrackPrevious = expandedNode.Previous; backtrackNode != null && backtrackPrevious != null && !pathfindingService.IsNodeDockable(pathfindingContext, backtrackNode.Position, settings); backtrackPrevious = backtrackNode.Previous) {
                    PathfindingTransitionCost backHopCost = pathfindingService.GetTransitionCost(pathfindingContext, backtrackPrevious.Position, backtrackNode.Position, settings);
                    costSinceLastDock += backHopCost.Cost;
                    backtrackNode = backtrackPrevious;
                }
            }

            float movementPointsBeforeHop = expandedNode.CurrentMovementPoints;
            for (int j = 0; j < astar.Length; j++) {
                Node neighbourNode = astar[j];
                if (neighbourNode.Position == expandedNode.Position || (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close))
                {
                    continue;
                }

                PathfindingTransitionCost neighbourHopCost = pathfindingService.GetTransitionCost(pathfindingContext, expandedNode.Position, neighbourNode.Position, settings);
                float cost = neighbourHopCost.Cost;
                if (float.IsPositiveInfinity(cost))
                {
                    continue;
                }

                float hopWeight = cost;
                bool isNeighbourDockable = pathfindingService.IsNodeDockable(pathfindingContext, neighbourNode.Position, settings);
                if (!isNeighbourDockable && pathfindingContext.CurrentMovementPoints <= hopWeight) {
                    hopWeight += pathfindingContext.CurrentMovementPoints;
                    movementPointsBeforeHop = pathfindingContext.MaximumMovementPoints;
                }

                if (!isCurrentNodeDockable && pathfindingContext.MaximumMovementPoints <= costSinceLastDock)
                {
                    continue;
                }

                if (neighbourNode.PathfindingRequestId < pathfindingRequestId) {
                    neighbourNode.Previous = null;
                    neighbourNode.Method = PathfindingTransitionMethod.None;
                    neighbourNode.Dist = float.PositiveInfinity;
                    neighbourNode.Score = float.PositiveInfinity;
                    neighbourNode.PathfindingRequestId = byte.MaxValue;
                    neighbourNode.State = Node.NodeEvaluationState.None;
                }

                float newDist = expandedNode.Dist + hopWeight;
                float newScore = expandedNode.Score + hopWeight;
                if (neighbourNode.State == Node.NodeEvaluationState.Open && newScore >= neighbourNode.Score)
                {
                    continue;
                }

                bool wasOpen = neighbourNode.State == Node.NodeEvaluationState.Open;
                neighbourNode.State = Node.NodeEvaluationState.Open;
                neighbourNode.Previous = expandedNode;
                neighbourNode.Method = neighbourHopCost.Method;
                neighbourNode.Dist = newDist;
                neighbourNode.Score = newScore;
                neighbourNode.CurrentMovementPoints = movementPointsBeforeHop - cost;
                if (neighbourHopCost.RefillMovementOnArrival)
                {
                    float refillRefund;
                    if (neighbourNode.CurrentMovementPoints < 0f) {
                        refillRefund = (0f - neighbourNode.CurrentMovementPoints) % pathfindingContext.MaximumMovementPoints;
                    } else {
                        refillRefund = pathfindingContext.MaximumMovementPoints - neighbourNode.CurrentMovementPoints;
                    }

                    neighbourNode.Score -= refillRefund;
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }
                else if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable) {
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }

                neighbourNode.PathfindingRequestId = pathfindingRequestId;
                if (wasOpen)
                {
                    openSet.AddOnce(neighbourNode);
                }
                else
                {
                    openSet.Add(neighbourNode);
                }
            }
        }
        // Empty only if the origin fails the acceptance test or the stop predicate fires on it;
        // otherwise the origin comes first.
        return evaluatedNodes.ToArray();
    }

    /// <summary>
    /// Runs the same expansion as the array form but writes into the caller's list. It does not
    /// stop at a failing node and keeps expanding until the heap empties or the stop predicate
    /// fires, adding only nodes that pass. The list is not cleared, so entries already in it count
    /// toward minimumEvaluationCount.
    /// </summary>
    public void Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, List<PathfindingEvaluatedNode> result, PathfindingRequestSettings settings)
    {
        Game.AssertNotNull(this.initialized);
        Game.AssertNotNull(this.astar);
        if (pathfindingData == null) {
            throw new ArgumentNullException("pathfindingData");
        }

        // A null list is rejected before any node state is touched.
        if (result == null)
        {
            throw new ArgumentNullException("result");
        }

        Game.AssertNotNull(pathfindingContext);
        pathfindingContext.Copy(pathfindingData);
        StopPredicate stopPredicate = DefaultStopPredicate;
        if (settings.StopPredicate != null) {
            stopPredicate = settings.StopPredicate;
        }

        ValidatePredicate validatePredicate = DefaultValidatePredicate;
        if (settings.ValidatePredicate != null) {
            validatePredicate = settings.ValidatePredicate;
        }

        if (pathfindingRequestId + 1 < 255) {
            pathfindingRequestId = (byte)(pathfindingRequestId + 1);
        } else {
            pathfindingRequestId = 0;
            for (short i = 0; i < astar.Length; i++) {
                Node node = astar[i];
                node.Dist = float.PositiveInfinity;
                node.Score = float.PositiveInfinity;
                node.Previous = null;
                node.Method = PathfindingTransitionMethod.None;
                node.PathfindingRequestId = byte.MaxValue;
            }
        }
        
        Game.AssertNotNull(openSet);
        openSet.Clear();
        Node originNode = astar[(int)start.NodeIndex];
        Game.AssertNotNull(originNode);
        originNode.CurrentMovementPoints = ((pathfindingContext.CurrentMovementPoints > 0f) ? pathfindingContext.CurrentMovementPoints : pathfindingContext.MaximumMovementPoints);
        originNode.Dist = (0f);
        originNode.Previous = (null);
        originNode.Method = (PathfindingTransitionMethod.None);
        originNode.PathfindingRequestId = (pathfindingRequestId);
        originNode.Score = (originNode.Dist);
        originNode.State = (Node.NodeEvaluationState.Open);
        openSet.Add(originNode);
        while (openSet.Count > 0) {
            Node expandedNode = openSet.Remove();
            if (expandedNode.State == Node.NodeEvaluationState.Close)
            {
                continue;
            }

            expandedNode.State = Node.NodeEvaluationState.Close;
            if (stopPredicate(start, NodePosition.Invalid, pathfindingContext, expandedNode.Position, settings))
            {
                break;
            }

            // Worked example: if result holds 2 entries and the minimum is 3, one more node that
            // passes validation is accepted at any finite Dist. After that maximumDistance applies
            // again, and nodes beyond it are skipped but still expanded.
            if (!float.IsPositiveInfinity(expandedNode.Dist) && (expandedNode.Dist <= maximumDistance || result.Count < minimumEvaluationCount) && validatePredicate(start, pathfindingContext, expandedNode.Position, settings))
            {
                result.Add(new PathfindingEvaluatedNode
                {
                    Position = expandedNode.Position,
                    Distance = expandedNode.Dist
                });
            }

            // Every expanded node opens its neighbours here, whether or not it was added to
            // result.
            pathfindingContext.CurrentMovementPoints = expandedNode.CurrentMovementPoints;
            bool isCurrentNodeDockable = pathfindingService.IsNodeDockable(pathfindingContext, expandedNode.Position, settings);
            float costSinceLastDock = 0f;
            if (!isCurrentNodeDockable && expandedNode.Previous != null) {
                Node backtrackNode = expandedNode;
                for (Node backtrackPrevious = expandedNode.Previous; backtrackNode != null && backtrackPrevious != null && !pathfindingService.IsNodeDockable(pathfindingContext, backtrackNode.Position, settings); backtrackPrevious = backtrackNode.Previous) {
                    PathfindingTransitionCost backHopCost = pathfindingService.GetTransitionCost(pathfindingContext, backtrackPrevious.Position, backtrackNode.Position, settings);
                    costSinceLastDock += backHopCost.Cost;
                    backtrackNode = backtrackPrevious;
                }
            }

            float movementPointsBeforeHop = expandedNode.CurrentMovementPoints;
            for (int j = 0; j < astar.Length; j++) {
                Node neighbourNode = astar[j];
                if (neighbourNode.Position == expandedNode.Position || (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close))
                {
                    continue;
                }

                PathfindingTransitionCost neighbourHopCost = pathfindingService.GetTransitionCost(pathfindingContext, expandedNode.Position, neighbourNode.Position, settings);
                float cost = neighbourHopCost.Cost;
                if (float.IsPositiveInfinity(cost))
                {
                    continue;
                }

                float hopWeight = cost;
                bool isNeighbourDockable = pathfindingService.IsNodeDockable(pathfindingContext, neighbourNode.Position, settings);
                if (!isNeighbourDockable && pathfindingContext.CurrentMovementPoints <= hopWeight) {
                    hopWeight += pathfindingContext.CurrentMovementPoints;
                    movementPointsBeforeHop = pathfindingContext.MaximumMovementPoints;
                }

                if (!isCurrentNodeDockable && pathfindingContext.MaximumMovementPoints <= costSinceLastDock)
                {
                    continue;
                }

                if (neighbourNode.PathfindingRequestId < pathfindingRequestId) {
                    neighbourNode.Previous = null;
                    neighbourNode.Method = PathfindingTransitionMethod.None;
                    neighbourNode.Dist = float.PositiveInfinity;
                    neighbourNode.Score = float.PositiveInfinity;
                    neighbourNode.PathfindingRequestId = byte.MaxValue;
                    neighbourNode.State = Node.NodeEvaluationState.None;
                }

                float newDist = expandedNode.Dist + hopWeight;
                float newScore = expandedNode.Score + hopWeight;
                if (neighbourNode.State == Node.NodeEvaluationState.Open && newScore >= neighbourNode.Score)
                {
                    continue;
                }

                bool wasOpen = neighbourNode.State == Node.NodeEvaluationState.Open;
                neighbourNode.State = Node.NodeEvaluationState.Open;
                neighbourNode.Previous = expandedNode;
                neighbourNode.Method = neighbourHopCost.Method;
                neighbourNode.Dist = newDist;
                neighbourNode.Score = newScore;
                neighbourNode.CurrentMovementPoints = movementPointsBeforeHop - cost;
                if (neighbourHopCost.RefillMovementOnArrival)
                {
                    float refillRefund;
                    if (neighbourNode.CurrentMovementPoints < 0f) {
                        refillRefund = (0f - neighbourNode.CurrentMovementPoints) % pathfindingContext.MaximumMovementPoints;
                    } else {
                        refillRefund = pathfindingContext.MaximumMovementPoints - neighbourNode.CurrentMovementPoints;
                    }

                    neighbourNode.Score -= refillRefund;
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }
                else if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable) {
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }

                neighbourNode.PathfindingRequestId = pathfindingRequestId;
                if (wasOpen)
                {
                    openSet.AddOnce(neighbourNode);
                }
                else
                {
                    openSet.Add(neighbourNode);
                }
            }
        }
    }

    /// <summary>
    /// Searches from start until the stop predicate accepts an expanded node, by default the one
    /// whose index equals goal's, and returns the path BuildWorldPath rebuilds to that node. It
    /// returns null when the heap empties first or when the path has fewer than two nodes. Unlike
    /// the other searches, it filters neighbours with the validate predicate and adds the node cost
    /// predicate to every hop.
    /// </summary>
    public GalaxyPath FindPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
    {
        Game.AssertNotNull(this.initialized);
        Game.AssertNotNull(this.astar);
        if (pathfindingData == null) {
            throw new ArgumentNullException("pathfindingData");
        }

        Game.AssertNotNull(pathfindingContext);
        // Copies the movement, speed, range, empire and neighbour-node values field by field
        // rather than with Copy; only these fields of the context are refreshed.
        pathfindingContext.CurrentMovementPoints = (pathfindingData.CurrentMovementPoints);
        pathfindingContext.FreeMovementSpeed = (pathfindingData.FreeMovementSpeed);
        pathfindingContext.MaximumMovementPoints = (pathfindingData.MaximumMovementPoints);
        pathfindingContext.WarpSpeed = (pathfindingData.WarpSpeed);
        pathfindingContext.WormholeSpeed = (pathfindingData.WormholeSpeed);
        pathfindingContext.PortalMaximumCost = (pathfindingData.PortalMaximumCost);
        pathfindingContext.FreeMoveMaximumRange = (pathfindingData.FreeMoveMaximumRange);
        pathfindingContext.EmpireIndex = (pathfindingData.EmpireIndex);
        pathfindingContext.PreviousNode = (pathfindingData.PreviousNode);
        pathfindingContext.NextNode = (pathfindingData.NextNode);

        StopPredicate stopPredicate = DefaultStopPredicate;
        if (settings.StopPredicate != null) {
            stopPredicate = settings.StopPredicate;
        }

        ValidatePredicate validatePredicate = DefaultValidatePredicate;
        if (settings.ValidatePredicate != null) {
            validatePredicate = settings.ValidatePredicate;
        }

        // The local reuses the delegate type's name. It holds the per-node extra weight, which is
        // zero by default.
        NodeCostPredicate NodeCostPredicate = DefaultNodeCostPredicate;
        if (settings.NodeCostPredicate != null) {
            NodeCostPredicate = settings.NodeCostPredicate;
        }

        if (pathfindingRequestId + 1 < 255) {
            pathfindingRequestId = (byte)(pathfindingRequestId + 1);
        } else {
            pathfindingRequestId = 0;
            for (short i = 0; i < astar.Length; i++) {
                Node node = astar[i];
                node.Dist = float.PositiveInfinity;
                node.Score = float.PositiveInfinity;
                node.Previous = null;
                node.Method = PathfindingTransitionMethod.None;
                node.PathfindingRequestId = byte.MaxValue;
            }
        }

        Game.AssertNotNull(openSet);
        openSet.Clear();
        Node originNode = astar[(int)start.NodeIndex];
        Game.AssertNotNull(originNode);
        originNode.CurrentMovementPoints = ((pathfindingContext.CurrentMovementPoints > 0f) ? pathfindingContext.CurrentMovementPoints : pathfindingContext.MaximumMovementPoints);
        originNode.Dist = (0f);
        originNode.Previous = (null);
        originNode.Method = (PathfindingTransitionMethod.None);
        originNode.PathfindingRequestId = (pathfindingRequestId);
        originNode.Score = (originNode.Dist);
        originNode.State = (Node.NodeEvaluationState.Open);
        openSet.Add(originNode);
        GalaxyPath galaxyPath = null;
        while (openSet.Count > 0) {
            Node expandedNode = openSet.Remove();
            if (expandedNode.State == Node.NodeEvaluationState.Close) {
                continue;
            }

            expandedNode.State = Node.NodeEvaluationState.Close;
            // With start equal to goal, the default predicate fires on the origin, and
            // BuildWorldPath then returns null for a one-node path.
            if (stopPredicate(start, goal, pathfindingContext, expandedNode.Position, settings)) {
                // The path is rebuilt from originNode, the start node, through the Previous links.
                galaxyPath = BuildWorldPath(originNode, expandedNode, settings, pathfindingData);
                break;
            }
            // Expansion matches CanFindValidDestination apart from the validate filter and the
            // node cost added to each hop.
            pathfindingContext.CurrentMovementPoints = expandedNode.CurrentMovementPoints;
            bool isCurrentNodeDockable = pathfindingService.IsNodeDockable(pathfindingContext, expandedNode.Position, settings);
            float costSinceLastDock = 0f;
            if (!isCurrentNodeDockable && expandedNode.Previous != null) 
            {
                Node backtrackNode = expandedNode;
                for (Node backtrackPrevious = expandedNode.Previous; backtrackNode != null && backtrackPrevious != null && !pathfindingService.IsNodeDockable(pathfindingContext, backtrackNode.Position, settings); backtrackPrevious = backtrackNode.Previous) {
                    PathfindingTransitionCost backHopCost = pathfindingService.GetTransitionCost(pathfindingContext, backtrackPrevious.Position, backtrackNode.Position, settings);
                    costSinceLastDock += backHopCost.Cost;
                    backtrackNode = backtrackPrevious;
                }
            }
            float movementPointsBeforeHop = expandedNode.CurrentMovementPoints;
            for (int j = 0; j < astar.Length; j++) {
                Node neighbourNode = astar[j];
                if (neighbourNode.Position == expandedNode.Position || (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close))
                {
                    continue;
                }

                // Neighbours are validated against the caller's pathfindingData rather than the
                // shared context, so the predicate does not see the points held at this node.
                if (!validatePredicate(start, pathfindingData, neighbourNode.Position, settings))
                {
                    continue;
                }

                PathfindingTransitionCost neighbourHopCost = pathfindingService.GetTransitionCost(pathfindingContext, expandedNode.Position, neighbourNode.Position, settings);
                float cost = neighbourHopCost.Cost;
                // The extra weight becomes part of cost itself, so it also lowers the arrival
                // points and counts toward the penalty test. A predicate returning positive
                // infinity rules the node out.
                cost += NodeCostPredicate(start, pathfindingData, neighbourNode.Position, settings);
                if (float.IsPositiveInfinity(cost))
                {
                    continue;
                }
                float hopWeight = cost;
                bool isNeighbourDockable = pathfindingService.IsNodeDockable(pathfindingContext, neighbourNode.Position, settings);
                if (!isNeighbourDockable && pathfindingContext.CurrentMovementPoints <= hopWeight) {
                    hopWeight += pathfindingContext.CurrentMovementPoints;
                    movementPointsBeforeHop = pathfindingContext.MaximumMovementPoints;
                }

                if (!isCurrentNodeDockable && pathfindingContext.MaximumMovementPoints <= costSinceLastDock)
                {
                    continue;
                }

                if (neighbourNode.PathfindingRequestId < pathfindingRequestId) {
                    neighbourNode.Previous = null;
                    neighbourNode.Method = PathfindingTransitionMethod.None;
                    neighbourNode.Dist = float.PositiveInfinity;
                    neighbourNode.Score = float.PositiveInfinity;
                    neighbourNode.PathfindingRequestId = byte.MaxValue;
                    neighbourNode.State = Node.NodeEvaluationState.None;
                }

                float newDist = expandedNode.Dist + hopWeight;
                float newScore = expandedNode.Score + hopWeight;
                if (neighbourNode.State == Node.NodeEvaluationState.Open && newScore >= neighbourNode.Score)
                {
                    continue;
                }

                bool wasOpen = neighbourNode.State == Node.NodeEvaluationState.Open;
                neighbourNode.State = Node.NodeEvaluationState.Open;
                neighbourNode.Previous = expandedNode;
                neighbourNode.Method = neighbourHopCost.Method;
                neighbourNode.Dist = newDist;
                neighbourNode.Score = newScore;
                neighbourNode.CurrentMovementPoints = movementPointsBeforeHop - cost;
                if (neighbourHopCost.RefillMovementOnArrival)
                {
                    float refillRefund;
                    if (neighbourNode.CurrentMovementPoints < 0f) {
                        refillRefund = (0f - neighbourNode.CurrentMovementPoints) % pathfindingContext.MaximumMovementPoints;
                    } else {
                        refillRefund = pathfindingContext.MaximumMovementPoints - neighbourNode.CurrentMovementPoints;
                    }

                    neighbourNode.Score -= refillRefund;
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }
                else if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable) {
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }

                neighbourNode.PathfindingRequestId = pathfindingRequestId;
                if (wasOpen)
                {
                    openSet.AddOnce(neighbourNode);
                }
                else
                {
                    openSet.Add(neighbourNode);
                }
            }
        }

        // Null unless the stop predicate fired and BuildWorldPath found an unbroken chain.
        return galaxyPath;
    }

    /// <summary>
    /// Answers whether the stop predicate, by default the goal test, accepts some reachable node.
    /// No validate predicate is used, and a node opened once in this request is never re-weighed,
    /// so the first route found to each node stands. The costs only steer the order of expansion.
    /// </summary>
    public bool CanFindValidPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
    {
        Game.AssertNotNull(this.initialized);
        Game.AssertNotNull(this.astar);
        if (pathfindingData == null) {
            throw new ArgumentNullException("pathfindingData");
        }

        Game.AssertNotNull(pathfindingContext);
        pathfindingContext.Copy(pathfindingData);
        StopPredicate stopPredicate = DefaultStopPredicate;
        if (settings.StopPredicate != null) {
            stopPredicate = settings.StopPredicate;
        }

        if (pathfindingRequestId + 1 < 255) {
            pathfindingRequestId = (byte)(pathfindingRequestId + 1);
        } else {
            pathfindingRequestId = 0;
            for (short i = 0; i < astar.Length; i++) {
                Node node = astar[i];
                node.Dist = float.PositiveInfinity;
                node.Score = float.PositiveInfinity;
                node.Previous = null;
                node.Method = PathfindingTransitionMethod.None;
                node.PathfindingRequestId = byte.MaxValue;
            }
        }

        Game.AssertNotNull(openSet);
        openSet.Clear();
        Node originNode = astar[(int)start.NodeIndex];
        Game.AssertNotNull(originNode);
        originNode.CurrentMovementPoints = ((pathfindingContext.CurrentMovementPoints > 0f) ? pathfindingContext.CurrentMovementPoints : pathfindingContext.MaximumMovementPoints);
        originNode.Dist = (0f);
        originNode.Previous = (null);
        originNode.Method = (PathfindingTransitionMethod.None);
        originNode.PathfindingRequestId = (pathfindingRequestId);
        originNode.Score = (originNode.Dist);
        originNode.State = (Node.NodeEvaluationState.Open);
        openSet.Add(originNode);
        while (openSet.Count > 0) {
            Node expandedNode = openSet.Remove();
            if (expandedNode.State == Node.NodeEvaluationState.Close)
            {
                continue;
            }

            expandedNode.State = Node.NodeEvaluationState.Close;
            if (stopPredicate(start, goal, pathfindingContext, expandedNode.Position, settings))
            {
                // Returns true at once when start is the goal under the default predicate.
                return true;
            }

            // Expansion mirrors CanFindValidDestination except for the extra neighbour skip.
            pathfindingContext.CurrentMovementPoints = expandedNode.CurrentMovementPoints;
            bool isCurrentNodeDockable = pathfindingService.IsNodeDockable(pathfindingContext, expandedNode.Position, settings);
            float costSinceLastDock = 0f;
            if (!isCurrentNodeDockable && expandedNode.Previous != null) {
                Node backtrackNode = expandedNode;
                for (Node backtrackPrevious = expandedNode.Previous; backtrackNode != null && backtrackPrevious != null && !pathfindingService.IsNodeDockable(pathfindingContext, backtrackNode.Position, settings); backtrackPrevious = backtrackNode.Previous) {
                    PathfindingTransitionCost backHopCost = pathfindingService.GetTransitionCost(pathfindingContext, backtrackPrevious.Position, backtrackNode.Position, settings);
                    costSinceLastDock += backHopCost.Cost;
                    backtrackNode = backtrackPrevious;
                }
            }

            float movementPointsBeforeHop = expandedNode.CurrentMovementPoints;
            for (int j = 0; j < astar.Length; j++) {
                Node neighbourNode = astar[j];
                // Unlike the other searches, the third test also skips nodes already open in this
                // request.
                if (neighbourNode.Position == expandedNode.Position || (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Close) || (neighbourNode.PathfindingRequestId == pathfindingRequestId && neighbourNode.State == Node.NodeEvaluationState.Open))
                {
                    continue;
                }

                PathfindingTransitionCost neighbourHopCost = pathfindingService.GetTransitionCost(pathfindingContext, expandedNode.Position, neighbourNode.Position, settings);
                float cost = neighbourHopCost.Cost;
                if (float.IsPositiveInfinity(cost))
                {
                    continue;
                }

                float hopWeight = cost;
                bool isNeighbourDockable = pathfindingService.IsNodeDockable(pathfindingContext, neighbourNode.Position, settings);
                if (!isNeighbourDockable && pathfindingContext.CurrentMovementPoints <= hopWeight) {
                    hopWeight += pathfindingContext.CurrentMovementPoints;
                    movementPointsBeforeHop = pathfindingContext.MaximumMovementPoints;
                }

                if (!isCurrentNodeDockable && pathfindingContext.MaximumMovementPoints <= costSinceLastDock)
                {
                    continue;
                }

                if (neighbourNode.PathfindingRequestId < pathfindingRequestId) {
                    neighbourNode.Previous = null;
                    neighbourNode.Method = PathfindingTransitionMethod.None;
                    neighbourNode.Dist = float.PositiveInfinity;
                    neighbourNode.Score = float.PositiveInfinity;
                    neighbourNode.PathfindingRequestId = byte.MaxValue;
                    neighbourNode.State = Node.NodeEvaluationState.None;
                }

                float newDist = expandedNode.Dist + hopWeight;
                float newScore = expandedNode.Score + hopWeight;
                if (neighbourNode.State == Node.NodeEvaluationState.Open && newScore >= neighbourNode.Score)
                {
                    continue;
                }

                bool wasOpen = neighbourNode.State == Node.NodeEvaluationState.Open;
                neighbourNode.State = Node.NodeEvaluationState.Open;
                neighbourNode.Previous = expandedNode;
                neighbourNode.Method = neighbourHopCost.Method;
                neighbourNode.Dist = newDist;
                neighbourNode.Score = newScore;
                neighbourNode.CurrentMovementPoints = movementPointsBeforeHop - cost;
                if (neighbourHopCost.RefillMovementOnArrival)
                {
                    float refillRefund;
                    if (neighbourNode.CurrentMovementPoints < 0f) {
                        refillRefund = (0f - neighbourNode.CurrentMovementPoints) % pathfindingContext.MaximumMovementPoints;
                    } else {
                        refillRefund = pathfindingContext.MaximumMovementPoints - neighbourNode.CurrentMovementPoints;
                    }

                    neighbourNode.Score -= refillRefund;
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }
                else if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable) {
                    neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                }

                neighbourNode.PathfindingRequestId = pathfindingRequestId;
                if (wasOpen)
                {
                    openSet.AddOnce(neighbourNode);
                }
                else
                {
                    openSet.Add(neighbourNode);
                }
            }
        }
        // The heap emptied without the stop predicate accepting any node.
        return false;
    }

    /// <summary>
    /// Walks Previous from goalNode back to startNode, inserting each position at the front so the
    /// list ends up ordered from start to goal. It sets usesPortals if any hop on the way was made
    /// by portal. It returns null when the chain ends before reaching startNode, or when the path
    /// holds fewer than two positions, as when start and goal coincide.
    /// </summary>
    private GalaxyPath BuildWorldPath(Node startNode, Node goalNode, PathfindingRequestSettings settings, PathfindingData data)
    {
        Game.AssertNotNull(pathBuildingCache);
        pathBuildingCache.Clear();
        pathBuildingCache.Insert(0, goalNode.Position);
        bool usesPortals = false;
        Node node = goalNode;
        while (node != startNode) {
            // Method describes the hop into a node, so the goal's own method counts and
            // startNode's is never checked.
            if (node.Method == PathfindingTransitionMethod.Portal)
            {
                usesPortals = true;
            }

            if (node.Previous != null)
            {
                node = node.Previous;
                pathBuildingCache.Insert(0, node.Position);
                continue;
            }

            // A null Previous before startNode means the chain does not lead back to the start.
            return null;
        }

        if (pathBuildingCache.Count >= 2)
        {
            // The cost passed on is goalNode.Dist, which includes run-dry penalties but no refill
            // refunds.
            return new GalaxyPath(pathBuildingCache.ToArray(), goalNode.Dist, settings, data, usesPortals);
        }

        return null;
    }

    /// <summary>
    /// Returns the Dist of the first expanded node the stop predicate accepts, or positive infinity
    /// when none is reached, and 0 when the origin itself is accepted. Neighbours are filtered by
    /// the validate predicate as in FindPath, but no node cost is added.
    /// </summary>
    public float FindPathCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
    {
        Game.AssertNotNull(this.initialized);
        Game.AssertNotNull(this.astar);
        if (pathfindingData == null) {
            throw new ArgumentNullException("pathfindingData");
        }

        Game.AssertNotNull(pathfindingContext);
        pathfindingContext.Copy(pathfindingData);
        StopPredicate stopPredicate = DefaultStopPredicate;
        if (settings.StopPredicate != null) {
            stopPredicate = settings.StopPredicate;
        }

        ValidatePredicate validatePredicate = DefaultValidatePredicate;
        if (settings.ValidatePredicate != null) {
            validatePredicate = settings.ValidatePredicate;
        }

        if (pathfindingRequestId + 1 < 255) {
            pathfindingRequestId = (byte)(pathfindingRequestId + 1);
        } else {
            pathfindingRequestId = 0;
            for (short i = 0; i < astar.Length; i++) {
                Node node = astar[i];
                node.Dist = float.PositiveInfinity;
                node.Score = float.PositiveInfinity;
                node.Previous = null;
                node.Method = PathfindingTransitionMethod.None;
                node.PathfindingRequestId = byte.MaxValue;
            }
        }

        Game.AssertNotNull(openSet);
        openSet.Clear();
        Node originNode = astar[(int)start.NodeIndex];
        Game.AssertNotNull(originNode);
        originNode.CurrentMovementPoints = ((pathfindingContext.CurrentMovementPoints > 0f) ? pathfindingContext.CurrentMovementPoints : pathfindingContext.MaximumMovementPoints);
        originNode.Dist = (0f);
        originNode.Previous = (null);
        originNode.Method = (PathfindingTransitionMethod.None);
        originNode.PathfindingRequestId = (pathfindingRequestId);
        originNode.Score = (originNode.Dist);
        originNode.State = (Node.NodeEvaluationState.Open);
        openSet.Add(originNode);
        float result = float.PositiveInfinity;
        while (openSet.Count > 0) {
            Node expandedNode = openSet.Remove();
            if (expandedNode.State == Node.NodeEvaluationState.Close)
            {
                continue;
            }

            expandedNode.State = Node.NodeEvaluationState.Close;
            if (stopPredicate(start, goal, pathfindingContext, expandedNode.Position, settings))
            {
                // Dist, not Score, is returned, so refill refunds never lower the reported cost.
                result = expandedNode.Dist;
                break;
            }

            pathfindingContext.CurrentMovementPoints = expandedNode.CurrentMovementPoints;
            bool isCurrentNodeDockable = pathfindingService.IsNodeDockable(pathfindingContext, expandedNode.Position, settings);
            float costSinceLastDock = 0f;
            if (!isCurrentNodeDockable && expandedNode.Previous != null) {
                Node backtrackNode = expandedNode;
                for (Node backtrackPrevious = expandedNode.Previous; backtrackNode != null && backtrackPrevious != null && !pathfindingService.IsNodeDockable(pathfindingContext, backtrackNode.Position, settings); backtrackPrevious = backtrackNode.Previous) {
                    PathfindingTransitionCost backHopCost = pathfindingService.GetTransitionCost(pathfindingContext, backtrackPrevious.Position, backtrackNode.Position, settings);
                    costSinceLastDock += backHopCost.Cost;
                    backtrackNode = backtrackPrevious;
                }
            }

            float movementPointsBeforeHop = expandedNode.CurrentMovementPoints;
            for (int j = 0; j < astar.Length; j++) {
                Node neighbourNode = astar[j];
                // The three skip tests are folded into one condition here. Validation uses the
                // caller's pathfindingData, not the shared context.
                if (neighbourNode.Position != expandedNode.Position && (neighbourNode.PathfindingRequestId != pathfindingRequestId || neighbourNode.State != Node.NodeEvaluationState.Close) && validatePredicate(start, pathfindingData, neighbourNode.Position, settings)) {
                    PathfindingTransitionCost neighbourHopCost = pathfindingService.GetTransitionCost(pathfindingContext, expandedNode.Position, neighbourNode.Position, settings);
                    float cost = neighbourHopCost.Cost;
                    if (float.IsPositiveInfinity(cost))
                    {
                        continue;
                    }

                    float hopWeight = cost;
                    bool isNeighbourDockable = pathfindingService.IsNodeDockable(pathfindingContext, neighbourNode.Position, settings);
                    if (!isNeighbourDockable && pathfindingContext.CurrentMovementPoints <= hopWeight) {
                        hopWeight += pathfindingContext.CurrentMovementPoints;
                        movementPointsBeforeHop = pathfindingContext.MaximumMovementPoints;
                    }

                    if (!isCurrentNodeDockable && pathfindingContext.MaximumMovementPoints <= costSinceLastDock)
                    {
                        continue;
                    }

                    if (neighbourNode.PathfindingRequestId < pathfindingRequestId) {
                        neighbourNode.Previous = null;
                        neighbourNode.Method = PathfindingTransitionMethod.None;
                        neighbourNode.Dist = float.PositiveInfinity;
                        neighbourNode.Score = float.PositiveInfinity;
                        neighbourNode.PathfindingRequestId = byte.MaxValue;
                        neighbourNode.State = Node.NodeEvaluationState.None;
                    }

                    float newDist = expandedNode.Dist + hopWeight;
                    float newScore = expandedNode.Score + hopWeight;
                    if (neighbourNode.State == Node.NodeEvaluationState.Open && newScore >= neighbourNode.Score)
                    {
                        continue;
                    }

                    bool wasOpen = neighbourNode.State == Node.NodeEvaluationState.Open;
                    neighbourNode.State = Node.NodeEvaluationState.Open;
                    neighbourNode.Previous = expandedNode;
                    neighbourNode.Method = neighbourHopCost.Method;
                    neighbourNode.Dist = newDist;
                    neighbourNode.Score = newScore;
                    neighbourNode.CurrentMovementPoints = movementPointsBeforeHop - cost;
                    if (neighbourHopCost.RefillMovementOnArrival)
                    {
                        float refillRefund;
                        if (neighbourNode.CurrentMovementPoints < 0f) {
                            refillRefund = (0f - neighbourNode.CurrentMovementPoints) % pathfindingContext.MaximumMovementPoints;
                        } else {
                            refillRefund = pathfindingContext.MaximumMovementPoints - neighbourNode.CurrentMovementPoints;
                        }

                        neighbourNode.Score -= refillRefund;
                        neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                    }
                    else if (neighbourNode.CurrentMovementPoints <= 0f && isNeighbourDockable) {
                        neighbourNode.CurrentMovementPoints = pathfindingContext.MaximumMovementPoints;
                    }

                    neighbourNode.PathfindingRequestId = pathfindingRequestId;
                    // A node already in the heap is re-sorted in place rather than added twice.
                    if (wasOpen)
                    {
                        openSet.AddOnce(neighbourNode);
                    }
                    else
                    {
                        openSet.Add(neighbourNode);
                    }
                }
            }
        }

        // Stays positive infinity if the heap empties first, so callers can test the result with
        // float.IsPositiveInfinity.
        return result;
    }

    /// <summary>
    /// Matches by NodeIndex alone and ignores the other parameters.
    /// </summary>
    public bool DefaultStopPredicate(NodePosition start, NodePosition goal, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
    {
        return evaluatedPosition.NodeIndex == goal.NodeIndex;
    }

    /// <summary>
    /// Accepts every position. In CanFindValidDestination this makes the origin qualify straight
    /// away.
    /// </summary>
    public bool DefaultValidatePredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
    {
        return true;
    }

    /// <summary>
    /// Adds no extra weight, leaving FindPath's hop costs as the service gives them.
    /// </summary>
    public float DefaultNodeCostPredicate(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
    {
        return 0f;
    }

    /// <summary>
    /// Builds one Node per galaxy node, with NodePosition(i) at index i so that NodeIndex doubles
    /// as the array index. It must run before any search. The loop counter is a short, so the node
    /// count has to stay within a short's range.
    /// </summary>
    public void Initialize(Galaxy galaxy, IPathfindingService pathfindingService)
    {
        this.pathfindingService = pathfindingService;
        this.astar = new Node[galaxy.GameNodes.Length];
        for (short i = 0; i < galaxy.GameNodes.Length; i++) {
            this.astar[i] = new Node(new NodePosition(i));
        }

        this.initialized = true;
    }

    /// <summary>
    /// Breaks the Previous links, drops the grid and the service, and empties the heap. Initialize
    /// must run again before the next search, since the searches index astar directly.
    /// </summary>
    public void Release()
    {
        // Guards a second Release, or one that comes before Initialize.
        if (this.astar != null) {
            for (int i = 0; i < this.astar.Length; i++) {
                this.astar[i].Release();
            }

            this.astar = null;
        }
        openSet.Clear();
        this.pathfindingService = null;
    }
}
