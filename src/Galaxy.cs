using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// The map: its nodes (star systems and special nodes), the links between them, the empires'
/// starting positions and the luxuries that exist in it.
/// </summary>
public class Galaxy
{
	private readonly HashSet<StaticString> existingLuxuries = new HashSet<StaticString>();

	public Galaxy(int seed, int empireCount, GameNode[] gameNodes, List<Link> links, NodePosition[] startingPositions)
	{
		this.Seed = seed;
		this.EmpireCount = empireCount;
		this.GameNodes = gameNodes ?? new GameNode[0];
		this.Links = links ?? new List<Link>();
		this.StartingPositions = startingPositions ?? new NodePosition[0];
		this.Scale = Vector3.one;
		List<StarSystemNode> starSystemNodes = new List<StarSystemNode>();
		List<SpecialNode> specialNodes = new List<SpecialNode>();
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

	// Every node is loaded once the whole map is known, so nodes can reach their neighbours.
	public void Load()
	{
		for (int index = 0; index < this.Links.Count; index++)
		{
			this.Links[index].Load(this);
		}

		for (int index = 0; index < this.GameNodes.Length; index++)
		{
			this.GameNodes[index].Load(this);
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

	public void NotifyPlanetColonization(Empire empire, Planet planet)
	{
		if (this.OnPlanetColonization != null)
		{
			this.OnPlanetColonization(this, new PlanetColonizationEventArgs(empire, planet));
		}
	}
}
