/*
 * Provides the galaxy pathfinding service: it prices single steps between nodes, validates stored
 * paths and forwards search requests to one shared PathfindingAStar instance. BindServices creates
 * the A* object and registers the service. OnGalaxyLoaded then stores the galaxy and the
 * colonized-system repository, initializes A* and sets isReady; until then, search requests only
 * log and return null, false or infinity. Each A* call runs while holding the padlock monitor, so
 * concurrent callers take turns on the single search instance. GetTransitionCost filters a step by
 * locks, exploration, visibility, borders and citadels, then picks the cheapest allowed movement
 * method.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public class PathfindingManager : GameAncillary, IPathfindingService, IService {
    /// <summary>
    /// Returned for any blocked step: infinite cost, no method and no refill.
    /// </summary>
    private static readonly PathfindingTransitionCost InfiniteTransitionCost;

    private IPositioningService positioningService;

    private Galaxy galaxy;

    private bool isReady;

    private PathfindingAStar pathfindingAStar;

    private float friendlyRootLaneCostMultiplier;

    private float hostileRootLaneCostMultiplier;

    private IColonizedStarSystemRepositoryService colonizedStarSystemRepository;

    /// <summary>
    /// Scratch data reused by IsGalaxyPathValid across calls, so walking a path never changes the
    /// GalaxyPath's own Data.
    /// </summary>
    private PathfindingData isGalaxyPathValidPathfindingDataCache;

    /// <summary>
    /// Held for the whole of each A* call in every search entry point.
    /// </summary>
    private object padlock;

	static PathfindingManager()
	{
        PathfindingManager.InfiniteTransitionCost = new PathfindingTransitionCost(float.PositiveInfinity, PathfindingTransitionMethod.None, false);
    }

    public PathfindingManager() : base()
    {
        this.isGalaxyPathValidPathfindingDataCache = new PathfindingData();
        this.padlock = new object();
    }

    /// <summary>
    /// Builds fresh data from the provider and defers to the PathfindingData overload.
    /// </summary>
    public PathfindingTransitionCost GetTransitionCost(IPathfindingDataProvider pathfindingContextProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings) {
        return this.GetTransitionCost(pathfindingContextProvider.GeneratePathfindingData(), start, goal, settings);
    }

	/// <summary>
	/// Replays the path step by step as a mover would: each next node must be passable, each step
	/// must have a finite cost, and movement points drain along the way. Throws on a null path or
	/// on one with no positions.
	/// </summary>
	public bool IsGalaxyPathValid(GalaxyPath galaxyPath)
	{
		bool result;
        if (galaxyPath == null)
        {
            throw new ArgumentNullException("galaxyPath");
        }
        if (galaxyPath.PathPositions == null || (int)galaxyPath.PathPositions.Length == 0)
        {
            throw new Cyrotor.Diagnostics.Exception("Invalid galaxy path.");
        }
        Game.AssertNotNull(this.isGalaxyPathValidPathfindingDataCache);
        this.isGalaxyPathValidPathfindingDataCache.Copy(galaxyPath.Data);
        // A one-node path has no step to price, so that node's passability alone decides the
        // result.
        if ((int)galaxyPath.PathPositions.Length == 1)
        {
            result = this.IsNodePassable(this.isGalaxyPathValidPathfindingDataCache, galaxyPath.PathPositions[0], galaxyPath.Settings);
        }
        else
        {
            int pathIndex = 0;
            while (pathIndex < (int)galaxyPath.PathPositions.Length - 1)
            {
                NodePosition pathPosition = galaxyPath.PathPositions[pathIndex];
                NodePosition nodePosition = galaxyPath.PathPositions[pathIndex + 1];
                // Only the destination of each step is checked here; a locked start still fails,
                // because GetTransitionCost returns infinity for it.
                if (!this.IsNodePassable(this.isGalaxyPathValidPathfindingDataCache, nodePosition, galaxyPath.Settings))
                {
                    return false;
                }
                else
                {
                    PathfindingTransitionCost transitionCost = this.GetTransitionCost(this.isGalaxyPathValidPathfindingDataCache, pathPosition, nodePosition, galaxyPath.Settings);
                    float stepCost = transitionCost.Cost;
                    if (float.IsPositiveInfinity(stepCost))
                    {
                        return false;
                    }
                    else
                    {
                        // Simulates turn boundaries. For example, with Current 3 and Max 5, steps
                        // costing 2 and then 2 give 1, then -1, which resets to 5. Later step
                        // costs depend on these points, because portal and wormhole costs read
                        // CurrentMovementPoints.
                        this.isGalaxyPathValidPathfindingDataCache.CurrentMovementPoints = this.isGalaxyPathValidPathfindingDataCache.CurrentMovementPoints - stepCost;
                        if (this.isGalaxyPathValidPathfindingDataCache.CurrentMovementPoints <= 0f)
                        {
                            this.isGalaxyPathValidPathfindingDataCache.CurrentMovementPoints = this.isGalaxyPathValidPathfindingDataCache.MaximumMovementPoints;
                        }
                        pathIndex++;
                    }
                }
            }
            result = true;
        }
		return result;
	}

	public bool IsNodeDockable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		return true;
	}

	public bool IsNodeDockable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		bool result;
        if (pathfindingContextProvider == null)
        {
            throw new ArgumentNullException("pathfindingContextProvider");
        }
        result = this.IsNodeDockable(pathfindingContextProvider.GeneratePathfindingData(), nodePosition, settings);
		return result;
	}

	public bool IsNodePassable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		// A position with no game node counts as passable; only a locked node blocks.
		GameNode gameNode = this.galaxy.GetGameNode(nodePosition);
        return gameNode == null || !(gameNode.IsLocked);
	}

	public bool IsNodePassable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		bool result;
        if (pathfindingContextProvider == null)
        {
            throw new ArgumentNullException("pathfindingContextProvider");
        }
        result = this.IsNodePassable(pathfindingContextProvider.GeneratePathfindingData(), nodePosition, settings);
		return result;
	}

	public bool IsNodePassableAndDockable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		bool result;
        if( !this.IsNodePassable(pathfindingData, nodePosition, settings)
            || !this.IsNodeDockable(pathfindingData, nodePosition, settings) )
        {
            result = false;
        }
        else
        {
            result = true;
        }
		return result;
	}

	public bool IsNodePassableAndDockable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings)
	{
		bool result;
        if (pathfindingContextProvider == null)
        {
            throw new ArgumentNullException("pathfindingContextProvider");
        }
        result = this.IsNodePassableAndDockable(pathfindingContextProvider.GeneratePathfindingData(), nodePosition, settings);
		return result;
	}

	/// <summary>
	/// Prices one step from start to goal for the mover described by pathfindingData. Returns
	/// InfiniteTransitionCost when either node is locked or a rule forbids the step; otherwise
	/// returns the cheapest allowed method, its cost, and whether the goal refills movement points.
	/// Both positions must resolve to game nodes, because the lock checks read them directly.
	/// </summary>
	public PathfindingTransitionCost GetTransitionCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		Game.AssertNotNull(galaxy);
        GameNode startNode = this.galaxy.GetGameNode(start);
        PathfindingTransitionCost result;
        if (startNode.IsLocked)
        {
            result = PathfindingManager.InfiniteTransitionCost;
        }
        else
        {
            GameNode goalNode = this.galaxy.GetGameNode(goal);
            if (goalNode.IsLocked)
            {
                result = PathfindingManager.InfiniteTransitionCost;
            }
            else
            {
                // Looks among the start node's links for one that touches goal. It stays null when
                // the two nodes are not directly linked, which later rules out warp and wormhole.
                Link link = null;
                Game.AssertNotNull(startNode);
                for (int i = 0; i < startNode.Links.Count; i++)
                {
                    Link candidateLink = startNode.Links[i];
                    Game.AssertNotNull(candidateLink);
                    if (candidateLink.ExtremityNode1.NodePosition == goal || candidateLink.ExtremityNode2.NodePosition == goal)
                    {
                        link = candidateLink;
                        break;
                    }
                }
                // Free movement is assumed allowed until a rule removes it; the portal, warp and
                // wormhole bits are added below.
                PathfindingTransitionMethod pathfindingTransitionMethod = PathfindingTransitionMethod.FreeMovement;
                // The leg already recorded in PreviousNode/NextNode bypasses every vision,
                // visibility, portal, border and citadel rule, so that leg keeps its price even if
                // those conditions change. No portal bit is added for it either.
                if (start != pathfindingData.PreviousNode || goal != pathfindingData.NextNode)
                {
                    if ((settings.Flags & PathfindingFlags.IgnoreVision) != PathfindingFlags.IgnoreVision)
                    {
                        // An unexplored start node blocks everything. A negative index counts as
                        // revealed, as below.
                        if (pathfindingData.EmpireIndex >= 0 && (byte)startNode.Exploration[pathfindingData.EmpireIndex] == 0)
                        {
                            return PathfindingManager.InfiniteTransitionCost;
                        }

                        // An unexplored link is treated as absent. The step then needs an explored
                        // goal and cannot use warp or wormhole.
                        if (link != null)
                        {
                            EntityExploration.State linkExploration = (pathfindingData.EmpireIndex >= 0 ?
                                (EntityExploration.State)link.Exploration[pathfindingData.EmpireIndex] :
                                EntityExploration.State.Revealed);
                            if ((byte)linkExploration == 0)
                            {
                                link = null;
                            }
                        }
                        if (link == null)
                        {
                            EntityExploration.State goalExploration = (pathfindingData.EmpireIndex >= 0 ?
                                (EntityExploration.State)goalNode.Exploration[pathfindingData.EmpireIndex] :
                                EntityExploration.State.Revealed);
                            if ((byte)goalExploration == 0)
                            {
                                return PathfindingManager.InfiniteTransitionCost;
                            }
                        }
                    }

                    if ((settings.Flags & PathfindingFlags.IgnoreInvisibleNodes) != PathfindingFlags.IgnoreInvisibleNodes)
                    {
                        if (startNode.Visibility.IsInvisible(pathfindingData.EmpireIndex))
                        {
                            return PathfindingManager.InfiniteTransitionCost;
                        }
                        if (goalNode.Visibility.IsInvisible(pathfindingData.EmpireIndex))
                        {
                            return PathfindingManager.InfiniteTransitionCost;
                        }
                    }
                    // The portal, border and citadel rules run only for an index inside
                    // Game.Empires.
                    if (-1 < pathfindingData.EmpireIndex && pathfindingData.EmpireIndex < (int)this.Game.Empires.Length)
                    {
                        Empire empire = this.Game.Empires[pathfindingData.EmpireIndex];
                        // Adds Portal only if the empire may use portals, the request neither
                        // forbids portals nor asks for free movement only, and CanUseSystemPortals
                        // accepts this start/goal pair.
                        if (!empire.CannotUsePortals && (settings.Flags & PathfindingFlags.NoPortals) != PathfindingFlags.NoPortals && (settings.Flags & PathfindingFlags.FreeMovementOnly) != PathfindingFlags.FreeMovementOnly && this.colonizedStarSystemRepository.CanUseSystemPortals(empire, startNode.NodePosition, goalNode.NodePosition))
                        {
                            pathfindingTransitionMethod |= PathfindingTransitionMethod.Portal;
                        }
                        if ((settings.Flags & PathfindingFlags.IgnoreCloseBorder) != PathfindingFlags.IgnoreCloseBorder)
                        {
                            // Set to the owner's index when the repository holds a colonized
                            // system at goal for this empire. If that owner is this empire, the
                            // goal-side closed-border rule below does not apply.
                            ColonizedStarSystem colonizedStarSystem = null;
                            int ownSystemEmpireIndex = -1;
                            if (this.colonizedStarSystemRepository.TryGetValue(pathfindingData.EmpireIndex, goal, out colonizedStarSystem) && colonizedStarSystem.Empire != null)
                            {
                                ownSystemEmpireIndex = colonizedStarSystem.Empire.Index;
                            }
                            // Goal-side closed border. The rule applies when the goal is
                            // influenced by another empire, that empire has not granted
                            // OpenBorders and is not in IgnoredClosedBorderBits, the goal's
                            // exploration state is at least 2, and the goal is not this empire's
                            // own colony. Only a portal may then cross, so the method narrows to
                            // Portal alone; otherwise the step is infinite.
                            if ((byte)goalNode.Exploration[pathfindingData.EmpireIndex] >= 2 && goalNode.SystemWhichInfluences != null && goalNode.SystemWhichInfluences.Empire.Index != pathfindingData.EmpireIndex && ownSystemEmpireIndex != pathfindingData.EmpireIndex && !DepartmentOfForeignAffairs.HasDiplomaticAbility(goalNode.SystemWhichInfluences.Empire, empire, DiplomaticAbilityDefinition.Names.OpenBorders) && (settings.IgnoredClosedBorderBits & goalNode.SystemWhichInfluences.Empire.Bits) == (long)0)
                            {
                                if ((pathfindingTransitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
                                {
                                    pathfindingTransitionMethod = PathfindingTransitionMethod.Portal;
                                }
                                else
                                {
                                    return PathfindingManager.InfiniteTransitionCost;
                                }
                            }
                            // Start-side closed border. Leaving a start influenced by another
                            // empire follows the same rule, but it applies while the goal's
                            // exploration state is below 4 and has no own-colony exemption.
                            if ((byte)goalNode.Exploration[pathfindingData.EmpireIndex] < 4 && startNode.SystemWhichInfluences != null && startNode.SystemWhichInfluences.Empire.Index != pathfindingData.EmpireIndex && !DepartmentOfForeignAffairs.HasDiplomaticAbility(startNode.SystemWhichInfluences.Empire, empire, DiplomaticAbilityDefinition.Names.OpenBorders) && (settings.IgnoredClosedBorderBits & startNode.SystemWhichInfluences.Empire.Bits) == (long)0)
                            {
                                if ((pathfindingTransitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
                                {
                                    pathfindingTransitionMethod = PathfindingTransitionMethod.Portal;
                                }
                                else
                                {
                                    return PathfindingManager.InfiniteTransitionCost;
                                }
                            }
                        }
                        // A goal with at least one link, held by a foreign citadel whose owner has
                        // CitadelsBlockFreeMove toward this empire, forbids free movement.
                        // Free-movement-only requests fail outright; other requests lose the
                        // FreeMovement bit and must use another method.
                        if ((settings.Flags & PathfindingFlags.IgnoreCitadels) != PathfindingFlags.IgnoreCitadels && (int)goalNode.Links.Count >= 1 && goalNode.CitadelEmpire != null && goalNode.CitadelEmpire.Index != pathfindingData.EmpireIndex && DepartmentOfForeignAffairs.HasDiplomaticAbility(goalNode.CitadelEmpire, empire, DiplomaticAbilityDefinition.Names.CitadelsBlockFreeMove))
                        {
                            if ((settings.Flags & PathfindingFlags.FreeMovementOnly) == PathfindingFlags.FreeMovementOnly)
                            {
                                return PathfindingManager.InfiniteTransitionCost;
                            }
                            if ((pathfindingTransitionMethod & PathfindingTransitionMethod.FreeMovement) == PathfindingTransitionMethod.FreeMovement)
                            {
                                pathfindingTransitionMethod = pathfindingTransitionMethod & ~PathfindingTransitionMethod.FreeMovement;
                            }
                        }
                    }
                }
                // Parsed as (method is not exactly Portal and the request is not FreeMovementOnly)
                // or (free speed is at most epsilon). So a mover with no free speed may still use
                // lanes under FreeMovementOnly. The type of the found link adds Warp or Wormhole;
                // with no link, nothing is added.
                if (pathfindingTransitionMethod != PathfindingTransitionMethod.Portal && (settings.Flags & PathfindingFlags.FreeMovementOnly) != PathfindingFlags.FreeMovementOnly || pathfindingData.FreeMovementSpeed <= float.Epsilon)
                {
                    if (link is WarpLink)
                    {
                        pathfindingTransitionMethod |= PathfindingTransitionMethod.Warp;
                    }
                    else if (link is WormholeLink)
                    {
                        pathfindingTransitionMethod |= PathfindingTransitionMethod.Wormhole;
                    }
                }
                // Straight-line distance between the two galaxy positions; the speed-based costs
                // divide it.
                Segment segment = new Segment(startNode.GalaxyPosition, goalNode.GalaxyPosition);
                float segmentLength = segment.Length;
                float moveCost = float.PositiveInfinity;
                PathfindingTransitionMethod chosenMethod = PathfindingTransitionMethod.None;

                // With IgnoreMovementSpeed, the cost is plain distance and the first allowed
                // method wins, in the order Portal, Wormhole, FreeMovement, Warp. For example, a
                // length of 12 with PortalMaximumCost 5 gives cost 5 by portal.
                if ((settings.Flags & PathfindingFlags.IgnoreMovementSpeed) == PathfindingFlags.IgnoreMovementSpeed)
                {
                    if ((pathfindingTransitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
                    {
                        moveCost = segmentLength;
                        if (0f < pathfindingData.PortalMaximumCost && pathfindingData.PortalMaximumCost < moveCost)
                        {
                            moveCost = pathfindingData.PortalMaximumCost;
                        }
                        chosenMethod = PathfindingTransitionMethod.Portal;
                    }
                    else if (float.Epsilon < pathfindingData.WormholeSpeed && (pathfindingTransitionMethod & PathfindingTransitionMethod.Wormhole) == PathfindingTransitionMethod.Wormhole)
                    {
                        moveCost = segmentLength;
                        chosenMethod = PathfindingTransitionMethod.Wormhole;
                    }
                    else if (float.Epsilon >= pathfindingData.FreeMovementSpeed
                        || (pathfindingTransitionMethod & PathfindingTransitionMethod.FreeMovement) != PathfindingTransitionMethod.FreeMovement
                        || (double)pathfindingData.FreeMoveMaximumRange > 0
                        && (double)pathfindingData.FreeMoveMaximumRange <= (double)segmentLength)
                    {
                        // Reached when free speed is near zero, the FreeMovement bit is absent, or
                        // the segment reaches a positive range limit. Warp is the fallback; if
                        // warp is also unavailable, the cost stays infinite with method None.
                        if (float.Epsilon < pathfindingData.WarpSpeed && (pathfindingTransitionMethod & PathfindingTransitionMethod.Warp) == PathfindingTransitionMethod.Warp)
                        {
                            moveCost = segmentLength;
                            chosenMethod = PathfindingTransitionMethod.Warp;
                        }
                    }
                    else
                    {
                        moveCost = segmentLength;
                        chosenMethod = PathfindingTransitionMethod.FreeMovement;
                    }
                }
                else
                {
                    // Otherwise every allowed method is priced, and the strict less-than
                    // comparisons keep the cheapest. Ties go to the method tried first, in the
                    // order Portal, Wormhole, FreeMovement, Warp.
                    if ((pathfindingTransitionMethod & PathfindingTransitionMethod.Portal) == PathfindingTransitionMethod.Portal)
                    {
                        // A portal costs the remaining movement points, capped by a positive
                        // PortalMaximumCost; for example, 8 points with a cap of 3 costs 3.
                        float currentMovementPoints = pathfindingData.CurrentMovementPoints;
                        if (0f < pathfindingData.PortalMaximumCost && pathfindingData.PortalMaximumCost < currentMovementPoints)
                        {
                            currentMovementPoints = pathfindingData.PortalMaximumCost;
                        }
                        if (currentMovementPoints < moveCost)
                        {
                            moveCost = currentMovementPoints;
                            chosenMethod = PathfindingTransitionMethod.Portal;
                        }
                    }
                    if ((pathfindingTransitionMethod & PathfindingTransitionMethod.Wormhole) == PathfindingTransitionMethod.Wormhole && float.Epsilon < pathfindingData.WormholeSpeed)
                    {
                        // Divides either the segment length (with UseWormholeLength) or the
                        // current movement points by WormholeSpeed; for example, 6 points at speed
                        // 2 costs 3.
                        float wormholeCost = (((settings.Flags & PathfindingFlags.UseWormholeLength) == PathfindingFlags.UseWormholeLength ? segmentLength : pathfindingData.CurrentMovementPoints)) / pathfindingData.WormholeSpeed;
                        if (wormholeCost < moveCost)
                        {
                            moveCost = wormholeCost;
                            chosenMethod = PathfindingTransitionMethod.Wormhole;
                        }
                    }
                    if ((pathfindingTransitionMethod & PathfindingTransitionMethod.FreeMovement) == PathfindingTransitionMethod.FreeMovement
                        && float.Epsilon < pathfindingData.FreeMovementSpeed
                        && ((double)pathfindingData.FreeMoveMaximumRange <= 0
                        || (double)pathfindingData.FreeMoveMaximumRange > (double)segmentLength))
                    {
                        // Cost is distance over speed. A length of 10 with free speed 2 costs 5;
                        // with warp speed 5, the warp check below costs 2, so warp is chosen.
                        float freeMoveCost = segmentLength / pathfindingData.FreeMovementSpeed;
                        if (freeMoveCost < moveCost)
                        {
                            moveCost = freeMoveCost;
                            chosenMethod = PathfindingTransitionMethod.FreeMovement;
                        }
                    }
                    if ((pathfindingTransitionMethod & PathfindingTransitionMethod.Warp) == PathfindingTransitionMethod.Warp && float.Epsilon < pathfindingData.WarpSpeed)
                    {
                        float warpCost = segmentLength / pathfindingData.WarpSpeed;
                        if (warpCost < moveCost)
                        {
                            moveCost = warpCost;
                            chosenMethod = PathfindingTransitionMethod.Warp;
                        }
                    }
                    // When both ends are rooted by the same owner with a rooting value of at least
                    // 1, the chosen cost is scaled by that owner's friendly or hostile lane
                    // multiplier property. A hostile mover doing free movement with no valid
                    // PreviousNode is blocked instead. This adjustment happens only in the
                    // speed-based branch.
                    if (startNode.Roots.Owner == goalNode.Roots.Owner && startNode.Roots.Owner != null && (double)startNode.Roots.RootingValue >= 1 && (double)goalNode.Roots.RootingValue >= 1)
                    {
                        Empire owner = startNode.Roots.Owner;
                        if (!startNode.Roots.IsRootFriendWith(this.Game.Empires[pathfindingData.EmpireIndex]))
                        {
                            if (chosenMethod != PathfindingTransitionMethod.FreeMovement || pathfindingData.PreviousNode.IsValid)
                            {
                                moveCost *= (float)((SimulationObjectWrapper)owner).GetPropertyValue(SimulationProperties.Empire.HostileRootLaneCostMultiplier);
                            }
                            else
                            {
                                moveCost = float.PositiveInfinity;
                            }
                        }
                        else
                        {
                            moveCost *= (float)((SimulationObjectWrapper)owner).GetPropertyValue(SimulationProperties.Empire.FriendlyRootLaneCostMultiplier);
                        }
                    }
                }
                
                // A refill is reported only for a finite step, so a blocked step never signals
                // one.
                bool refillMovementOnArrival = (float.IsPositiveInfinity(moveCost) ? false : goalNode.RefillMovementPoints);
                result = new PathfindingTransitionCost(moveCost, chosenMethod, refillMovementOnArrival);
            }
        }
		return result;
	}

    /// <summary>
    /// Must run before OnGalaxyLoaded, which asserts that the A* instance exists and initializes
    /// it.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer) {
        yield return base.BindServices(serviceContainer);
        this.pathfindingAStar = new PathfindingAStar();
        Game.AssertNotNull(serviceContainer);
        serviceContainer.AddService<IPathfindingService>(this);
        yield break;
    }

	/// <summary>
	/// Logs and returns null when the service is not ready, start is invalid or maximumDistance is
	/// not positive; otherwise runs the A* exploration while holding the padlock.
	/// </summary>
	public PathfindingEvaluatedNode[] Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, PathfindingRequestSettings settings)
	{
		PathfindingEvaluatedNode[] result;
        if (pathfindingData == null)
        {
            throw new ArgumentNullException("pathfindingData");
        }
        if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            result = null;
        }
        else if (!this.galaxy.IsPositionValid(start))
        {
            Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    start
            });
            result = null;
        }
        else if (maximumDistance > 0f)
        {
            object padlockObject = this.padlock;
            Monitor.Enter(padlockObject);
            try
            {
                Game.AssertNotNull(this.pathfindingAStar);
                result = this.pathfindingAStar.Explore(pathfindingData, start, maximumDistance, minimumEvaluationCount, settings);
            }
            finally
            {
                Monitor.Exit(padlockObject);
            }
        }
        else
        {
            Game.LogError("The maximumDistance {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    maximumDistance
            });
            result = null;
        }
		return result;
	}

	/// <summary>
	/// Makes the same checks as the array overload but fills the caller's list. On a rejected
	/// request this method does not touch the list.
	/// </summary>
	public void Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, List<PathfindingEvaluatedNode> result, PathfindingRequestSettings settings)
	{
        if (pathfindingData == null)
        {
            throw new ArgumentNullException("pathfindingData");
        }
        if (result == null)
        {
            throw new ArgumentNullException("result");
        }
        if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
        }
        else if (!this.galaxy.IsPositionValid(start))
        {
            Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    start
            });
        }
        else if (maximumDistance > 0f)
        {
            object padlockObject = this.padlock;
            Monitor.Enter(padlockObject);
            try
            {
                Game.AssertNotNull(this.pathfindingAStar);
                this.pathfindingAStar.Explore(pathfindingData, start, maximumDistance, minimumEvaluationCount, result, settings);
            }
            finally
            {
                Monitor.Exit(padlockObject);
            }
        }
        else
        {
            Game.LogError("The maximumDistance {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    maximumDistance
            });
        }
	}

	/// <summary>
	/// Returns false, after logging, on the same rejections as Explore, so false alone does not
	/// show whether the request was rejected or the search found nothing.
	/// </summary>
	public bool CanFindValidDestination(PathfindingData pathfindingData, NodePosition start, float maximumDistance, PathfindingRequestSettings settings)
	{
		bool result;
        if (pathfindingData == null)
        {
            throw new ArgumentNullException("pathfindingData");
        }
        if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            result = false;
        }
        else if (!this.galaxy.IsPositionValid(start))
        {
            Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    start
            });
            result = false;
        }
        else if (maximumDistance > 0f)
        {
            object padlockObject = this.padlock;
            Monitor.Enter(padlockObject);
            try
            {
                Game.AssertNotNull(this.pathfindingAStar);
                result = this.pathfindingAStar.CanFindValidDestination(pathfindingData, start, maximumDistance, settings);
            }
            finally
            {
                Monitor.Exit(padlockObject);
            }
        }
        else
        {
            Game.LogError("The maximumDistance {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    maximumDistance
            });
            result = false;
        }
		return result;
	}

	/// <summary>
	/// Equal start and goal count as a valid path without consulting A*.
	/// </summary>
	public bool CanFindValidPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		bool result;
        if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            result = false;
        }
        else if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            result = false;
        }
        else if (!this.galaxy.IsPositionValid(start))
        {
            Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    start
            });
            result = false;
        }
        else if (!this.galaxy.IsPositionValid(goal))
        {
            Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    goal
            });
            result = false;
        }
        else if (start != goal)
        {
            object padlockObject = this.padlock;
            Monitor.Enter(padlockObject);
            try
            {
                Game.AssertNotNull(this.pathfindingAStar);
                result = this.pathfindingAStar.CanFindValidPath(pathfindingData, start, goal, settings);
            }
            finally
            {
                Monitor.Exit(padlockObject);
            }
        }
        else
        {
            result = true;
        }
		return result;
	}

	/// <summary>
	/// Data is generated only after start and goal pass validation. Equal start and goal produce a
	/// one-node GalaxyPath with cost 0 instead of a search.
	/// </summary>
	public GalaxyPath FindPath(IPathfindingDataProvider pathfindingDataProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		GalaxyPath result;
        if (pathfindingDataProvider == null)
        {
            throw new ArgumentNullException("pathfindingDataProvider");
        }
        if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            result = null;
        }
        else if (!this.galaxy.IsPositionValid(start))
        {
            Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    start
            });
            result = null;
        }
        else if (this.galaxy.IsPositionValid(goal))
        {
            PathfindingData pathfindingDatum = pathfindingDataProvider.GeneratePathfindingData();
            if (start != goal)
            {
                object padlockObject = this.padlock;
                Monitor.Enter(padlockObject);
                try
                {
                    Game.AssertNotNull(this.pathfindingAStar);
                    result = this.pathfindingAStar.FindPath(pathfindingDatum, start, goal, settings);
                }
                finally
                {
                    Monitor.Exit(padlockObject);
                }
            }
            else
            {
                result = new GalaxyPath(new NodePosition[]
                {
                        goal
                }, 0f, settings, pathfindingDatum, false);
            }
        }
        else
        {
            Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    goal
            });
            result = null;
        }
		return result;
	}

	/// <summary>
	/// Same as the provider overload, except that the given data object itself goes into the
	/// one-node path when start equals goal.
	/// </summary>
	public GalaxyPath FindPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		GalaxyPath result;
        if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            result = null;
        }
        else if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            result = null;
        }
        else if (!this.galaxy.IsPositionValid(start))
        {
            Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    start
            });
            result = null;
        }
        else if (this.galaxy.IsPositionValid(goal))
        {
            if (start != goal)
            {
                object padlockObject = this.padlock;
                Monitor.Enter(padlockObject);
                try
                {
                    Game.AssertNotNull(this.pathfindingAStar);
                    result = this.pathfindingAStar.FindPath(pathfindingData, start, goal, settings);
                }
                finally
                {
                    Monitor.Exit(padlockObject);
                }
            }
            else
            {
                result = new GalaxyPath(new NodePosition[]
                {
                        goal
                }, 0f, settings, pathfindingData, false);
            }
        }
        else
        {
            Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    goal
            });
            result = null;
        }
		return result;
	}

	/// <summary>
	/// A rejected request yields positive infinity, the same value as an unreachable goal; equal
	/// start and goal cost 0.
	/// </summary>
	public float FindPathCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings)
	{
		float single;
        if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            single = float.PositiveInfinity;
        }
        else if (!this.isReady)
        {
            Game.LogWarning("The pathfinding service is not ready.", new object[0]);
            single = float.PositiveInfinity;
        }
        else if (!this.galaxy.IsPositionValid(start))
        {
            Game.LogError("The start position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    start
            });
            single = float.PositiveInfinity;
        }
        else if (this.galaxy.IsPositionValid(goal))
        {
            if (start != goal)
            {
                object padlockObject = this.padlock;
                Monitor.Enter(padlockObject);
                try
                {
                    Game.AssertNotNull(this.pathfindingAStar);
                    single = this.pathfindingAStar.FindPathCost(pathfindingData, start, goal, settings);
                }
                finally
                {
                    Monitor.Exit(padlockObject);
                }
            }
            else
            {
                single = 0f;
            }
        }
        else
        {
            Game.LogError("The goal position {0} is invalid, the pathfinding request is canceled.", new object[]
            {
                    goal
            });
            single = float.PositiveInfinity;
        }
		return single;
	}

    /// <summary>
    /// Throws before yielding if galaxy is null. Sets isReady last, only after A* has been
    /// initialized with the galaxy and this manager.
    /// </summary>
    public override IEnumerator OnGalaxyLoaded(Galaxy galaxy) {
        if (galaxy == null)
        {
            throw new ArgumentNullException("galaxy");
        }
        yield return base.OnGalaxyLoaded(galaxy);
        this.galaxy = galaxy;
        this.colonizedStarSystemRepository = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(this.colonizedStarSystemRepository);
        Game.AssertNotNull(this.pathfindingAStar);
        this.pathfindingAStar.Initialize(this.galaxy, this);
        this.isReady = true;
        Game.Log("The pathfinding service is ready.", new object[0]);
    }

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
        Game.AssertNotNull(serviceContainer);
        serviceContainer.RemoveService<IPathfindingService>();
	}

	/// <summary>
	/// Releases and drops the A* instance, then clears the galaxy and repository references before
	/// the base cleanup.
	/// </summary>
	protected override void Releasing()
	{
        if (this.pathfindingAStar != null)
        {
            this.pathfindingAStar.Release();
            this.pathfindingAStar = null;
        }
        this.galaxy = null;
        this.colonizedStarSystemRepository = null;
        base.Releasing();
	}
}
