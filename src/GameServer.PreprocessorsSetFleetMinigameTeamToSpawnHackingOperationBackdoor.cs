/*
 * Validates incoming game orders before they are processed, with one preprocessor method per order
 * type in this part of the server class. Each method looks up the services or databases it needs,
 * checks the order's fields against current game state, and returns false at the first failed
 * check after logging why. Only a fully passing order returns true. Two of them also write values
 * back onto the order: the tax rate preprocessor stores the change cost, and the backdoor
 * preprocessor stores a freshly generated GUID. The orders carry those values forward from there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
	/// <summary>
	/// Accepts the order only if the fleet, the minigame and the named team on that minigame all
	/// exist. The fleet must resolve as a Fleet and the minigame as a Minigame, not just as any
	/// entity.
	/// </summary>
	private bool SetFleetMinigameTeamPreprocessor(OrderSetFleetMinigameTeam order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service);
		Fleet fleet;
		if (!service.TryGetValue<Fleet>(order.FleetGUID, out fleet))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType(),
				((object)order).GetType(),
				order.FleetGUID
			});
			return false;
		}
		Minigame minigame;
		if (!service.TryGetValue<Minigame>(order.MinigameGUID, out minigame))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.GetType(),
				((object)order).GetType(),
				order.MinigameGUID
			});
			return false;
		}
		// The team lookup depends on the minigame found above, so it cannot run before that check.
		MinigameTeam team = minigame.GetTeam(order.TeamName);
		if (team == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no team '{3}'", new object[]
			{
				base.GetType(),
				((object)order).GetType(),
				minigame,
				order.TeamName
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Unlike the asserting preprocessors, a missing repository here is logged as an error and
	/// rejects the order rather than asserting.
	/// </summary>
	private bool SetInvisibilityPreprocessor(OrderSetInvisibility order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The game entity repository cannot be found");
			return false;
		}
		IGameService service2 = Services.GetService<IGameService>();
		Game game = service2.Game as Game;
		// Every empire index must fall in 0..EmpiresCount-1. With 3 empires, index 3 or -1 rejects
		// the whole order. Empty index or target arrays pass without any check.
		for (int i = 0; i < order.EmpireIndexes.Length; i++)
		{
			int empireIndex = order.EmpireIndexes[i];
			if (empireIndex < 0 || empireIndex >= game.EmpiresCount)
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "empire index {0} is invalid", new object[]
				{
					empireIndex
				});
				return false;
			}
		}
		// Each target must have a valid GUID, exist in the repository and implement
		// IVisibleEntity. The first target that fails ends the loop and rejects the order.
		for (int j = 0; j < order.Targets.Length; j++)
		{
			GameEntityGUID gameEntityGUID = order.Targets[j];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			IGameEntity gameEntity = null;
			if (!service.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The entity #{0} could not be found in the repository", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			if (!(gameEntity is IVisibleEntity))
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The entity #{0} is not a visible entity", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks a new marketplace owner tax rate against the trading service's bounds and current
	/// rate. When an empire is named, it also computes what the change costs and checks that the
	/// empire can pay it.
	/// </summary>
	private bool SetMarketplaceTaxRatePreprocessor(OrderSetMarketplaceTaxRate order)
	{
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		global::Game.AssertNotNull(service);
		float minimumOwnerTaxRate = service.MinimumOwnerTaxRate;
		float maximumOwnerTaxRate = service.MaximumOwnerTaxRate;
		// Both bounds are inclusive, so a rate exactly equal to the minimum or the maximum is
		// accepted.
		if (order.TaxRate < minimumOwnerTaxRate || order.TaxRate > maximumOwnerTaxRate)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: TaxRate is invalid ({2} < TaxRate < {3})", new object[]
			{
				base.GetType(),
				((object)order).GetType(),
				minimumOwnerTaxRate,
				maximumOwnerTaxRate
			});
			return false;
		}
		// This is an exact float comparison. Requesting the rate already in force is rejected as a
		// no-op.
		if (order.TaxRate == service.OwnerTaxRate)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: TaxRate is already equal to {2}", new object[]
			{
				base.GetType(),
				((object)order).GetType(),
				order.TaxRate
			});
			return false;
		}
		// With EmpireIndex -1 the ownership and cost checks are skipped entirely, and Cost is left
		// as it was. Any other index must match the current owner's index, and an ownerless
		// marketplace is rejected.
		if (order.EmpireIndex != -1)
		{
			Empire owner = service.Owner;
			if (owner == null || owner.Index != order.EmpireIndex)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: EmpireIndex is invalid.", new object[]
				{
					base.GetType(),
					((object)order).GetType()
				});
				return false;
			}
			// The cost is written onto the order here, so it travels with the order even though
			// this method only checks affordability.
			order.Cost = service.GetTaxRateChangeCost(order.TaxRate, owner);
			// The cost is negated to express a withdrawal. For example, a cost of 50 becomes -50
			// EmpireMoney, which is then tested against the owner's treasury.
			float amount = -order.Cost;
			DepartmentOfTheTreasury agency = owner.GetAgency<DepartmentOfTheTreasury>();
			if (!agency.IsTransferOfResourcePossible((SimulationObject)owner, DepartmentOfTheTreasury.Resources.EmpireMoney, ref amount))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}.", new object[]
				{
					base.GetType(),
					((object)order).GetType(),
					order.Cost,
					DepartmentOfTheTreasury.Resources.EmpireMoney
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Accepts the order only if every listed GUID is valid, exists in the repository and is a
	/// ColonizedStarSystem. An empty list passes.
	/// </summary>
	private bool SetOwnershipPreprocessor(OrderSetOwnership order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The game entity repository cannot be found");
			return false;
		}
		for (int i = 0; i < order.ColonizedStarSystemGUIDs.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.ColonizedStarSystemGUIDs[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			IGameEntity gameEntity = null;
			if (!service.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The entity #{0} could not be found in the repository", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			if (!(gameEntity is ColonizedStarSystem))
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The entity #{0} is not a colonized star system", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Needs a game node at the given position and an empire index from -1 up to Empires.Length-1.
	/// With 4 empires, -1, 0, 1, 2 and 3 pass and 4 fails.
	/// </summary>
	private bool SetRootsOwnerPreprocessor(OrderSetRootsOwner order)
	{
		IPositioningService service = Services.GetService<IPositioningService>();
		global::Game.AssertNotNull(service);
		GameNode gameNode = service.GetGameNode(order.NodePosition);
		if (gameNode == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GameNode#{2}", new object[]
			{
				base.GetType(),
				((object)order).GetType(),
				order.NodePosition
			});
			return false;
		}
		if (order.EmpireIndex < -1 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex", new object[]
			{
				base.GetType(),
				((object)order).GetType()
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Each property entry must point to an existing entity that is a SimulationObjectWrapper and
	/// has the named property. The first bad entry rejects the whole order.
	/// </summary>
	private bool SetSimulationPropertyPreprocessor(OrderSetSimulationProperty order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service);
		for (int i = 0; i < order.PropertyInfos.Count; i++)
		{
			OrderSetSimulationProperty.PropertyInfo propertyInfo = order.PropertyInfos[i];
			IGameEntity gameEntity;
			if (!service.TryGetValue(propertyInfo.EntityGUID, out gameEntity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GameEntity #{2}", new object[]
				{
					base.GetType(),
					((object)order).GetType(),
					propertyInfo.EntityGUID
				});
				return false;
			}
			SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
			if (simulationObjectWrapper == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a SimulationObjectWrapper", new object[]
				{
					base.GetType(),
					((object)order).GetType(),
					gameEntity
				});
				return false;
			}
			// Setting ship health on a Garrison skips the HasProperty check and is accepted as
			// long as the entity exists and is a wrapper.
			if (propertyInfo.PropertyName == SimulationProperties.Ship.Health && simulationObjectWrapper is Garrison)
			{
				continue;
			}
			if (!simulationObjectWrapper.HasProperty(propertyInfo.PropertyName))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} does not have the property '{3}'", new object[]
				{
					base.GetType(),
					((object)order).GetType(),
					gameEntity,
					propertyInfo.PropertyName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Checks that the named anomaly definition exists and that every target can hold an anomaly. A
	/// missing repository or database rejects the order instead of asserting.
	/// </summary>
	private bool SpawnAnomalyPreprocessor(OrderSpawnAnomaly order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The game entity repository cannot be found");
			return false;
		}
		// The anomaly definition is resolved by name before any target is examined, so an unknown
		// name fails even when the target list is empty.
		IDatabase<AnomalyDefinition> database = Databases.GetDatabase<AnomalyDefinition>(false);
		if (database == null)
		{
			Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "Could not find the anomaly database");
			return false;
		}
		AnomalyDefinition anomalyDefinition;
		if (!database.TryGetValue(order.AnomalyDefinitionName, out anomalyDefinition))
		{
			Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "anomaly {0} not found in the anomaly database", new object[]
			{
				order.AnomalyDefinitionName
			});
			return false;
		}
		// Each target must have a valid GUID, be found in the repository and implement
		// IAnomalyHolder.
		for (int i = 0; i < order.Targets.Length; i++)
		{
			GameEntityGUID gameEntityGUID = order.Targets[i];
			if (!gameEntityGUID.IsValid)
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "One of the targets has an invalid GUID #{0}.", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			IGameEntity gameEntity = null;
			if (!service.TryGetValue(gameEntityGUID, out gameEntity))
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The entity #{0} could not be found in the repository", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
			if (!(gameEntity is IAnomalyHolder))
			{
				Diagnostics.LogError(Cyrotor.Diagnostics.Flags.GameKernelInterface, "The entity #{0} is not an anomaly holder", new object[]
				{
					gameEntityGUID
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Validates the empire and node, then assigns the backdoor its entity GUID on the order.
	/// </summary>
	private bool SpawnHackingOperationBackdoorPreprocessor(OrderSpawnHackingOperationBackdoor order)
	{
		// Unlike the roots preprocessor, -1 is not allowed here. The index must be
		// 0..Empires.Length-1.
		if (order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid EmpireIndex", new object[]
			{
				base.GetType(),
				((object)order).GetType()
			});
			return false;
		}
		IPositioningService service = Services.GetService<IPositioningService>();
		global::Game.AssertNotNull(service);
		GameNode gameNode = service.GetGameNode(order.NodePosition);
		if (gameNode == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid NodePosition", new object[]
			{
				base.GetType(),
				((object)order).GetType()
			});
			return false;
		}
		IGameEntityRepositoryService service2 = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service2);
		// The GUID is generated only after the empire and node checks pass. It is stored on the
		// order, and an invalid generated GUID still rejects the order.
		order.BackdoorGUID = service2.GenerateGUID();
		if (!order.BackdoorGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[]
			{
				base.GetType(),
				((object)order).GetType()
			});
			return false;
		}
		return true;
	}
}
