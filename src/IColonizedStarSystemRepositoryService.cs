/*
 * Service contract for colonized star systems. Its map is a MultiMap keyed by NodePosition, so
 * several systems can share one node. Systems can be found by node (as a list, as a sequence, or
 * as the colony), by empire or empire index plus node, or by GUID. The Try variants return a bool
 * and hand the system back through an out parameter. The service also checks outpost settlement on
 * a node or planet, with an optional list of failure infos, and checks portal use between two
 * nodes. It counts the outposts on a node and raises events for collection, visibility and state
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Repository of colonized star systems, looked up by node, by empire and node, or by GUID.
/// </summary>
public interface IColonizedStarSystemRepositoryService : IService, IRepositoryService<ColonizedStarSystem>, IEnumerable<ColonizedStarSystem>, IEnumerable
{
	event CollectionChangeEventHandler OnColonizedStarSystemCollectionChanged;

	event EventHandler<EntityVisibilityLayerChangedEventArgs> OnColonizedStarSystemVisibilityChanged;

	event EventHandler<StarSystemStateChangedEventArgs> OnColonizedStarSystemStateChanged;

	// The repository's own map of the systems by node; callers must not change it.
	MultiMap<NodePosition, ColonizedStarSystem> Unsafe_ColonizedStarSystems { get; }

	/// <summary>
	/// Two forms of the same node lookup: a materialized list and an enumerable.
	/// </summary>
	List<ColonizedStarSystem> GetValuesAsAList(NodePosition position);

	IEnumerable<ColonizedStarSystem> GetValues(NodePosition position);

	IEnumerable<ColonizedStarSystem> GetValues();

	ColonizedStarSystem GetValue(Empire empire, NodePosition position);

	ColonizedStarSystem GetValue(int empireIndex, NodePosition position);

	ColonizedStarSystem GetValue(GameEntityGUID guid);

	IEnumerable<ColonizedStarSystem> GetNeighboursAndCloseSystems(GameNode gameNode);

	/// <summary>
	/// Takes only a node, whereas TryGetValue also needs the empire or its index.
	/// </summary>
	bool TryGetColony(NodePosition position, out ColonizedStarSystem colonizedStarSystem);

	bool TryGetValue(Empire empire, NodePosition position, out ColonizedStarSystem colonizedStarSystem);

	bool TryGetValue(int empireIndex, NodePosition position, out ColonizedStarSystem colonizedStarSystem);

	bool CanSettleOutpost(Empire empire, NodePosition position, List<FailureInfo> failureInfos = null);

	bool CanSettleOutpost(Empire empire, Planet planet, List<FailureInfo> failureInfos = null);

	bool CanUseSystemPortals(Empire empire, NodePosition start, NodePosition goal);

	void RefreshTraitors(StarSystemNode starSystemNode);

	int GetNumberOfOutpostOnNode(NodePosition position);
}
