/*
 * Runs the pirate empire: its lairs, power level, power points, reinforcement stock, fleet spawns
 * and per-empire pirate marks. Spawning is split in two. ServerGenerateFleetSpawnData yields every
 * GUID, count and name through out parameters. ClientSpawnFleets takes parameters of the same
 * types, in the same order, as inputs. TryGetEstimatedSpawn gives a preview for a given
 * reinforcements stock.
 */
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

	/// <summary>
	/// PowerLevel and SelectedPowerLevelDefinition are two separate properties of the same
	/// definition type.
	/// </summary>
	PiratePowerLevelDefinition SelectedPowerLevelDefinition { get; }

	List<PirateLair> Lairs { get; }

	int TurnsBeforeFleetSpawn { get; }

	float PowerPointsStock { get; }

	float PirateReinforcementsStock { get; }

	float GetNextPowerPointsThreshold();

	// The pirate fleets sent against the empire's system at the node.
	IEnumerable<Fleet> GetFleetsForAttack(Empire targetEmpire, StarSystemNode targetNode);

	// The pirate mark the empire has running, null when none.
	AttackSystemPirateDiplomaticAction GetActivePirateMark(int empireIndex);

	// Sets the empire's running pirate mark; null when it ends.
	void SetActivePirateMark(int empireIndex, AttackSystemPirateDiplomaticAction mark);

	void TransferRelationPoints(Empire empire, float relationPoints);

	void NotifyLairInvaded(Empire newOwnerEmpire);

	void Eliminate();

	void ServerEndTurn(PlayerController serverPlayerController);

	void ServerTurnEnded(PlayerController serverPlayerController);

	Garrison PiratePhantomGarrison { get; }

	// The design the ship shows to others while its fleet is camouflaged.
	ShipDesign GetCamouflagedDesign(Ship ship);

	/// <summary>
	/// A preview: ship counts by name, descriptor names and the new ship count come out for the
	/// given reinforcements stock; in the Try pattern the out values count only when it returns
	/// true.
	/// </summary>
	bool TryGetEstimatedSpawn(float reinforcementsStock, out Dictionary<StaticString, int> shipAmountsByName, out StaticString[] descriptorNames, out int newShipCount);

	/// <summary>
	/// The server side of a spawn; its out parameters match ClientSpawnFleets' parameters one for
	/// one, down to the next spawn's power level name and index.
	/// </summary>
	bool ServerGenerateFleetSpawnData(out Dictionary<GameEntityGUID, int> shipAmountsByGUID, out GameEntityGUID[] lairGUIDs, out GameEntityGUID[] fleetGUIDs, out GameEntityGUID[] missionGUIDs, out GameEntityGUID[] shipGUIDs, out StaticString[] descriptorNames, out StaticString missionName, out StaticString nextFleetSpawnPowerLevelName, out int nextFleetSpawnIndex);

	void ClientSpawnFleets(Dictionary<GameEntityGUID, int> shipAmountsByGUID, GameEntityGUID[] lairGUIDs, GameEntityGUID[] fleetGUIDs, GameEntityGUID[] missionGUIDs, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames, StaticString missionName, StaticString nextFleetSpawnPowerLevelName, int nextFleetSpawnIndex);

	/// <summary>
	/// Updates the phantom garrison from ship amounts by name, for one fleet GUID, its ship GUIDs
	/// and descriptor names.
	/// </summary>
	void ClientUpdatePiratePhantomGarrison(Dictionary<StaticString, int> shipAmountsByName, GameEntityGUID fleetGUID, GameEntityGUID[] shipGUIDs, StaticString[] descriptorNames);

	/// <summary>
	/// Places a lair at a star system node, with its lair and hangar GUIDs and a target empire
	/// given by index.
	/// </summary>
	void SpawnPirateLair(GameEntityGUID lairGUID, GameEntityGUID hangarGUID, int targetEmpireIndex, StarSystemNode starSystemNode);

	/// <summary>
	/// Takes the result of a simplified encounter as four lists: damaged and destroyed ships on the
	/// attacking and defending sides.
	/// </summary>
	void NotifySimplifiedEncounterApplied(Encounter encounter, List<Ship> damagedAttackerShips, List<Ship> destroyedAttackerShips, List<Ship> damagedDefenderShips, List<Ship> destroyedDefenderShips);
}
