/*
 * Registers itself as the minigames service and keeps the running minigames in one list, which is
 * saved and restored. Each minigame is registered by GUID in the entity repository, loaded against
 * the game, and announced through MinigamesUpdated when it starts, loads, gains a team or
 * finishes. Finishing removes and unregisters the minigame. Only the first time, it also sends an
 * event with the teams ranked by score.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The minigames running in the game: started from their definition, teams built, ended each turn.
/// </summary>
public class MinigamesManager : GameAncillary, IMinigamesManagementService
{
	private readonly List<Minigame> activeMinigames = new List<Minigame>();

	public event EventHandler<MinigameUpdatedEventArgs> MinigamesUpdated;

	public List<Minigame> ActiveMinigames
	{
		get
		{
			// This is the live list itself: changes made through it skip repository registration
			// and the update event.
			return this.activeMinigames;
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IMinigamesManagementService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IMinigamesManagementService>();
		base.UnbindServices(serviceContainer);
	}

	// The minigames running, each with its teams and objectives.
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<Minigame>("ActiveMinigames", this.activeMinigames, "Minigame");
	}

	// Loaded minigames are found by GUID again, and the empires' fleets join their teams as when they started.
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		foreach (Minigame minigame in this.activeMinigames)
		{
			gameEntityRepositoryService.Register(minigame);
			minigame.LoadGame(game);
			// Raises one update for each restored minigame.
			this.OnMinigamesUpdated(minigame);
		}
	}

	public Minigame GetMinigameByGUID(GameEntityGUID minigameGUID)
	{
		return this.activeMinigames.Find((Minigame minigame) => minigame.GUID == minigameGUID);
	}

	public void StartMinigame(GameEntityGUID minigameGUID, MinigameDefinition minigameDefinition, NodePosition[] nodePositions)
	{
		// The definition builds the minigame. A null result means nothing starts and no event is
		// raised.
		Minigame minigame = minigameDefinition.StartMinigame(minigameGUID, nodePositions);
		if (minigame == null)
		{
			return;
		}
		this.activeMinigames.Add(minigame);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Register(minigame);
		}
		// Loaded before the update event, so handlers see it already loaded.
		minigame.LoadGame(this.Game);
		this.OnMinigamesUpdated(minigame);
	}

	public void BuildMinigameTeam(GameEntityGUID minigameGUID, StaticString teamName, int[] empires)
	{
		Minigame minigame = this.GetMinigameByGUID(minigameGUID);
		// An unknown GUID is ignored and raises no event.
		if (minigame != null)
		{
			minigame.BuildTeam(teamName, empires);
			this.OnMinigamesUpdated(minigame);
		}
	}

	public void OnMinigameFinished(Minigame minigame)
	{
		// Read before the flag is set. A second call for the same minigame still removes and
		// unregisters it, but sends no second finish event.
		bool wasFinished = minigame.IsFinished;
		minigame.IsFinished = true;
		this.activeMinigames.Remove(minigame);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Unregister(minigame.GUID);
		}
		this.OnMinigamesUpdated(minigame);
		IEventService eventService = Services.GetService<IEventService>();
		if (!wasFinished && eventService != null)
		{
			List<MinigameTeam> teamsInWinningOrder = new List<MinigameTeam>(minigame.Teams);
			// Comparing second to first sorts highest first: scores 3, 7, 5 become 7, 5, 3. Ties
			// have no fixed order, because List.Sort is unstable.
			teamsInWinningOrder.Sort((MinigameTeam first, MinigameTeam second) => second.Score.CompareTo(first.Score));
			eventService.Notify(new EventMinigameFinished(minigame, teamsInWinningOrder));
		}
	}

	public void ClientEndTurn()
	{
		// A snapshot keeps the loop valid if the list changes during the calls, for example
		// through OnMinigameFinished.
		foreach (Minigame minigame in this.activeMinigames.ToArray())
		{
			minigame.ClientEndTurn();
		}
	}

	public void ServerEndTurn(PlayerController serverPlayerController)
	{
		foreach (Minigame minigame in this.activeMinigames.ToArray())
		{
			minigame.ServerEndTurn(serverPlayerController);
		}
	}

	private void OnMinigamesUpdated(Minigame minigame)
	{
		if (this.MinigamesUpdated != null)
		{
			this.MinigamesUpdated(this, new MinigameUpdatedEventArgs(minigame));
		}
	}
}
