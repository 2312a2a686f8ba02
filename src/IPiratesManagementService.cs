using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public interface IPiratesManagementService : IService
{
	event CollectionChangeEventHandler MarksByEmpireCollectionChanged;

	PirateEmpire PirateEmpire { get; }

	PiratePowerLevelDefinition PowerLevel { get; }

	PiratePowerLevelDefinition SelectedPowerLevelDefinition { get; }

	List<PirateLair> Lairs { get; }

	int TurnsBeforeFleetSpawn { get; }

	float PowerPointsStock { get; }

	float PirateReinforcementsStock { get; }

	float GetNextPowerPointsThreshold();

	void TransferRelationPoints(Empire empire, float relationPoints);

	void NotifyLairInvaded(Empire newOwnerEmpire);

	void Eliminate();

	void ServerEndTurn(PlayerController serverPlayerController);

	void ServerTurnEnded(PlayerController serverPlayerController);
}
