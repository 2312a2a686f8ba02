using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, System.Collections.IEnumerable
{
	private IEnumerator CreateExploitedStarSystemProcessor(OrderCreateExploitedStarSystem order)
	{
		IGameEntityRepositoryService repository = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(repository);
		// At least one planet GUID is required. An empty array fails before any lookups.
		if (order.ColonizedPlanetsGUIDs.Length <= 0)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: No PlanetGUIDs...", new object[2] { empire, order.GetType() });
			yield break;
		}
		if (!repository.TryGetValue<StarSystemNode>(order.StarSystemNodeGUID, out var sourceNode))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.StarSystemNodeGUID });
			yield break;
		}
		if (!repository.TryGetValue<Mothership>(order.MothershipGUID, out var mothership))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.MothershipGUID });
			yield break;
		}
		Fleet fleet = mothership.Garrison as Fleet;
		if (fleet == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Mothership#{2} is not in a Fleet", new object[3] { empire, order.GetType(), order.MothershipGUID });
			yield break;
		}
		// The mothership is attached only when creation returned a system. The empire refresh and
		// trade notification run either way.
		ExploitedStarSystem exploitedStarSystem = CreateExploitedStarSystem(sourceNode, mothership, order.ExploitedStarSystemGUID, order.HangarGUID, order.ColonizedPlanetsGUIDs, out Empire systemEmpire);
		if (exploitedStarSystem != null)
		{
			mothership.AttachToSystem(exploitedStarSystem, systemEmpire);
		}
		((SimulationObjectWrapper)base.Empire).Refresh(false);
		ITradingManagementService tradingService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingService);
		tradingService.NotifyColonizationChanged();
	}

	private bool CreateTimeBubblePreprocessor(OrderCreateTimeBubble order)
	{
		IDatabase<TimeBubbleDefinition> databaseTimeBubbleDefinition = Databases.GetDatabase<TimeBubbleDefinition>(false);
		TimeBubbleDefinition timeBubbleDefinition = databaseTimeBubbleDefinition.GetValue(order.DefinitionName);
		if (timeBubbleDefinition == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TimeBubbleDefinition '{2}'", new object[3] { base.Empire, order.GetType(), order.DefinitionName });
			return false;
		}
		// A missing definition leaves stock at 0, which fails the check below.
		TimeBubblesStock.TryGetValue(timeBubbleDefinition, out var stock);
		if (stock < 1)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Insufficient {2} stock", new object[3] { base.Empire, order.GetType(), order.DefinitionName });
			return false;
		}
		IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!repositoryService.TryGetValue<GameNode>(order.NodeGUID, out var gameNode))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.NodeGUID });
			return false;
		}
		DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(departmentOfForeignAffairs);
		if (!departmentOfForeignAffairs.CanPlaceTimeBubble(gameNode, null))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot place bubble now.", new object[2] { empire, order.GetType() });
			return false;
		}
		// The GUID is assigned at preprocess so the processor creates the bubble under a known
		// identifier.
		Game.Assert(gameEntityRepository.IsAlive && gameEntityRepository.Target != null);
		order.GUID = gameEntityRepository.Target.GenerateGUID();
		if (!order.GUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[2] { empire, order.GetType() });
			return false;
		}
		return true;
	}

	private IEnumerator CreateTimeBubbleProcessor(OrderCreateTimeBubble order)
	{
		IDatabase<TimeBubbleDefinition> databaseTimeBubbleDefinition = Databases.GetDatabase<TimeBubbleDefinition>(false);
		TimeBubbleDefinition timeBubbleDefinition = databaseTimeBubbleDefinition.GetValue(order.DefinitionName);
		if (timeBubbleDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TimeBubbleDefinition '{2}'", new object[3] { base.Empire, order.GetType(), order.DefinitionName });
			yield break;
		}
		IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!repositoryService.TryGetValue<GameNode>(order.NodeGUID, out var gameNode))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.NodeGUID });
			yield break;
		}
		// Stock was checked during preprocessing. Here it is decremented without a further bounds
		// check.
		Game.Assert(TimeBubblesStock.ContainsKey(timeBubbleDefinition));
		TimeBubblesStock[timeBubbleDefinition]--;
		CreateTimeBubble(order.GUID, timeBubbleDefinition, gameNode);
	}

	private bool DecolonizePreprocessor(OrderDecolonize order)
	{
		if (!order.ColonizeStarSystemGUID.IsValid)
		{
			Game.LogError("Preprocessor failed because the star system GUID is not valid.");
			return false;
		}
		if (!gameEntityRepository.Target.TryGetValue(order.ColonizeStarSystemGUID, out var gameEntity))
		{
			Game.LogError("Preprocessor failed because the star system could not be found in the repository.");
			return false;
		}
		ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			Game.LogError("Preprocessor failed because the star system entity is not of type ColonizedStarSystem.");
			return false;
		}
		if (colonizedStarSystem.Empire != base.Empire)
		{
			Game.LogError("Preprocessor failed because the star system is not owned by this empire.");
			return false;
		}
		// Empires with HasSuperColonizer never get a colony ship. The flag is cleared here so the
		// processor skips that branch too.
		if (empire.HasSuperColonizer)
		{
			order.SpawnColonyShip = false;
		}
		if (order.SpawnColonyShip)
		{
			string defaultColonizerShipDesignName = (string)Runtime.Registry.GetValue<string>((StaticString)"Gameplay/Empire/Agencies/DepartmentOfDefense/GenericColonyShipDesign");
			if (string.IsNullOrEmpty(defaultColonizerShipDesignName))
			{
				Game.LogError("Preprocessor failed because there's not generic colony ship design set in registry.");
				return false;
			}
			DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
			ShipDesign defaultColonizerShipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, (StaticString)defaultColonizerShipDesignName);
			// A new design GUID and model are reserved only when no design exists yet or the
			// existing one has been revised. Otherwise ShipDesignGUID stays invalid and the
			// processor reuses the available design.
			if (defaultColonizerShipDesign == null)
			{
				order.ShipDesignGUID = gameEntityRepository.Target.GenerateGUID();
				// NextModel is static and post-incremented, so each reservation takes a fresh
				// model number.
				order.ShipDesignModel = ShipDesign.NextModel++;
			}
			else if (defaultColonizerShipDesign.Revision > 0)
			{
				order.ShipDesignGUID = gameEntityRepository.Target.GenerateGUID();
				order.ShipDesignModel = defaultColonizerShipDesign.Model;
			}
			// The GUIDs are generated in the preprocessor so the processor can create entities
			// with identifiers already fixed in the order.
			order.ColonyShipGUID = gameEntityRepository.Target.GenerateGUID();
			if (!order.ColonyShipGUID.IsValid)
			{
				Game.LogError("Preprocessor failed because the generated GUID is not valid.");
				return false;
			}
			order.ColonyFleetGUID = gameEntityRepository.Target.GenerateGUID();
			if (!order.ColonyFleetGUID.IsValid)
			{
				Game.LogError("Preprocessor failed because the generated GUID is not valid.");
				return false;
			}
		}
		if (order.RefoundOutpostBuyout)
		{
			// The refund amount is fixed when the order is preprocessed, not when it is applied.
			order.RefoundOutpostBuyoutAmount = DepartmentOfTheTreasury.GetOutpostBuyoutRefound(null, empire);
		}
		return true;
	}

	private IEnumerator DecolonizeProcessor(OrderDecolonize order)
	{
		if (!order.ColonizeStarSystemGUID.IsValid)
		{
			Game.LogError("Processor failed because the star system GUID is not valid.");
			yield break;
		}
		if (!gameEntityRepository.Target.TryGetValue(order.ColonizeStarSystemGUID, out var gameEntity))
		{
			Game.LogError("Processor failed because the star system could not be found in the repository.");
			yield break;
		}
		ColonizedStarSystem colonizedStarSystem = gameEntity as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			Game.LogError("Processor failed because the star system entity is not of type ColonizedStarSystem.");
			yield break;
		}
		if (order.SpawnColonyShip)
		{
			if (!order.ColonyShipGUID.IsValid)
			{
				Game.LogError("Processor failed because the colony ship GUID is not valid.");
				yield break;
			}
			if (!order.ColonyFleetGUID.IsValid)
			{
				Game.LogError("Processor failed because the colony fleet GUID is not valid.");
				yield break;
			}
			string colonizerShipDesignName = null;
			IDatabase<FactionTrait> factionTraitDatabase = Databases.GetDatabase<FactionTrait>(true);
			FactionTrait faction = null;
			// The faction affinity's colonizer design is preferred. The registry's generic design
			// is only the fallback when the affinity gives no name.
			if (factionTraitDatabase.TryGetValue((StaticString)empire.Faction.Affinity, out faction))
			{
				FactionAffinity affinity = faction as FactionAffinity;
				Game.AssertNotNull(affinity);
				colonizerShipDesignName = (string)affinity.DefaultColonizerShipDesignName;
			}
			if (string.IsNullOrEmpty(colonizerShipDesignName))
			{
				colonizerShipDesignName = (string)Runtime.Registry.GetValue<string>((StaticString)"Gameplay/Empire/Agencies/DepartmentOfDefense/GenericColonyShipDesign");
				if (string.IsNullOrEmpty(colonizerShipDesignName))
				{
					Game.LogError("Processor failed because There's not generic colony ship design set in registry.");
					yield break;
				}
			}
			DepartmentOfDefense departmentOfDefense = base.Empire.GetAgency<DepartmentOfDefense>();
			ShipDesign colonyShipDesign = null;
			// An invalid ShipDesignGUID means the preprocessor chose to reuse an existing design.
			// A valid one means a new design is built, registered and added before the ship is
			// made.
			if (!order.ShipDesignGUID.IsValid)
			{
				colonyShipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(departmentOfDefense.AvailableShipDesigns, (StaticString)colonizerShipDesignName);
			}
			else
			{
				colonyShipDesign = departmentOfDefense.CreateShipDesignFromDefinitionName(order.ShipDesignGUID, order.ShipDesignModel, 0u, (StaticString)colonizerShipDesignName);
				departmentOfDefense.RegisterShipDesign(colonyShipDesign);
				departmentOfDefense.AddShipDesign(colonyShipDesign);
			}
			if (colonyShipDesign == null)
			{
				Game.LogError("Processor failed because There's not generic colony ship design could not be found in repository.");
				yield break;
			}
			Fleet fleet = departmentOfDefense.CreateFleet(order.ColonyFleetGUID, colonizedStarSystem.NodePosition, false, null, false);
			Ship colonyShip = departmentOfDefense.CreateShipInGarrison(order.ColonyShipGUID, colonyShipDesign, fleet, false, true);
			colonyShip.ComputeIndustryCost(empire);
			// Population boards after the ship exists and its industry cost is computed. All of
			// this happens before the system is removed at the end.
			departmentOfDefense.BoardPopulationOnShip(colonyShip, fleet);
		}
		// A failed refund is logged, but decolonization still goes ahead.
		if (order.RefoundOutpostBuyout && !departmentOfTheTreasury.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.RefoundOutpostBuyoutAmount))
		{
			Game.LogError("Could not transfer {0} {1} to Empire#{2}.", new object[3]
			{
				order.RefoundOutpostBuyoutAmount,
				DepartmentOfTheTreasury.Resources.EmpireMoney,
				base.Empire.Index
			});
		}
		IEventService eventService = Services.GetService<IEventService>();
		eventService.Notify(new ScoreProviderEvent(colonizedStarSystem.Empire, ScoreProviderEvent.SystemDecolonized));
		// A negative index means no empire captured the outpost, so the plain decolonized event is
		// sent instead.
		if (order.EmpireThatCapturedTheOutpostIndex >= 0)
		{
			Empire empireThatCapturedTheOutpost = ((Game)gameService.Target.Game).Empires[order.EmpireThatCapturedTheOutpostIndex];
			eventService.Notify(new EventOutpostAbandonned(empire, empireThatCapturedTheOutpost, colonizedStarSystem));
		}
		else
		{
			eventService.Notify(new EventSystemDecolonized(empire, colonizedStarSystem));
		}
		// Removal comes last because the events above still reference colonizedStarSystem.
		RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
	}

	private bool DeliverPopulationPreprocessor(OrderDeliverPopulation order)
	{
		if (!gameEntityRepository.Target.TryGetValue<Fleet>(order.FleetGUID, out var fleet))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.FleetGUID });
			return false;
		}
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.SystemGUID, out var system))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.SystemGUID });
			return false;
		}
		// Each ship is capped by what the system still has room for, not by what it carries. Ships
		// earlier in ShipsIncludingHero fill the room first; once room reaches zero, later ships
		// deliver nothing.
		List<OrderDeliverPopulation.DeliveryInfo> deliveryInfos = new List<OrderDeliverPopulation.DeliveryInfo>();
		List<TransitingPopulation> populations = new List<TransitingPopulation>();
		// Free room in the system. For example, a maximum of 10 with 7 present leaves 3, so two
		// ships carrying 2 each deliver 2 and then 1.
		int availablePopulationCount = system.MaximumPopulationCount - system.PopulationCount;
		float availableGrowthStock = system.MaximumSystemGrowthStock - system.SystemGrowthStock;
		foreach (Ship ship in fleet.ShipsIncludingHero)
		{
			OrderDeliverPopulation.DeliveryInfo deliveryInfo = new OrderDeliverPopulation.DeliveryInfo();
			deliveryInfo.ShipGUID = ship.GUID;
			// Growth follows the same rule. With 5 room left, a ship carrying 8 gives 5 and every
			// later ship gives 0.
			float growthStock = Math.Min(availableGrowthStock, ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock));
			deliveryInfo.GrowthStock = growthStock;
			availableGrowthStock -= growthStock;
			// The list is reused for each ship, so it must be cleared before collecting this
			// ship's share. ToArray below copies it out before the next ship runs.
			populations.Clear();
			if (ship.PopulationOnBoard != null)
			{
				for (int i = 0; i < ship.PopulationOnBoard.Length; i++)
				{
					TransitingPopulation transitingPopulation = ship.PopulationOnBoard[i];
					// Only the delivered part is recorded, as a new TransitingPopulation. The one
					// on board keeps its full count until the processor subtracts.
					int deliveredCount = Math.Min(availablePopulationCount, transitingPopulation.Count);
					if (deliveredCount > 0)
					{
						availablePopulationCount -= deliveredCount;
						populations.Add(new TransitingPopulation(transitingPopulation.Affinity, deliveredCount, false));
					}
				}
			}
			deliveryInfo.Populations = populations.ToArray();
			// Ships with nothing to hand over are left out of the order. An empty DeliveryInfos
			// array fails the whole order below.
			if (deliveryInfo.GrowthStock > 0f || deliveryInfo.Populations.Length > 0)
			{
				deliveryInfos.Add(deliveryInfo);
			}
		}
		if (deliveryInfos.Count == 0)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There is nothing to deliver", new object[2] { empire, order.GetType() });
			return false;
		}
		order.DeliveryInfos = deliveryInfos.ToArray();
		return true;
	}

	private IEnumerator DeliverPopulationProcessor(OrderDeliverPopulation order)
	{
		if (!gameEntityRepository.Target.TryGetValue<Fleet>(order.FleetGUID, out var fleet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.FleetGUID });
			yield break;
		}
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.SystemGUID, out var system))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.SystemGUID });
			yield break;
		}
		DepartmentOfLabour departmentOfLabour = fleet.Empire.GetAgency<DepartmentOfLabour>();
		Game.AssertNotNull(departmentOfLabour);
		AutomatedDeliveryFleetAction automatedDeliveryFleetAction = departmentOfLabour.GetEntityActionByEntityAndType<AutomatedDeliveryFleetAction>(fleet);
		// IsDelivering is set while transfers run and cleared at the end, together with
		// HasPendingDeliveryOrder. An early yield break inside the loop leaves both flags as they
		// were set here.
		if (automatedDeliveryFleetAction != null)
		{
			automatedDeliveryFleetAction.IsDelivering = true;
		}
		// The shipping list starts as a copy of the ship's population array. Entries are removed
		// from the copy, never from PopulationOnBoard itself, because that array is being
		// iterated.
		List<TransitingPopulation> remainingPopulations = new List<TransitingPopulation>();
		for (int i = 0; i < order.DeliveryInfos.Length; i++)
		{
			OrderDeliverPopulation.DeliveryInfo deliveryInfo = order.DeliveryInfos[i];
			if (!gameEntityRepository.Target.TryGetValue<Ship>(deliveryInfo.ShipGUID, out var ship))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), deliveryInfo.ShipGUID });
				yield break;
			}
			if (ship.PopulationOnBoard != null)
			{
				int count = 0;
				remainingPopulations.Clear();
				remainingPopulations.AddRange(ship.PopulationOnBoard);
				for (int j = 0; j < ship.PopulationOnBoard.Length; j++)
				{
					TransitingPopulation transitingPopulation = ship.PopulationOnBoard[j];
					TransitingPopulation deliveredPopulation = null;
					// Matching is by affinity, and only the first entry per affinity counts. This
					// relies on the preprocessor producing one delivered entry per on-board entry.
					for (int k = 0; k < deliveryInfo.Populations.Length; k++)
					{
						if (transitingPopulation.Affinity == deliveryInfo.Populations[k].Affinity)
						{
							deliveredPopulation = deliveryInfo.Populations[k];
							break;
						}
					}
					if (deliveredPopulation != null)
					{
						TransferPopulationOnStarSystem(system, deliveredPopulation.Affinity, deliveredPopulation.Count, deliveredPopulation);
						// The count is subtracted from the object on board. The processor never
						// clamps it, so it relies on the preprocessor having capped deliveredCount
						// at the carried count.
						transitingPopulation.Count -= deliveredPopulation.Count;
						if (transitingPopulation.Count == 0)
						{
							transitingPopulation.Dispose();
							remainingPopulations.Remove(transitingPopulation);
						}
						else
						{
							// Survivors are re-bound to this ship and counted toward the ship's
							// automated population property. Emptied ones are disposed of and
							// dropped from the array.
							transitingPopulation.Ship = ship;
							count += transitingPopulation.Count;
						}
					}
					else
					{
						count += transitingPopulation.Count;
					}
				}
				ship.SetPopulationOnBoard(remainingPopulations.ToArray());
				// The count is recomputed from what is left so the property matches the new
				// PopulationOnBoard.
				ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipPopulationCount, count);
			}
			// Growth uses the amount fixed at preprocess time. The ship's stock is reduced by
			// exactly what was sent to the system.
			system.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, deliveryInfo.GrowthStock, true);
			float automatedShipGrowthStock = ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock);
			ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipGrowthStock, automatedShipGrowthStock - deliveryInfo.GrowthStock);
		}
		fleet.Refresh(false);
		fleet.OnVisualChanged();
		if (automatedDeliveryFleetAction != null)
		{
			automatedDeliveryFleetAction.IsDelivering = false;
			automatedDeliveryFleetAction.HasPendingDeliveryOrder = false;
		}
	}

	private bool DestroyGhostPlanetPreprocessor(OrderDestroyGhostPlanet order)
	{
		if (!gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(order.ColonizedPlanetGUID, out var entity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ColonizedPlanet#{2}", new object[3] { empire, order.GetType(), order.ColonizedPlanetGUID });
			return false;
		}
		if (entity.ColonizedStarSystem.State != StarSystemState.Ghost)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ghost system", new object[3] { empire, order.GetType(), entity.ColonizedStarSystem });
			return false;
		}
		return true;
	}

	private IEnumerator DestroyGhostPlanetProcessor(OrderDestroyGhostPlanet order)
	{
		if (!gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(order.ColonizedPlanetGUID, out var colonizedPlanet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ColonizedPlanet#{2}", new object[3] { empire, order.GetType(), order.ColonizedPlanetGUID });
			yield break;
		}
		// The planet is captured before RemoveColonizedPlanet so the event and node notification
		// can still reach it.
		Planet planet = colonizedPlanet.Planet;
		Game.AssertNotNull(planet);
		RemoveColonizedPlanet(colonizedPlanet);
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.Notify(new EventGhostPlanetLost(empire, planet));
		planet.StarSystemNode.NotifyColonizationChanged();
	}

	private bool DestroyGhostSystemPreprocessor(OrderDestroyGhostSystem order)
	{
		// Ghost systems use the same checks as decolonizing, including ownership and colony ship
		// GUID setup.
		if (!DecolonizePreprocessor(order))
		{
			return false;
		}
		return true;
	}

	private IEnumerator DestroyGhostSystemProcessor(OrderDestroyGhostSystem order)
	{
		if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizeStarSystemGUID, out var system) && system == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ColonizedStarSystem #{2}", new object[3] { empire, order.GetType(), order.ColonizeStarSystemGUID });
			yield break;
		}
		// The node is read before DecolonizeProcessor runs, since that removes the system; the
		// lost-system event is sent with it afterward.
		GameNode node = system.Node;
		Game.AssertNotNull(node);
		yield return DecolonizeProcessor(order);
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.Notify(new EventGhostSystemLost(empire, node));
	}

	private bool DestroyTimeBubblePreprocessor(OrderDestroyTimeBubble order)
	{
		if (!order.TimeBubbleGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Time bubble GUID is invalid", new object[2] { base.Empire, order.GetType() });
			return false;
		}
		IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!repositoryService.TryGetValue<TimeBubble>(order.TimeBubbleGUID, out var timeBubble))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.TimeBubbleGUID });
			return false;
		}
		// Ownership is compared by empire index, and the check is repeated in the processor.
		if (timeBubble.Empire.Index != base.Empire.Index)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot destroy time bubbles from other empires", new object[3] { empire, order.GetType(), order.TimeBubbleGUID });
			return false;
		}
		return true;
	}

	private IEnumerator DestroyTimeBubbleProcessor(OrderDestroyTimeBubble order)
	{
		if (!order.TimeBubbleGUID.IsValid)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Time bubble GUID is invalid", new object[2] { base.Empire, order.GetType() });
			yield break;
		}
		IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (!repositoryService.TryGetValue<TimeBubble>(order.TimeBubbleGUID, out var timeBubble))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[3] { empire, order.GetType(), order.TimeBubbleGUID });
			yield break;
		}
		if (timeBubble.Empire.Index != base.Empire.Index)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot destroy time bubbles from other empires", new object[3] { empire, order.GetType(), order.TimeBubbleGUID });
			yield break;
		}
		DestroyTimeBubble(timeBubble);
	}
}
