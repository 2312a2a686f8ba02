/*
 * Manages minigames. StartMinigame starts one from a GUID and definition over node positions, and
 * BuildMinigameTeam groups empire indices under a team name. ActiveMinigames and GetMinigameByGUID
 * find running minigames, and MinigamesUpdated reports updates.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IMinigamesManagementService : IService
{
	event EventHandler<MinigameUpdatedEventArgs> MinigamesUpdated;

	List<Minigame> ActiveMinigames { get; }

	Minigame GetMinigameByGUID(GameEntityGUID minigameGUID);

	void StartMinigame(GameEntityGUID minigameGUID, MinigameDefinition minigameDefinition, NodePosition[] nodePositions);

	void BuildMinigameTeam(GameEntityGUID minigameGUID, StaticString teamName, int[] empires);

	void OnMinigameFinished(Minigame minigame);

	/// <summary>
	/// The server half of the turn end, given the server's own player controller; ClientEndTurn
	/// below is the client half.
	/// </summary>
	void ServerEndTurn(PlayerController serverPlayerController);

	// The minigames score their objectives at each turn's end; those that were won end.
	void ClientEndTurn();
}
