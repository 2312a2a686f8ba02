/*
 * Service tracking the victory conditions enabled and filtered for this game, the default and
 * achieved victory, and empire ranks. Server calls check for victories on a turn and discard the
 * conditions raised that turn. Client calls refresh ranks, check alerts and set achieved
 * victories, and events report raised conditions and rank updates.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface IVictoryManagementService : IService
{
	event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

	event EventHandler<EventArgs> EmpireRanksUpdated;

	IEnumerable<VictoryConditionDefinition> VictoryConditionsEnabledThisGame { get; }

	IEnumerable<VictoryConditionDefinition> VictoryConditionsFilteredThisGame { get; }

	VictoryConditionDefinition DefaultVictory { get; }

	VictoryConditionDefinition AchievedVictory { get; }

	bool HasAlreadyWon { get; set; }

	/// <summary>
	/// Takes the turn number and a dictionary keyed by victory condition name that holds int lists.
	/// </summary>
	void ServerCheckForVictoryConditions(PlayerController serverPlayerController, int turn, Dictionary<string, List<int>> victoriousEmpiresPerVictoryConditionName);

	void ClientCheckForAlerts();

	void ServerDiscardAllVictoryConditionsRaisedThisTurn();

	void ClientRefreshEmpireRanks();

	void ClientSetAchievedVictory(StaticString[] achievedVictories);

	void ClientBeginTurn();

	float GetPropertyValue(StaticString propertyName);

	void ForceRiseVictory(VictoryConditionDefinition victoryCondition, Empire empire);
}
