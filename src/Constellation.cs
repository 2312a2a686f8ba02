using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// A group of neighbouring nodes of the galaxy (star systems and special nodes), named, and
/// credited to the first empire that discovered it.
/// </summary>
public class Constellation : IGameEntity
{
	private readonly List<GameNode> gameNodes = new List<GameNode>();

	public Constellation(GameEntityGUID guid, StaticString name)
	{
		this.GUID = guid;
		this.Name = name;
	}

	public GameEntityGUID GUID { get; private set; }

	public StaticString Name { get; private set; }

	public string LocalizedName
	{
		get
		{
			return "%" + this.Name;
		}
	}

	/// <summary>
	/// The empire that discovered the constellation first; null while nobody has.
	/// </summary>
	public Empire DiscoverEmpire { get; set; }

	public IEnumerable<GameNode> GameNodes
	{
		get
		{
			return this.gameNodes;
		}
	}

	public IEnumerable<StarSystemNode> StarSystemNodes
	{
		get
		{
			for (int index = 0; index < this.gameNodes.Count; index++)
			{
				StarSystemNode starSystemNode = this.gameNodes[index] as StarSystemNode;
				if (starSystemNode != null)
				{
					yield return starSystemNode;
				}
			}
		}
	}

	public IEnumerable<SpecialNode> SpecialNodes
	{
		get
		{
			for (int index = 0; index < this.gameNodes.Count; index++)
			{
				SpecialNode specialNode = this.gameNodes[index] as SpecialNode;
				if (specialNode != null)
				{
					yield return specialNode;
				}
			}
		}
	}

	public void AddGameNode(GameNode gameNode)
	{
		if (gameNode != null && !this.gameNodes.Contains(gameNode))
		{
			this.gameNodes.Add(gameNode);
			gameNode.Constellation = this;
		}
	}
}
