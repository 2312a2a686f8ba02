/*
 * Galaxy pathfinding between node positions. Every query takes request settings plus either
 * pathfinding data or a provider that generates it. Explore lists the nodes evaluated within a
 * maximum distance. FindPath, FindPathCost and GetTransitionCost answer start-to-goal queries. The
 * CanFind methods are yes-or-no forms. IsNodeDockable checks a single node.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IPathfindingService : IService
{
	bool CanFindValidDestination(PathfindingData pathfindingData, NodePosition start, float maximumDistance, PathfindingRequestSettings settings);

	bool CanFindValidPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	/// <summary>
	/// minimumEvaluationCount sets a lower bound on how many nodes are evaluated, alongside the
	/// distance limit.
	/// </summary>
	PathfindingEvaluatedNode[] Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, PathfindingRequestSettings settings);

	/// <summary>
	/// Same query as the array overload, but the results go into a list the caller passes in, so
	/// one list can be reused across calls.
	/// </summary>
	void Explore(PathfindingData pathfindingData, NodePosition start, float maximumDistance, int minimumEvaluationCount, List<PathfindingEvaluatedNode> result, PathfindingRequestSettings settings);

	/// <summary>
	/// Overloads taking an IPathfindingDataProvider start from the provider rather than from
	/// ready-made pathfinding data.
	/// </summary>
	GalaxyPath FindPath(IPathfindingDataProvider pathfindingDataProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	GalaxyPath FindPath(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	float FindPathCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	PathfindingTransitionCost GetTransitionCost(IPathfindingDataProvider pathfindingContextProvider, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	PathfindingTransitionCost GetTransitionCost(PathfindingData pathfindingData, NodePosition start, NodePosition goal, PathfindingRequestSettings settings);

	/// <summary>
	/// Checks a path that was already built, needing neither pathfinding data nor settings.
	/// </summary>
	bool IsGalaxyPathValid(GalaxyPath galaxyPath);

	bool IsNodeDockable(PathfindingData pathfindingData, NodePosition nodePosition, PathfindingRequestSettings settings);

	bool IsNodeDockable(IPathfindingDataProvider pathfindingContextProvider, NodePosition nodePosition, PathfindingRequestSettings settings);
}
