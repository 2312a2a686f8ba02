/*
 * Applies game orders on the client inside the partial GameClient, one coroutine processor per
 * order type. Each processor resolves the services, entities, nodes and definitions its order
 * names, then changes game state to match. Every processor does all its work synchronously and
 * ends with yield break, so it finishes on its first MoveNext. Several processors log an error and
 * stop early when a lookup fails; changes made before that point stay applied. Services are
 * fetched from Services and either asserted through Game.AssertNotNull or checked and logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	/// <summary>
	/// Walks PropertyInfos in order, writes each value to its entity and refreshes that entity. It
	/// then refreshes, once each, the garrisons that own the ships it touched. An unknown GUID or a
	/// non-wrapper entity ends processing, but entries already handled keep their new values.
	/// </summary>
	private IEnumerator SetSimulationPropertyProcessor(OrderSetSimulationProperty order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		// Holds distinct garrisons of changed ships, so that each garrison is refreshed only once
		// after the loop. For example, three Health entries for ships of one garrison give one
		// garrison refresh.
		List<Garrison> garrisonList = new List<Garrison>();
		int index = 0;
		while (index < order.PropertyInfos.Count)
		{
			OrderSetSimulationProperty.PropertyInfo propertyInfo = order.PropertyInfos[index];
			IGameEntity value;
			if (!gameEntityRepositoryService.TryGetValue(propertyInfo.EntityGUID, out value))
			{
				Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve GameEntity #{2}", new object[]
				{
					base.GetType(),
					order.GetType(),
					propertyInfo.EntityGUID
				});
				yield break;
			}
			SimulationObjectWrapper simulationObjectWrapper = value as SimulationObjectWrapper;
			if (simulationObjectWrapper == null)
			{
				Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a SimulationObjectWrapper", new object[]
				{
					base.GetType(),
					order.GetType(),
					value
				});
				yield break;
			}
			Garrison garrison = simulationObjectWrapper as Garrison;
			// Health set on a garrison is not stored on the garrison itself. It is passed to
			// SetHealth on every ship in ShipsIncludingHero. Any other property on a garrison, and
			// every property on other wrappers, goes through SetPropertyBaseValue.
			if (garrison != null && propertyInfo.PropertyName == SimulationProperties.Ship.Health)
			{
				foreach (Ship ship in garrison.ShipsIncludingHero)
				{
					ship.SetHealth(propertyInfo.Value);
				}
			}
			else
			{
				simulationObjectWrapper.SetPropertyBaseValue(propertyInfo.PropertyName, propertyInfo.Value);
			}
			// Only ships add their owning garrison, and the Contains check keeps the list free of
			// duplicates. A garrison addressed directly is refreshed on the next line instead.
			Ship ship2 = simulationObjectWrapper as Ship;
			if (ship2 != null && ship2.Garrison != null && !garrisonList.Contains(ship2.Garrison))
			{
				garrisonList.Add(ship2.Garrison);
			}
			simulationObjectWrapper.Refresh(false);
			index++;
		}
		// Runs after every entry is applied, so garrisons are refreshed against their ships' final
		// values.
		for (int index2 = 0; index2 < garrisonList.Count; index2++)
		{
			garrisonList[index2].Refresh(false);
		}
		yield break;
	}

	/// <summary>
	/// Checks the repository, the anomaly database and the definition once, then gives each target
	/// in order.Targets its own anomaly. The first invalid, missing or non-holder target stops the
	/// loop; targets before it keep the anomalies they received.
	/// </summary>
	private IEnumerator SpawnAnomalyProcessor(OrderSpawnAnomaly order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Gameplay, "The game entity repository cannot be found");
			yield break;
		}
		IDatabase<AnomalyDefinition> database = Databases.GetDatabase<AnomalyDefinition>(false);
		if (database == null)
		{
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Gameplay, "Could not find the anomaly database");
			yield break;
		}
		AnomalyDefinition anomalyDefinition;
		if (!database.TryGetValue(order.AnomalyDefinitionName, out anomalyDefinition))
		{
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Gameplay, "anomaly {0} not found in the anomaly database", new object[]
			{
				order.AnomalyDefinitionName
			});
			yield break;
		}
		for (int index = 0; index < order.Targets.Length; index++)
		{
			GameEntityGUID gameEntityGUID = order.Targets[index];
			if (!gameEntityGUID.IsValid)
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Gameplay, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			IGameEntity gameEntity = null;
			if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Gameplay, "The entity #{0} could not be found in the repository", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			IAnomalyHolder anomalyHolder = gameEntity as IAnomalyHolder;
			if (anomalyHolder == null)
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.Gameplay, "The entity #{0} is not an anomaly holder", new object[]
				{
					gameEntityGUID
				});
				yield break;
			}
			// A new Anomaly is built per target, so no two holders share one instance.
			Anomaly anomaly = new Anomaly(anomalyDefinition);
			anomalyHolder.AddAnomaly(anomaly);
		}
		yield break;
	}

	private IEnumerator SpawnHackingOperationBackdoorProcessor(OrderSpawnHackingOperationBackdoor order)
	{
		Empire empire = this.Game.Empires[order.EmpireIndex];
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		global::Game.AssertNotNull(positioningService);
		// The node is used only to confirm that the position resolves. The hacking service
		// receives the raw NodePosition.
		GameNode gameNode = positioningService.GetGameNode(order.NodePosition);
		if (gameNode == null)
		{
			Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid NodePosition", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		IHackingService hackingService = Services.GetService<IHackingService>();
		global::Game.AssertNotNull(hackingService);
		hackingService.CreateHackingOperationBackdoor(order.BackdoorGUID, order.EmpireIndex, order.NodePosition);
		yield break;
	}

	/// <summary>
	/// Rejects the order unless the empire's active pirate mark still has the order's ActionId, so
	/// an order for a replaced or ended mark spawns nothing. After that check it builds a pirate
	/// fleet, adds descriptors and ships to it, and hands it to the mark as a contender.
	/// </summary>
	private IEnumerator SpawnPirateFleetForAttackProcessor(OrderSpawnPirateFleetForAttack order)
	{
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(piratesManagementService);
		AttackSystemPirateDiplomaticAction activePirateMark = piratesManagementService.GetActivePirateMark(order.EmpireIndex);
		if (activePirateMark == null || activePirateMark.Id != order.ActionId)
		{
			Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: The action is no longer valid.", new object[]
			{
				base.GetType(),
				order.GetType()
			});
			yield break;
		}
		PirateEmpire pirateEmpire = piratesManagementService.PirateEmpire;
		global::Game.AssertNotNull(pirateEmpire);
		DepartmentOfDefense agency = pirateEmpire.GetAgency<DepartmentOfDefense>();
		global::Game.AssertNotNull(agency);
		Fleet fleet = agency.CreateFleet(order.FleetGUID, order.NodePosition, false, null, false);
		global::Game.AssertNotNull(fleet);
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		global::Game.AssertNotNull(database);
		for (int index = 0; index < order.DescriptorNames.Length; index++)
		{
			SimulationDescriptor descriptor;
			if (!database.TryGetValue(order.DescriptorNames[index], out descriptor))
			{
				Data.LogError("Could not retrieve SimulationDescriptor '{0}'", new object[]
				{
					order.DescriptorNames[index]
				});
			}
			fleet.AddDescriptor(descriptor, false);
		}
		// A running cursor into ShipGUIDs, shared across all design entries. GUIDs are therefore
		// consumed in ShipAmountsByName enumeration order. With amounts {A: 2, B: 1}, design A
		// takes ShipGUIDs[0] and [1] and B takes [2]. ShipGUIDs needs at least as many entries as
		// the sum of the amounts.
		int shipGUIDIndex = 0;
		foreach (KeyValuePair<Cyrotor.StaticString, int> keyValuePair in order.ShipAmountsByName)
		{
			ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(agency.AvailableShipDesigns, keyValuePair.Key);
			global::Game.AssertNotNull(shipDesignByDefinitionName);
			for (int index2 = 0; index2 < keyValuePair.Value; index2++)
			{
				GameEntityGUID guid = order.ShipGUIDs[shipGUIDIndex];
				Ship ship = agency.CreateShipInGarrison(guid, shipDesignByDefinitionName, fleet, true, true);
				// Industry cost is computed against the pirate empire, the owner of the agency
				// that created the ship.
				ship.ComputeIndustryCost(pirateEmpire);
				shipGUIDIndex++;
			}
		}
		// Refresh and the composition notification come after every ship is added, so they see the
		// complete fleet. The fleet is attached to the mark only after that.
		fleet.Refresh(false);
		fleet.OnCompositionChanged();
		activePirateMark.ClientAddContender(fleet, order.MissionGUID);
		yield break;
	}

	private IEnumerator SpawnPirateFleetsProcessor(OrderSpawnPirateFleets order)
	{
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(piratesManagementService);
		// All order arrays and spawn settings are forwarded unchanged; matching them to one
		// another is left to the pirates management service.
		piratesManagementService.ClientSpawnFleets(order.ShipAmountsByGUID, order.LairGUIDs, order.FleetGUIDs, order.MissionGUIDs, order.ShipGUIDs, order.DescriptorNames, order.MissionName, order.NextFleetSpawnPowerLevelName, order.NextFleetSpawnIndex);
		yield break;
	}

	/// <summary>
	/// Only a StarSystemNode that is not also a SpecialNode can hold a lair. Either failure is
	/// logged and nothing is spawned.
	/// </summary>
	private IEnumerator SpawnPirateLairProcessor(OrderSpawnPirateLair order)
	{
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		global::Game.AssertNotNull(positioningService);
		StarSystemNode starSystemNode = positioningService.GetGameNode(order.NodePosition) as StarSystemNode;
		if (starSystemNode == null)
		{
			Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Failed to retrieve StarSystemNode #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.NodePosition
			});
			yield break;
		}
		if (starSystemNode is SpecialNode)
		{
			Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: StarSystemNode #{2} is a SpecialNode", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.NodePosition
			});
			yield break;
		}
		IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(piratesManagementService);
		piratesManagementService.SpawnPirateLair(order.LairGUID, order.HangarGUID, order.TargetEmpireIndex, starSystemNode);
		yield break;
	}

	/// <summary>
	/// Adds new remains to a planet, registers them and notifies the involved empires. It then
	/// optionally places one droppable item on the planet from DroppableName. A valid CuriosityGUID
	/// selects a curiosity; otherwise the name is read as an anomaly definition.
	/// </summary>
	private IEnumerator SpawnRemainsProcessor(OrderSpawnRemains order)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(gameEntityRepositoryService);
		Planet planet;
		if (!gameEntityRepositoryService.TryGetValue<Planet>(order.PlanetGUID, out planet))
		{
			Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.PlanetGUID
			});
			yield break;
		}
		RemainsDefinition remainsDefinition = RemainsDefinition.GetRemainsDefinition(order.RemainsDefinitionName);
		if (remainsDefinition == null)
		{
			Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve RemainsDefinition {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.RemainsDefinitionName
			});
			yield break;
		}
		// Called with the planet and the new value before the new remains are added to the planet.
		remainsDefinition.RemovePlanetLesserRemains(planet, order.Value);
		// The remains keep DroppableName only when no curiosity is spawned. With a valid
		// CuriosityGUID they get StaticString.Empty, and the name is used for the curiosity below.
		Remains remains = new Remains(order.RemainsGUID, remainsDefinition, planet, order.Value, order.LocalizationParameters, order.CuriosityGUID.IsValid ? Cyrotor.StaticString.Empty : order.DroppableName);
		// The remains are registered before they are attached and before any event references
		// them.
		gameEntityRepositoryService.Register(remains);
		planet.AddRemains(remains);
		IEventService eventService = Services.GetService<IEventService>();
		global::Game.AssertNotNull(eventService);
		for (int index = 0; index < order.InvolvedEmpiresIndices.Length; index++)
		{
			// Indices whose empire is not a MajorEmpire get no notification and raise no error.
			MajorEmpire majorEmpire = this.Game.Empires[order.InvolvedEmpiresIndices[index]] as MajorEmpire;
			if (majorEmpire != null)
			{
				eventService.Notify(new EventRemainsSpawned(majorEmpire, remains));
			}
		}
		// With no droppable name, processing ends after the notifications.
		if (Cyrotor.StaticString.IsNullOrEmpty(order.DroppableName))
		{
			yield break;
		}
		if (order.CuriosityGUID.IsValid)
		{
			IDatabase<CuriosityDefinition> database = Databases.GetDatabase<CuriosityDefinition>(false);
			global::Game.AssertNotNull(database);
			CuriosityDefinition curiosityDefinition;
			if (!database.TryGetValue(order.DroppableName, out curiosityDefinition))
			{
				Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve CuriosityDefinition {2}", new object[]
				{
					base.GetType(),
					order.GetType(),
					order.DroppableName
				});
				yield break;
			}
			// Receives the curiosity GUID from the order and the game's empire count.
			planet.AddCuriosity(order.CuriosityGUID, curiosityDefinition, this.Game.EmpiresCount, null);
			yield break;
		}
		IDatabase<AnomalyDefinition> database2 = Databases.GetDatabase<AnomalyDefinition>(false);
		global::Game.AssertNotNull(database2);
		AnomalyDefinition anomalyDefinition;
		if (!database2.TryGetValue(order.DroppableName, out anomalyDefinition))
		{
			// A failed lookup here leaves the remains and notifications already in place; only the
			// anomaly is skipped.
			Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve AnomalyDefinition {2}", new object[]
			{
				base.GetType(),
				order.GetType(),
				order.DroppableName
			});
			yield break;
		}
		Anomaly anomaly = new Anomaly(anomalyDefinition);
		planet.AddAnomaly(anomaly);
		yield break;
	}
}
