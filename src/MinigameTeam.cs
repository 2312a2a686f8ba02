using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A team of a minigame: the empires playing in it (saved by index), its score in objectives won,
/// and the balancing fleets the server spawned for it.
/// </summary>
public class MinigameTeam : ISerializable
{
	private int[] empireIndices = new int[0];

	public MinigameTeam()
	{
		this.Name = StaticString.Empty;
		this.Empires = new List<Empire>();
	}

	public MinigameTeam(MinigameDefinition.Team definition) : this()
	{
		this.Name = definition.Name;
	}

	public StaticString Name { get; private set; }

	public List<Empire> Empires { get; private set; }

	public int Score { get; set; }

	// Null until the server spawned this team's balancing fleets; then the fleets still alive.
	public List<GameEntityGUID> BalancingFleetGUIDs { get; private set; }

	public void SetEmpires(int[] empires)
	{
		this.empireIndices = empires ?? new int[0];
		this.ResolveEmpires();
	}

	public void LoadGame(Game game, Minigame minigame)
	{
		this.ResolveEmpires();
	}

	public void Release()
	{
		this.Empires.Clear();
	}

	/// <summary>
	/// Spawns no fleet of its own: the team keeps an empty list, which tells the minigame that
	/// its balancing fleets are out (spawned and gone).
	/// </summary>
	public void ServerSpawnBalancingFleets(PlayerController serverPlayerController, int enemyCount, MinigameDefinition.Team definition, GameEntityGUID minigameGUID, ref Dictionary<GameEntityGUID, GalaxyPosition> spawnedFleets)
	{
		if (this.BalancingFleetGUIDs == null)
		{
			this.BalancingFleetGUIDs = new List<GameEntityGUID>(spawnedFleets.Keys);
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
		this.Score = serializer.SerializeAttribute<int>("Score", this.Score);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.empireIndices = serializer.SerializeElement<int>("Empires", this.empireIndices);
		this.BalancingFleetGUIDs = serializer.SerializeElement<GameEntityGUID>("BalancingFleets", this.BalancingFleetGUIDs);
	}

	private void ResolveEmpires()
	{
		this.Empires.Clear();
		IGameService gameService = Services.GetService<IGameService>();
		Game game = (gameService != null) ? gameService.Game as Game : null;
		if (game == null)
		{
			return;
		}
		for (int index = 0; index < this.empireIndices.Length; index++)
		{
			int empireIndex = this.empireIndices[index];
			if (empireIndex >= 0 && empireIndex < game.Empires.Length)
			{
				this.Empires.Add(game.Empires[empireIndex]);
			}
		}
	}
}
