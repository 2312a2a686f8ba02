/*
 * Holds the map's nodes, links and starting positions, and splits the nodes by type into star
 * system and special node arrays at construction. Load must run once the galaxy is built: it loads
 * the links, registers and loads the nodes, then records which luxuries have deposits. Luxury
 * state is tracked per luxury name and empire index. A luxury that was never recorded is
 * Inexistent, the default is Unknown, and a change to Known raises a discovery event.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The map: its nodes (star systems and special nodes), the links between them, the empires'
/// starting positions and the luxuries that exist in it.
/// </summary>
public class Galaxy
{
	private readonly HashSet<StaticString> existingLuxuries = new HashSet<StaticString>();

	private readonly Dictionary<StaticString, Dictionary<int, LuxuryState>> luxuryStates = new Dictionary<StaticString, Dictionary<int, LuxuryState>>();

	public Galaxy(int seed, int empireCount, GameNode[] gameNodes, List<Link> links, NodePosition[] startingPositions)
	{
		this.Seed = seed;
		this.EmpireCount = empireCount;
		// Null inputs become empty collections, so later loops and index checks need no null
		// tests.
		this.GameNodes = gameNodes ?? new GameNode[0];
		this.Links = links ?? new List<Link>();
		this.StartingPositions = startingPositions ?? new NodePosition[0];
		this.Scale = Vector3.one;
		this.SimulationObject = new Cyrotor.Unity.Simulation.SimulationObject("Galaxy");
		List<StarSystemNode> starSystemNodes = new List<StarSystemNode>();
		List<SpecialNode> specialNodes = new List<SpecialNode>();
		// Nodes that are neither a StarSystemNode nor a SpecialNode stay only in GameNodes.
		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			if (this.GameNodes[index] is StarSystemNode)
			{
				starSystemNodes.Add((StarSystemNode)this.GameNodes[index]);
			}
			else if (this.GameNodes[index] is SpecialNode)
			{
				specialNodes.Add((SpecialNode)this.GameNodes[index]);
			}
		}
		this.StarSystemNodes = starSystemNodes.ToArray();
		this.SpecialNodes = specialNodes.ToArray();
	}

	public event EventHandler<PlanetColonizationEventArgs> OnPlanetColonization;

	public int Seed { get; private set; }

	public int EmpireCount { get; private set; }

	public GameNode[] GameNodes { get; private set; }

	public StarSystemNode[] StarSystemNodes { get; private set; }

	public SpecialNode[] SpecialNodes { get; private set; }

	public List<Link> Links { get; private set; }

	public NodePosition[] StartingPositions { get; private set; }

	// The extent of the map in world units.
	public Vector3 Size { get; set; }

	public Vector3 Scale { get; set; }

	// Holds the effects that apply galaxy-wide, such as those of special nodes.
	public Cyrotor.Unity.Simulation.SimulationObject SimulationObject { get; private set; }

	// Every node is loaded once the whole map is known, so nodes can reach their neighbours.
	public void Load()
	{
		for (int index = 0; index < this.Links.Count; index++)
		{
			this.Links[index].Load(this);
		}

		// The nodes are entities the game looks up by GUID (paths, visibility, exploration).
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			IGameEntity registered;
			// Nodes already registered under their GUID are skipped, so a repeated Load does not
			// register them twice; with no repository service, nodes are still loaded but not
			// registered.
			if (gameEntityRepositoryService != null && !gameEntityRepositoryService.TryGetValue(this.GameNodes[index].GUID, out registered))
			{
				gameEntityRepositoryService.Register(this.GameNodes[index]);
			}
			this.GameNodes[index].Load(this);
		}

		// A luxury exists in the galaxy when a planet has a deposit of it.
		for (int index = 0; this.StarSystemNodes != null && index < this.StarSystemNodes.Length; index++)
		{
			if (this.StarSystemNodes[index] == null || this.StarSystemNodes[index].Planets == null)
			{
				continue;
			}

			foreach (Planet planet in this.StarSystemNodes[index].Planets)
			{
				foreach (ResourceDeposit resourceDeposit in planet.ResourceDeposits)
				{
					// Deposits without a definition or a related resource are skipped; recording
					// the same luxury twice is harmless because existingLuxuries is a set.
					ResourceDefinition resourceDefinition = (resourceDeposit.Definition != null) ? resourceDeposit.Definition.RelatedResourceDefinition : null;
					if (resourceDefinition != null && resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
					{
						this.AddExistingLuxury(resourceDefinition.Name);
					}
				}
			}
		}
	}

	public GameNode GetGameNode(NodePosition nodePosition)
	{
		if (!this.IsPositionValid(nodePosition))
		{
			return null;
		}
		return this.GameNodes[nodePosition.NodeIndex];
	}

	public Link GetLink(NodePosition position1, NodePosition position2)
	{
		// A linear scan that returns the first link connecting the two positions, or null when
		// none does.
		for (int index = 0; index < this.Links.Count; index++)
		{
			if (this.Links[index].Connects(position1, position2))
			{
				return this.Links[index];
			}
		}

		return null;
	}

	public bool IsPositionValid(NodePosition nodePosition)
	{
		// A valid position must also index inside GameNodes; with 10 nodes, NodeIndex 10 is
		// rejected.
		return nodePosition.IsValid && nodePosition.NodeIndex < this.GameNodes.Length;
	}

	public void AddExistingLuxury(StaticString luxuryName)
	{
		this.existingLuxuries.Add(luxuryName);
	}

	public bool IsLuxuryExistent(StaticString luxuryName)
	{
		return this.existingLuxuries.Contains(luxuryName);
	}

	// Inexistent for a luxury no deposit of the galaxy gives, else what the empire knows of it (Unknown at first).
	public LuxuryState GetLuxuryState(StaticString luxuryName, Empire empire)
	{
		if (!this.IsLuxuryExistent(luxuryName))
		{
			return LuxuryState.Inexistent;
		}

		Dictionary<int, LuxuryState> statesByEmpire;
		LuxuryState luxuryState;
		// A null empire, or an empire with no entry for this luxury, falls back to Unknown.
		if (empire != null && this.luxuryStates.TryGetValue(luxuryName, out statesByEmpire) && statesByEmpire.TryGetValue(empire.Index, out luxuryState))
		{
			return luxuryState;
		}

		return LuxuryState.Unknown;
	}

	public void SetLuxuryState(StaticString luxuryName, Empire empire, LuxuryState luxuryState)
	{
		Dictionary<int, LuxuryState> statesByEmpire;
		// Each luxury's per-empire map is created on first use, without checking that the luxury
		// exists in the galaxy.
		if (!this.luxuryStates.TryGetValue(luxuryName, out statesByEmpire))
		{
			statesByEmpire = new Dictionary<int, LuxuryState>();
			this.luxuryStates.Add(luxuryName, statesByEmpire);
		}

		LuxuryState previousState;
		// A missing entry leaves previousState as default(LuxuryState).
		statesByEmpire.TryGetValue(empire.Index, out previousState);
		statesByEmpire[empire.Index] = luxuryState;
		// The discovery event fires only on the change into Known, so setting Known again raises
		// nothing; empire must be non-null here because its Index is read.
		if (luxuryState == LuxuryState.Known && previousState != LuxuryState.Known)
		{
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventLuxuryDiscovered(empire, luxuryName));
			}
		}
	}

	public void NotifyPlanetColonization(Empire empire, Planet planet)
	{
		// The event is raised only when it has subscribers, with this galaxy as the sender.
		if (this.OnPlanetColonization != null)
		{
			this.OnPlanetColonization(this, new PlanetColonizationEventArgs(empire, planet));
		}
	}
}
