/*
 * Validates and carries out two kinds of empire orders. The first sends an automated ship carrying
 * population or growth from an origin system, or a raw map position, to a colonized destination
 * system. The second moves ships, and optionally a hero, into an existing or a new garrison. Each
 * preprocessor checks the order against current game state, returns false with a logged warning on
 * the first failed check, and writes freshly generated GUIDs back into the order.
 * SendAutomatedShipProcessor, a coroutine, uses those GUIDs to create the fleet, ship design and
 * ship, deduct the cost chosen by the order's cost type and load traitor populations aboard. The
 * send preprocessor also posts an OrderStartAutomatedFleetAction naming the fleet GUID it
 * generated, and the transfer preprocessor may post a privateer action naming the new destination
 * fleet GUID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Checks an automated-ship order before it is processed and, on success, writes the design,
	/// fleet and ship GUIDs that SendAutomatedShipProcessor later creates entities under. Returns
	/// false on the first failed check.
	/// </summary>
	private bool SendAutomatedShipPreprocessor(OrderSendAutomatedShip order)
	{
		// Every lookup and GUID generation below goes through this service's Target, so it must be
		// alive.
		Game.Assert(this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive);
		ColonizedStarSystem destinationSystem;
		// The destination must resolve to a ColonizedStarSystem: it is the path target and, for
		// outpost migration costs, the holder of the stock being paid.
		if (!this.gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.DestinationSystemGUID, out destinationSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.DestinationSystemGUID
			});
			return false;
		}
		// The order's raw position is the default origin. It is replaced by the origin system's
		// position when an origin system GUID is given, and is the only origin when none is.
		NodePosition originNodePosition = order.OriginNodePosition;
		if (order.OriginSystemGUID.IsValid)
		{
			ColonizedStarSystem originSystem;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.OriginSystemGUID, out originSystem))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					this.empire,
					order.GetType(),
					order.OriginSystemGUID
				});
				return false;
			}
			// Any value other than -1 means an empire is planning an encounter on the origin node,
			// and the ship may not leave from there.
			if (originSystem.Node.EmpirePlanningEncounterIndex != -1)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire #{2} is planning an attack on {3}", new object[]
				{
					this.empire,
					order.GetType(),
					originSystem.Node.EmpirePlanningEncounterIndex,
					originSystem.Node
				});
				return false;
			}
			originNodePosition = originSystem.NodePosition;
			// An explicit GrowthStock of zero on a non-free order means the full growth range of
			// the origin. With limits of 20 and 100 the cost becomes 100 - 20 = 80. The order
			// itself is not updated, so the processor repeats this computation.
			float growthCost = order.GrowthStock;
			if (growthCost == 0f && order.CostType != OrderSendAutomatedShip.AutomatedShipCostType.Free)
			{
				float minGrowth;
				float maxGrowth;
				originSystem.GetGrowthLimits(out minGrowth, out maxGrowth);
				growthCost = maxGrowth - minGrowth;
			}
			// Only the chosen cost type's resource is checked. Free, or any type without a case,
			// passes with no cost check.
			switch (order.CostType)
			{
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemPopulation:
				// Each requested affinity must exist on the origin with at least the requested
				// count. For example, asking for 3 of an affinity that has 2 fails.
				for (int i = 0; i < order.TransitingPopulation.Length; i++)
				{
					Population originPopulation = originSystem.GetPopulationByAffinity(order.TransitingPopulation[i].Affinity);
					if (originPopulation == null || originPopulation.Count < order.TransitingPopulation[i].Count)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot transfer {2} {3}", new object[]
						{
							this.empire,
							order.GetType(),
							order.TransitingPopulation[i].Count,
							order.TransitingPopulation[i].Affinity
						});
						return false;
					}
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SpaceportPopulation:
				// Only the spaceport's existence and the listed counts are checked here. The
				// processor moves every spaceport population, not just the listed ones.
				if (originSystem.Spaceport == null)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Origin system #{2} has no spaceport", new object[]
					{
						this.empire,
						order.GetType(),
						order.OriginSystemGUID
					});
					return false;
				}
				for (int k = 0; k < order.TransitingPopulation.Length; k++)
				{
					Population originSpaceportPopulation = originSystem.Spaceport.GetPopulationByAffinity(order.TransitingPopulation[k].Affinity);
					if (originSpaceportPopulation == null || originSpaceportPopulation.Count < order.TransitingPopulation[k].Count)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot transfer {2} {3}", new object[]
						{
							this.empire,
							order.GetType(),
							order.TransitingPopulation[k].Count,
							order.TransitingPopulation[k].Affinity
						});
						return false;
					}
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemGrowth:
				// The stock must cover the cost derived above, e.g. a stock of 70 against a cost
				// of 80 fails.
				if (originSystem.SystemGrowthStock < growthCost)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} SystemGrowth", new object[]
					{
						this.empire,
						order.GetType(),
						growthCost
					});
					return false;
				}
				break;
			// Both the migration growth stock and the listed populations must suffice.
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemMigrationGrowthAndPopulation:
				if (originSystem.SystemMigrationGrowthStock < growthCost)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} SystemMigrationGrowth", new object[]
					{
						this.empire,
						order.GetType(),
						growthCost
					});
					return false;
				}
				for (int j = 0; j < order.TransitingPopulation.Length; j++)
				{
					Population originMigrationPopulation = originSystem.GetPopulationByAffinity(order.TransitingPopulation[j].Affinity);
					if (originMigrationPopulation == null || originMigrationPopulation.Count < order.TransitingPopulation[j].Count)
					{
						Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot transfer {2} {3}", new object[]
						{
							this.empire,
							order.GetType(),
							order.TransitingPopulation[j].Count,
							order.TransitingPopulation[j].Affinity
						});
						return false;
					}
				}
				break;
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemOutpostMigrationGrowth:
				// This cost is paid from the destination's outpost migration flux rather than from
				// the origin, so a destination without a flux is rejected before its stock is
				// read.
				if (destinationSystem.OutpostMigrationFlux == null)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no OutpostMigrationFlux", new object[]
					{
						this.empire,
						order.GetType(),
						destinationSystem
					});
					return false;
				}
				if (destinationSystem.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock < growthCost)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} SystemOutpostMigrationGrowthStock", new object[]
					{
						this.empire,
						order.GetType(),
						growthCost
					});
					return false;
				}
				// Only this cost type also checks the destination's cap on incoming automated
				// ships.
				if (destinationSystem.HasReachedMaximumIncomingShips)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There are already enough AutomatedShips for {2}", new object[]
					{
						this.empire,
						order.GetType(),
						destinationSystem
					});
					return false;
				}
				break;
			}
		}
		// Reached with either a system position or the order's own position. An invalid value here
		// means the order carries neither.
		if (!originNodePosition.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Missing origin arguments", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		// The path is computed with this empire's pathfinding data. Only its existence matters,
		// and the route itself is not kept.
		PathfindingData pathfindingData = new PathfindingData(this.empire);
		PathfindingRequestSettings settings = new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder, 0L);
		IPathfindingService service = Services.GetService<IPathfindingService>();
		Game.AssertNotNull(service);
		GalaxyPath galaxyPath = service.FindPath(pathfindingData, originNodePosition, destinationSystem.NodePosition, settings);
		if (galaxyPath == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find a path between GameNode#{2} and {3}", new object[]
			{
				this.empire,
				order.GetType(),
				originNodePosition,
				destinationSystem.Node
			});
			return false;
		}
		// The automated ship's design name comes from the empire's faction affinity trait. The
		// processor looks it up the same way, so both must find the same definition.
		IDatabase<FactionTrait> factionTraitDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<FactionTrait>(false);
		FactionTrait factionTrait = null;
		if (!factionTraitDatabase.TryGetValue(this.empire.Faction.Affinity, out factionTrait))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find FactionTrait {2}", new object[]
			{
				this.empire,
				order.GetType(),
				this.empire.Faction.Affinity
			});
			return false;
		}
		FactionAffinity factionAffinity = factionTrait as FactionAffinity;
		Game.AssertNotNull(factionAffinity);
		IDatabase<ShipDesignDefinition> shipDesignDefinitionDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ShipDesignDefinition>(false);
		ShipDesignDefinition shipDesignDefinition;
		if (!shipDesignDefinitionDatabase.TryGetValue(factionAffinity.AutomatedShipShipDesignName, out shipDesignDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not find ShipDesignDefinition {2}", new object[]
			{
				this.empire,
				order.GetType(),
				factionAffinity.AutomatedShipShipDesignName
			});
			return false;
		}
		// There are three design cases. If no design with this definition is available, a new GUID
		// and a model number from the shared ShipDesign.NextModel counter are reserved; the
		// counter is read, then incremented. If an available design has a revision above zero, it
		// gets a new GUID but keeps its model. If an available design is at revision 0,
		// ShipDesignGUID is left as the order carries it, and the processor reuses the existing
		// design when that GUID is not valid.
		ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, shipDesignDefinition.Name);
		if (shipDesignByDefinitionName == null)
		{
			order.ShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			order.ShipDesignModel = ShipDesign.NextModel++;
		}
		else if (shipDesignByDefinitionName.Revision > 0u)
		{
			order.ShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			order.ShipDesignModel = shipDesignByDefinitionName.Model;
		}
		// Fleet and ship GUIDs are generated here rather than in the processor, so that the order
		// carries them and the follow-up order below can name the fleet.
		order.FleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.FleetGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		order.ShipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.ShipGUID.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		// This order refers to a fleet that SendAutomatedShipProcessor creates under
		// order.FleetGUID, so both must keep using that same GUID.
		Order startAutomatedFleetActionOrder = new OrderStartAutomatedFleetAction(this.empire.Index, order.FleetGUID, order.DestinationSystemGUID);
		this.empire.PlayerControllers.Server.PostOrder(startAutomatedFleetActionOrder);
		return true;
	}

	/// <summary>
	/// Coroutine that carries out a validated automated-ship order. It yields no values and stops
	/// early with a logged error on any missing entity or definition. Its steps run in order:
	/// resolve origin and destination, create the fleet, obtain the design, build the ship, pay the
	/// cost, load population and traitors, then attach the ship and refresh state.
	/// </summary>
	private IEnumerator SendAutomatedShipProcessor(OrderSendAutomatedShip order)
	{
		NodePosition originPosition = order.OriginNodePosition;
		ColonizedStarSystem originStarSystem = null;
		// Uses the same origin fallback as the preprocessor: the system's position overrides the
		// order's raw position.
		if (order.OriginSystemGUID.IsValid)
		{
			if (!this.gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.OriginSystemGUID, out originStarSystem))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
				{
					this.empire,
					order.GetType(),
					order.OriginSystemGUID
				});
				yield break;
			}
			originPosition = originStarSystem.NodePosition;
		}
		if (!originPosition.IsValid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Missing origin arguments", new object[]
			{
				this.empire,
				order.GetType()
			});
			yield break;
		}
		ColonizedStarSystem destinationStarSystem;
		if (!this.gameEntityRepositoryService.Target.TryGetValue<ColonizedStarSystem>(order.DestinationSystemGUID, out destinationStarSystem))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.DestinationSystemGUID
			});
			yield break;
		}
		IDatabase<SimulationDescriptor> descriptorDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(descriptorDatabase);
		SimulationDescriptor fleetDescriptor;
		if (!descriptorDatabase.TryGetValue(Fleet.AutomatedFleetDescriptorName, out fleetDescriptor))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not find SimulationDescriptor {2}", new object[]
			{
				this.empire,
				order.GetType(),
				Fleet.AutomatedFleetDescriptorName
			});
			yield break;
		}
		// The fleet is created at the origin under the GUID reserved by the preprocessor, which
		// the posted OrderStartAutomatedFleetAction also names.
		Fleet fleet = this.CreateFleet(order.FleetGUID, originPosition, true, fleetDescriptor, false);
		IDatabase<FactionTrait> traitDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<FactionTrait>(false);
		FactionTrait factionTrait = null;
		if (!traitDatabase.TryGetValue(this.empire.Faction.Affinity, out factionTrait))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not find FactionTrait {2}", new object[]
			{
				this.empire,
				order.GetType(),
				this.empire.Faction.Affinity
			});
			yield break;
		}
		FactionAffinity factionAffinity = factionTrait as FactionAffinity;
		Game.AssertNotNull(factionAffinity);
		ShipDesign shipDesign = null;
		GameEntityGUID shipDesignGUID = order.ShipDesignGUID;
		uint shipDesignModel = order.ShipDesignModel;
		// An invalid design GUID means the preprocessor found an existing revision-0 design, so
		// that design is looked up by name. A valid GUID means a new design is built at revision 0
		// with the reserved GUID and model, then registered and added to the available designs.
		if (!shipDesignGUID.IsValid)
		{
			shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, factionAffinity.AutomatedShipShipDesignName);
		}
		else
		{
			shipDesign = this.CreateShipDesignFromDefinitionName(shipDesignGUID, shipDesignModel, 0u, factionAffinity.AutomatedShipShipDesignName);
			this.RegisterShipDesign(shipDesign);
			this.AddShipDesign(shipDesign);
		}
		if (shipDesign == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid ShipDesign.", new object[]
			{
				this.empire,
				order.GetType()
			});
			yield break;
		}
		// The ship is built under the reserved ship GUID, and its industry cost is computed for
		// this empire.
		Ship ship = this.CreateShip(order.ShipGUID, shipDesign);
		ship.ComputeIndustryCost(this.empire);
		SimulationDescriptor descriptor;
		if (!descriptorDatabase.TryGetValue(AutomatedDeliveryFleetActionDefinition.AutomatedShipTag, out descriptor))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not find SimulationDescriptor {2}", new object[]
			{
				this.empire,
				order.GetType(),
				AutomatedDeliveryFleetActionDefinition.AutomatedShipTag
			});
			yield break;
		}
		// Tags the ship with the automated-ship descriptor, taken from the same descriptor
		// database as the fleet descriptor.
		ship.AddDescriptor(descriptor, false);
		// populationCount totals the heads carried, for the AutomatedShipPopulationCount property.
		// transferredTraitorsPopulations collects, per affinity, the traitor populations removed
		// from the origin so they can ride on the ship.
		int populationCount = 0;
		Dictionary<StaticString, List<TraitorPopulation>> transferredTraitorsPopulations = new Dictionary<StaticString, List<TraitorPopulation>>();
		if (originStarSystem != null)
		{
			// Repeats the preprocessor's derivation (limits 20 and 100 give 80), because the
			// derived cost is not stored on the order.
			float growthCost = order.GrowthStock;
			if (growthCost == 0f && order.CostType != OrderSendAutomatedShip.AutomatedShipCostType.Free)
			{
				float minGrowth;
				float maxGrowth;
				originStarSystem.GetGrowthLimits(out minGrowth, out maxGrowth);
				growthCost = maxGrowth - minGrowth;
			}
			// Population moves go through the interior department of the empire that owns the
			// origin system.
			DepartmentOfTheInterior agency = originStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
			switch (order.CostType)
			{
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemPopulation:
			{
				if (order.TransitingPopulation.Length > 0)
				{
					for (int i = 0; i < order.TransitingPopulation.Length; i++)
					{
						populationCount += order.TransitingPopulation[i].Count;
						transferredTraitorsPopulations[order.TransitingPopulation[i].Affinity] = new List<TraitorPopulation>();
						// A negative count removes population from the origin, and traitors among
						// it are appended to the list created just above for that affinity. A
						// failed removal is only logged, and its count has already been added.
						bool populationRemoved = agency.TransferPopulationOnStarSystem(originStarSystem, order.TransitingPopulation[i].Affinity, -order.TransitingPopulation[i].Count, null, false, transferredTraitorsPopulations[order.TransitingPopulation[i].Affinity]);
						if (!populationRemoved)
						{
							Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed to remove {2} on {3}", new object[]
							{
								this.empire,
								order.GetType(),
								order.TransitingPopulation[i].Affinity,
								originStarSystem
							});
						}
					}
					// The system is refreshed once after all removals rather than once per
					// affinity.
					originStarSystem.Refresh(false);
				}
				break;
			}
			case OrderSendAutomatedShip.AutomatedShipCostType.SpaceportPopulation:
			{
				// Every population in the spaceport is taken, whatever the order lists. For each
				// one, traitors are stripped into its per-affinity list, its count (read after the
				// traitors are removed) is added, and the population is disposed. The dictionary
				// is cleared after the loop rather than inside it, so the enumeration stays valid.
				foreach (KeyValuePair<StaticString, Population> populationByAffinity in originStarSystem.Spaceport.PopulationsByAffinity)
				{
					PopulationPlanet spaceportPopulation = (populationByAffinity.Value as PopulationPlanet);
					Game.AssertNotNull(spaceportPopulation);
					transferredTraitorsPopulations[populationByAffinity.Key] = new List<TraitorPopulation>();
					spaceportPopulation.RemoveTraitors(spaceportPopulation.TraitorPopulations.Count, transferredTraitorsPopulations[populationByAffinity.Key], true);
					populationCount += spaceportPopulation.Count;
					spaceportPopulation.Dispose();
				}
				originStarSystem.Spaceport.PopulationsByAffinity.Clear();
				originStarSystem.Spaceport.OnAutomatedShipSent();
				break;
			}
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemGrowth:
			{
				// A negative amount deducts the derived growth cost from the origin's stock.
				originStarSystem.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, -growthCost, true);
				break;
			}
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemMigrationGrowthAndPopulation:
			{
				// Migration growth is deducted first, then the listed populations are removed
				// exactly as in the SystemPopulation case.
				originStarSystem.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemMigrationGrowth, -growthCost, true);
				if (order.TransitingPopulation.Length > 0)
				{
					for (int j = 0; j < order.TransitingPopulation.Length; j++)
					{
						populationCount += order.TransitingPopulation[j].Count;
						transferredTraitorsPopulations[order.TransitingPopulation[j].Affinity] = new List<TraitorPopulation>();
						bool populationRemoved = agency.TransferPopulationOnStarSystem(originStarSystem, order.TransitingPopulation[j].Affinity, -order.TransitingPopulation[j].Count, null, false, transferredTraitorsPopulations[order.TransitingPopulation[j].Affinity]);
						if (!populationRemoved)
						{
							Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed to remove {2} on {3}", new object[]
							{
								this.empire,
								order.GetType(),
								order.TransitingPopulation[j].Affinity,
								originStarSystem
							});
						}
					}
					originStarSystem.Refresh(false);
				}
				break;
			}
			case OrderSendAutomatedShip.AutomatedShipCostType.SystemOutpostMigrationGrowth:
			{
				// This cost comes out of the destination's flux, and the flux's countdown to the
				// next automated ship request is reset to the system's base value.
				destinationStarSystem.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock -= growthCost;
				destinationStarSystem.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest = destinationStarSystem.BaseTurnsBeforeAutomatedShipRequest;
				break;
			}
			}
		}
		else if (order.TransitingPopulation != null)
		{
			for (int k = 0; k < order.TransitingPopulation.Length; k++)
			{
				populationCount += order.TransitingPopulation[k].Count;
			}
		}
		// The ship carries exactly the order's list. In the spaceport case, only affinities named
		// in the order can therefore pick up traitors below.
		ship.SetPopulationOnBoard(order.TransitingPopulation);
		ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipPopulationCount, (float)populationCount);
		// This property stores the order's GrowthStock as given, while the deduction above used
		// the derived growthCost.
		ship.SetPropertyBaseValue(SimulationProperties.Ship.AutomatedShipGrowthStock, order.GrowthStock);
		// Traitors are matched to passengers by affinity. The dictionary is filled only when an
		// origin system exists, so originStarSystem is non-null whenever a list is found below.
		bool transitingTraitors = false;
		for (int l = 0; l < ship.PopulationOnBoard.Length; l++)
		{
			TransitingPopulation transitingPopulation = ship.PopulationOnBoard[l];
			List<TraitorPopulation> list;
			if (transferredTraitorsPopulations.TryGetValue(transitingPopulation.Affinity, out list))
			{
				for (int m = 0; m < list.Count; m++)
				{
					TraitorPopulation transitingTraitorPopulation = list[m];
					// A traitor that serves the destination's empire stops counting as a traitor
					// toward it. If that is its only empire, it is unregistered and released
					// instead of boarding; otherwise just that empire is dropped from its list.
					if (transitingTraitorPopulation.Empires.Contains(destinationStarSystem.Empire))
					{
						if (transitingTraitorPopulation.Empires.Count == 1)
						{
							this.gameEntityRepositoryService.Target.Unregister(transitingTraitorPopulation);
							transitingTraitorPopulation.Release();
							continue;
						}
						transitingTraitorPopulation.RemoveEmpire(destinationStarSystem.Empire);
					}
					// Moving between different empires makes the traitor unknown again.
					if (originStarSystem.Empire != destinationStarSystem.Empire)
					{
						transitingTraitorPopulation.IsKnown = false;
					}
					// The second argument is true for every traitor except the last one in its
					// list.
					transitingPopulation.AddTraitorPopulation(transitingTraitorPopulation, m < list.Count - 1);
					transitingTraitors = true;
				}
			}
		}
		// The hacking service is notified once, after all traitors are placed, rather than once
		// per traitor.
		if (transitingTraitors)
		{
			IHackingService hackingService = Services.GetService<IHackingService>();
			Game.AssertNotNull(hackingService);
			hackingService.NotifyTraitorsChanged();
		}
		// The ship is attached before its properties are reset. The systems and the empire touched
		// by the cost and population changes are then refreshed.
		fleet.AddShip(ship, false);
		ship.ResetProperties(true);
		if (originStarSystem != null)
		{
			originStarSystem.Refresh(false);
		}
		destinationStarSystem.Refresh(false);
		this.empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Validates moving ships, and optionally a hero, into a destination garrison. When no
	/// destination is given, it sets MustCreateDestinationFleet and reserves a new fleet GUID. It
	/// may also post a privateer action for that new fleet.
	/// </summary>
	private bool TransferShipsPreprocessor(OrderTransferShips order)
	{
		// An empty ship list is accepted only when the order moves a hero.
		if (order.ShipGUIDs.Count == 0)
		{
			if (!order.HeroGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No ships were selected for transfer.", new object[]
				{
					this.empire,
					order.GetType()
				});
				return false;
			}
		}
		Garrison garrison = null;
		if (order.DestinationGarrisonGUID.IsValid)
		{
			IGameEntity destinationEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.DestinationGarrisonGUID, out destinationEntity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					this.empire,
					order.GetType(),
					order.DestinationGarrisonGUID
				});
				return false;
			}
			// Any garrison type is accepted, but a Hangar destination also needs a colony at its
			// position.
			garrison = (destinationEntity as Garrison);
			if (garrison == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not of type Garrison.", new object[]
				{
					this.empire,
					order.GetType(),
					destinationEntity
				});
				return false;
			}
			Hangar hangar = garrison as Hangar;
			if (hangar != null)
			{
				Game.AssertNotNull(this.departmentOfTheInterior);
				// The star system is looked up through this department's interior agency at the
				// hangar's position. A missing system, or one not in Colony state, is rejected.
				ColonizedStarSystem starSystem = this.departmentOfTheInterior.GetStarSystem(hangar.NodePosition, false);
				if (starSystem == null || starSystem.State != StarSystemState.Colony)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a colony.", new object[]
					{
						this.empire,
						order.GetType(),
						starSystem
					});
					return false;
				}
			}
		}
		else
		{
			// With no destination, a new fleet is to be created, and its GUID is reserved now so
			// the privateer order posted below can name it.
			order.MustCreateDestinationFleet = true;
			order.DestinationGarrisonGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.DestinationGarrisonGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Failed to generate a valid GUID for the new Fleet.", new object[]
				{
					this.empire,
					order.GetType()
				});
				return false;
			}
		}
		// totalCommandPoints is what the destination would hold after the move: ships not already
		// in the destination, plus the destination's current points after the loop. For example, a
		// fleet at 4 receiving ships of 2 and 3 from elsewhere totals 9, while a listed ship
		// already in that fleet adds nothing.
		float totalCommandPoints = 0f;
		// Remembers the last privateering fleet among the ships' sources; it is used below to post
		// a privateer action for a newly created fleet.
		Fleet privateeringFleet = null;
		for (int i = 0; i < order.ShipGUIDs.Count; i++)
		{
			IGameEntity shipGameEntity = null;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUIDs[i], out shipGameEntity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}.", new object[]
				{
					this.empire,
					order.GetType(),
					order.ShipGUIDs[i]
				});
				return false;
			}
			Ship ship = shipGameEntity as Ship;
			if (ship == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship.", new object[]
				{
					this.empire,
					order.GetType(),
					shipGameEntity
				});
				return false;
			}
			// Hero ships and attached motherships are never transferable.
			if (ship is HeroShip)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is a Hero ship and cannot be transferred.", new object[]
				{
					this.empire,
					order.GetType(),
					ship
				});
				return false;
			}
			if (AttachMothershipFleetAction.IsMothershipAttached(ship))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is an attached mothership and cannot be transferred.", new object[]
				{
					this.empire,
					order.GetType(),
					ship
				});
				return false;
			}
			if (ship.Garrison != garrison)
			{
				totalCommandPoints += ship.CommandPoints;
			}
			// Source fleets must not be docking and must allow modification.
			Fleet shipFleet = ship.Garrison as Fleet;
			if (shipFleet != null)
			{
				if (shipFleet.IsDocking)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is docking.", new object[]
					{
						this.empire,
						order.GetType(),
						shipFleet
					});
					return false;
				}
				if (!shipFleet.CanBeModified)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, or readonly).", new object[]
					{
						this.empire,
						order.GetType(),
						shipFleet
					});
					return false;
				}
				if (shipFleet.IsPrivateering)
				{
					privateeringFleet = shipFleet;
				}
			}
			// A disband-only source garrison may send ships only into a Hangar.
			if (ship.Garrison != null && ship.Garrison.IsDisbandOnly && !(garrison is Hangar))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} can only disband ships.", new object[]
				{
					this.empire,
					order.GetType(),
					ship.Garrison
				});
				return false;
			}
		}
		if (garrison != null)
		{
			totalCommandPoints += garrison.CommandPoints;
		}
		// The cap applies only when the destination is a fleet, existing or new;
		// IgnoreCommandPoints skips it entirely. With a maximum of 8, a total of 9 fails.
		if (!order.IgnoreCommandPoints)
		{
			if (garrison is Fleet || order.MustCreateDestinationFleet)
			{
				if (totalCommandPoints > (float)this.MaximumCommandPoints)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid MaximumCommandPoints (has {2}, needs {3})", new object[]
					{
						this.empire,
						order.GetType(),
						this.MaximumCommandPoints,
						totalCommandPoints
					});
					return false;
				}
			}
		}
		// When a new fleet is split from a privateering fleet, a privateer entity action is posted
		// for the new fleet GUID with PrivateerFleetAction.FleetCreationFlag.
		if (order.MustCreateDestinationFleet && privateeringFleet != null)
		{
			DepartmentOfLabour agency = this.empire.GetAgency<DepartmentOfLabour>();
			Game.AssertNotNull(agency);
			PrivateerFleetAction entityActionByEntityAndType = agency.GetEntityActionByEntityAndType<PrivateerFleetAction>(privateeringFleet);
			Game.AssertNotNull(entityActionByEntityAndType);
			Order privateerActionOrder = new OrderEntityAction(this.empire.Index, entityActionByEntityAndType.Definition.Name, order.DestinationGarrisonGUID, PrivateerFleetAction.FleetCreationFlag);
			this.empire.PlayerControllers.Server.PostOrder(privateerActionOrder);
		}
		// The hero must exist. If it is already assigned, it must be releasable from its role and,
		// when that role has a node, stand at order.Position.
		if (order.HeroGUID.IsValid)
		{
			FailureInfo failureInfo = null;
			Hero hero = null;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a valid Hero GUID", new object[]
				{
					this.empire,
					order.GetType(),
					order.HeroGUID
				});
				return false;
			}
			if (hero.IsAssigned)
			{
				if (!hero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be unassigned ({3})", new object[]
					{
						this.empire,
						order.GetType(),
						order.HeroGUID,
						failureInfo
					});
					return false;
				}
				GameNode gameNode = hero.Role.Assignation.GetGameNode();
				if (gameNode != null && gameNode.NodePosition != order.Position)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not on the same node as ships.", new object[]
					{
						this.empire,
						order.GetType(),
						order.HeroGUID
					});
					return false;
				}
			}
			// An existing destination must be a fleet whose current hero, if any, can be released
			// and which accepts this hero. A new fleet skips these checks.
			if (!order.MustCreateDestinationFleet)
			{
				Fleet destinationFleet = garrison as Fleet;
				if (destinationFleet == null)
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not of type Fleet.", new object[]
					{
						this.empire,
						order.GetType(),
						garrison.GUID
					});
					return false;
				}
				if (destinationFleet.AssignedHero != null && !destinationFleet.CanBeUnassignedFrom(out failureInfo))
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Fleet {2}'s Hero cannot be unassigned ({3}).", new object[]
					{
						this.empire,
						order.GetType(),
						destinationFleet.GUID,
						failureInfo
					});
					return false;
				}
				if (!destinationFleet.CanHeroBeAssignedTo(hero, out failureInfo))
				{
					Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Hero {2} cannot be assigned to Fleet {3} ({4}).", new object[]
					{
						this.empire,
						order.GetType(),
						hero.GUID,
						destinationFleet.GUID,
						failureInfo
					});
					return false;
				}
			}
		}
		return true;
	}
}
