/*
 * Tests fleet logic outside a running game. An empire holding only a DepartmentOfDefense
 * preprocesses and processes a rename order. PathfindingManager is loaded with a hand-built galaxy
 * of five systems and four warp lanes, to check the route it finds.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Xunit;

[Collection("Databases")]
public class FleetTests
{
	[Fact]
	public void ARenameFleetOrderDispatchedToTheEmpireRenamesTheFleet()
	{
		GameEntityRepositoryService repository = new GameEntityRepositoryService();
		// The fleet must be registered in this repository: a GUID that is generated but never
		// registered is rejected below.
		Services.AddService<IGameEntityRepositoryService>(repository);
		Empire empire = new Empire(repository.GenerateGUID(), "Empire0", null, 0);
		empire.AddAgency(new DepartmentOfDefense(empire));
		Fleet fleet = new Fleet(repository.GenerateGUID());
		repository.Register(fleet);
		OrderRenameFleet order = new OrderRenameFleet(0, fleet.GUID, "Vanguard");
		Assert.True(empire.PreprocessOrder(order));
		// ProcessOrder yields steps; Steps.Run drives them to completion before the name is read.
		Steps.Run(empire.ProcessOrder(order));
		Assert.Equal("Vanguard", fleet.UserName);
		Assert.False(empire.PreprocessOrder(new OrderRenameFleet(0, repository.GenerateGUID(), "Lost")));
		// A merge order naming a single fleet is rejected as well.
		Assert.False(empire.PreprocessOrder(new OrderMergeFleets(0, new GameEntityGUID[] { fleet.GUID })));
	}

	[Fact]
	public void AFleetWithoutFreeMovementTakesTheShorterChainOfWarpLanes()
	{
		// Puts a ClassStarSystem descriptor in the descriptor database before the star system
		// nodes are made.
		Databases.GetOrCreateDatabase<SimulationDescriptor>().Touch(new SimulationDescriptor("ClassStarSystem", "Class"));
		GameNode[] nodes = new GameNode[]
		{
			new StarSystemNode(new GameEntityGUID(1UL), new NodePosition(0), new UnityEngine.Vector3(0f, 0f, 0f), 1f, "System0", null, null),
			new StarSystemNode(new GameEntityGUID(2UL), new NodePosition(1), new UnityEngine.Vector3(10f, 5f, 0f), 1f, "System1", null, null),
			new StarSystemNode(new GameEntityGUID(3UL), new NodePosition(2), new UnityEngine.Vector3(10f, -30f, 0f), 1f, "System2", null, null),
			new StarSystemNode(new GameEntityGUID(4UL), new NodePosition(3), new UnityEngine.Vector3(20f, 0f, 0f), 1f, "System3", null, null),
			new StarSystemNode(new GameEntityGUID(5UL), new NodePosition(4), new UnityEngine.Vector3(25f, 0f, 0f), 1f, "System4", null, null)
		};
		List<Link> links = new List<Link>();
		int[][] lanes = new int[][] { new int[] { 0, 1 }, new int[] { 1, 3 }, new int[] { 0, 2 }, new int[] { 2, 3 } };
		foreach (int[] lane in lanes)
		{
			// Link GUIDs start at 10, clear of the nodes' 1 to 5, and each lane is added to the
			// link lists of both its end nodes.
			WarpLink link = new WarpLink(new GameEntityGUID((ulong)(10 + links.Count)), nodes[lane[0]], nodes[lane[1]]);
			links.Add(link);
			nodes[lane[0]].Links.Add(link);
			nodes[lane[1]].Links.Add(link);
		}
		PathfindingManager pathfinding = new PathfindingManager();
		Steps.Run(pathfinding.BindServices(new ServiceContainer()));
		Steps.Run(pathfinding.OnGalaxyLoaded(new Galaxy(0, 1, nodes, links, null)));
		PathfindingData fleetData = new PathfindingData(100f, 100f, 2f, 0f, 0f, 0f, 0f, -1, NodePosition.Invalid, NodePosition.Invalid);
		PathfindingRequestSettings settings = new PathfindingRequestSettings(PathfindingFlags.IgnoreVision | PathfindingFlags.IgnoreInvisibleNodes | PathfindingFlags.IgnoreCloseBorder);
		// Via System1 the route is about 11.2 + 11.2 = 22.4 long and via System2 about 31.6 + 31.6
		// = 63.2, so the expected path goes through System1.
		GalaxyPath path = pathfinding.FindPath(fleetData, new NodePosition(0), new NodePosition(3), settings);
		Assert.Equal(new NodePosition[] { new NodePosition(0), new NodePosition(1), new NodePosition(3) }, path.PathPositions);
		// System4 has no lane, so no path reaches it and FindPath is expected to return null.
		Assert.Null(pathfinding.FindPath(fleetData, new NodePosition(0), new NodePosition(4), settings));
	}
}
