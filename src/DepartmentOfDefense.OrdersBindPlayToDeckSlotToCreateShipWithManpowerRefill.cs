/*
 * Handles empire manpower and several unit and deck orders. RefreshManpowerRefill gathers hangar
 * and fleet ships, colonized star systems and their citadels into the shared entitiesWithManpower
 * list. It spreads the empire's available manpower across them in equal passes, records the total
 * as upkeep, then lets NotifyLowManpower raise or re-arm a low-manpower event. Each order has a
 * preprocessor that validates it and writes generated GUIDs, models, slot indices or fleet
 * descriptions back into the order, and a coroutine processor that looks the entities up again and
 * applies the change using those values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Fills entitiesWithManpower, distributes the budget, applies each entity's rate and empties
	/// the list again, so the list holds entries only during this call. Example: budget 10, three
	/// entities with gaps 1, 5 and 8. Pass one gives each min(10/3, gap): 1, 3.333, 3.333; the
	/// first saturates and 2.333 is left. Pass two gives 2.333/2 = 1.167 to each of the other two,
	/// leaving gaps 0.5 and 3.5 and a budget of 0, so the loop ends with 10 distributed.
	/// </summary>
	private void RefreshManpowerRefill()
	{
		// Upkeep is zeroed and the empire refreshed first, so the stock and net values read below
		// are computed with no refill upkeep in place rather than with the previous
		// distribution's.
		empire.SetPropertyBaseValue(SimulationProperties.Empire.EmpireManpowerUpkeep, 0f);
		empire.Refresh(true);
		// Ships in hangars are collected first, then fleet ships, then star systems and citadels;
		// the passes below visit entities in this order.
		foreach (KeyValuePair<GameEntityGUID, Hangar> keyValuePair in HangarsByGameEntityGUID)
		{
			Garrison value = keyValuePair.Value;
			for (int i = 0; i < value.Ships.Count; i++)
			{
				this.entitiesWithManpower.Add(new DepartmentOfDefense.ManpowerRefillableEntity(value.Ships[i]));
			}
		}
		for (int j = 0; j < this.Fleets.Count; j++)
		{
			Garrison garrison = this.Fleets[j];
			for (int k = 0; k < garrison.Ships.Count; k++)
			{
				this.entitiesWithManpower.Add(new DepartmentOfDefense.ManpowerRefillableEntity(garrison.Ships[k]));
			}
		}
		// Without an interior agency, no star systems or citadels are collected, only ships.
		DepartmentOfTheInterior agency = base.Empire.GetAgency<DepartmentOfTheInterior>();
		if (agency != null)
		{
			for (int l = 0; l < agency.ColonizedStarSystems.Count; l++)
			{
				ColonizedStarSystem starSystem = agency.ColonizedStarSystems[l];
				this.entitiesWithManpower.Add(new DepartmentOfDefense.ManpowerRefillableEntity(starSystem));
				if (starSystem.Citadel != null)
				{
					this.entitiesWithManpower.Add(new DepartmentOfDefense.ManpowerRefillableEntity(starSystem.Citadel));
				}
			}
		}
		// With nothing collected, upkeep stays at the 0 set above and no low-manpower check runs.
		if (this.entitiesWithManpower.Count == 0)
		{
			return;
		}
		float empireManpowerStock = base.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
		float netEmpireManpower = base.Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireManpower);
		// The budget is what the stock would be after this turn's net change, clamped so a
		// negative projection distributes nothing.
		float remainingBudget = Math.Max(0f, empireManpowerStock + netEmpireManpower);
		float totalDistributed = 0f;
		// Only entities below their maximum refill rate compete for the budget; if every entity is
		// already full, the loop below is skipped and upkeep becomes 0.
		int unsaturatedEntityCount = 0;
		for (int m = 0; m < this.entitiesWithManpower.Count; m++)
		{
			DepartmentOfDefense.ManpowerRefillableEntity countedEntity = this.entitiesWithManpower[m];
			if (countedEntity.ManpowerRefillRate < countedEntity.MaximumManpowerRefillRate)
			{
				unsaturatedEntityCount++;
			}
		}
		// The threshold ends the loop once the leftover budget is negligible. It also counts an
		// entity as saturated when less than this remains of its gap, so float rounding cannot
		// keep the loop running.
		float stopThreshold = 0.001f;
		while (remainingBudget > stopThreshold && unsaturatedEntityCount > 0)
		{
			// A single remaining unsaturated entity may take the whole budget, capped by its gap.
			float refillShare = remainingBudget;
			if (unsaturatedEntityCount > 1)
			{
				// The share is fixed for the whole pass even though unsaturatedEntityCount drops inside it, so
				// entities saturated mid-pass only free their leftover for the next pass.
				refillShare /= (float)unsaturatedEntityCount;
			}
			for (int n = 0; n < this.entitiesWithManpower.Count; n++)
			{
				DepartmentOfDefense.ManpowerRefillableEntity refilledEntity = this.entitiesWithManpower[n];
				if (refilledEntity.ManpowerRefillRate < refilledEntity.MaximumManpowerRefillRate)
				{
					float refillGap = refilledEntity.MaximumManpowerRefillRate - refilledEntity.ManpowerRefillRate;
					float refillAmount = Math.Min(refillShare, refillGap);
					refilledEntity.ManpowerRefillRate += refillAmount;
					// The gap is measured before adding, so this test is true when the entity just
					// reached (or nearly reached) its maximum.
					if (refillGap - refillAmount < stopThreshold)
					{
						unsaturatedEntityCount--;
					}
					remainingBudget -= refillAmount;
					totalDistributed += refillAmount;
				}
			}
		}
		// Rates are applied only after all passes, so each entity receives its final accumulated
		// rate once.
		for (int entityIndex = 0; entityIndex < this.entitiesWithManpower.Count; entityIndex++)
		{
			this.entitiesWithManpower[entityIndex].ApplyLocalManpowerRefillRate();
		}
		// The manpower handed out becomes the empire's upkeep. The refresh lets NotifyLowManpower
		// read a net value that includes it.
		base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.EmpireManpowerUpkeep, totalDistributed);
		base.Empire.Refresh(false);
		this.NotifyLowManpower();
		// The list is a field reused across calls; clearing keeps the next refresh from counting
		// entities twice.
		this.entitiesWithManpower.Clear();
	}
	/// <summary>
	/// Raises the low-manpower event at most once until manpower recovers. The alert fires when
	/// projected manpower (stock plus net) falls below maximum times the low-threshold registry
	/// value. It re-arms only when the current stock alone exceeds maximum times the hysteresis
	/// registry value. For example, with a maximum of 100 and registry values of 0.2 and 0.5, the
	/// alert fires below 20 projected and re-arms only above 50 in stock.
	/// </summary>
	private void NotifyLowManpower()
	{
		// While events are blocked, the notified flag is neither set nor reset.
		if (this.BlockManpowerEmptyEvents)
		{
			return;
		}
		float empireManpowerStock = base.Empire.GetPropertyValue(SimulationProperties.Empire.EmpireManpowerStock);
		float maximumEmpireManpowerStock = base.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumEmpireManpowerStock);
		float netEmpireManpower = base.Empire.GetPropertyValue(SimulationProperties.Empire.NetEmpireManpower);
		float projectedManpower = empireManpowerStock + netEmpireManpower;
		// The flag is set even when no event service exists, so a missing service still suppresses
		// later alerts until re-armed.
		if (!this.lowManpowerNotified)
		{
			if (projectedManpower < maximumEmpireManpowerStock * Runtime.Registry.GetValue<float>(DepartmentOfDefense.LowManpowerRelativeThresholdPath))
			{
				IEventService service = Services.GetService<IEventService>();
				if (service != null)
				{
					service.Notify(new EventLowEmpireManpower(base.Empire));
				}
				this.lowManpowerNotified = true;
				return;
			}
		}
		else if (empireManpowerStock > maximumEmpireManpowerStock * Runtime.Registry.GetValue<float>(DepartmentOfDefense.LowManpowerRelativeHisteresisPath))
		{
			this.lowManpowerNotified = false;
		}
	}
	/// <summary>
	/// Checks that the play exists and may go in the deck. An out-of-range slot index is replaced
	/// in the order by the controller's first free slot, and the processor uses that value.
	/// </summary>
	private bool BindPlayToDeckSlotPreprocessor(OrderBindPlayToDeckSlot order)
	{
		IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
		if (database == null)
		{
			return false;
		}
		EncounterPlayDefinition encounterPlayDefinition = null;
		if (!database.TryGetValue(order.PlayName, out encounterPlayDefinition))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Cards, "The play {0} does not exist", new object[]
			{
				order.PlayName.ToString()
			});
			return false;
		}
		if (!this.CanPlayBeRegisteredInDeck(encounterPlayDefinition))
		{
			Diagnostics.LogWarning(Diagnostics.Flags.Cards, "The play cannot be registered in the deck", new object[0]);
			return false;
		}
		// A negative index after the lookup means the deck has no empty slot.
		if (!this.IsSlotIndexValid(order.DeckSlotIndex))
		{
			if (this.playDeckController != null)
			{
				order.DeckSlotIndex = this.playDeckController.GetFirstAvailableDeckSlotIndex();
			}
			if (order.DeckSlotIndex < 0)
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Cards, "No remaining empty slot in the deck", new object[0]);
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Repeats the preprocessor's checks, logging failures as errors, and binds only when a deck
	/// controller exists.
	/// </summary>
	private IEnumerator BindPlayToDeckSlotProcessor(OrderBindPlayToDeckSlot order)
	{
		if (!this.IsSlotIndexValid(order.DeckSlotIndex))
		{
			Diagnostics.LogError(Diagnostics.Flags.Cards, "The deck slot index is not valid");
		}
		else
		{
			// A missing play database ends the processor without a log entry.
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
			if (database == null)
			{
				yield break;
			}
			EncounterPlayDefinition encounterPlayDefinition = null;
			if (!database.TryGetValue(order.PlayName, out encounterPlayDefinition))
			{
				Diagnostics.LogError(Diagnostics.Flags.Cards, "The play {0} does not exist", new object[]
				{
					order.PlayName.ToString()
				});
			}
			else if (!this.CanPlayBeRegisteredInDeck(encounterPlayDefinition))
			{
				Diagnostics.LogError(Diagnostics.Flags.Cards, "The play cannot be registered in the deck");
			}
			else if (this.playDeckController != null)
			{
				this.playDeckController.BindPlayToDeckSlot(order.DeckSlotIndex, encounterPlayDefinition);
			}
		}
		yield break;
	}
	/// <summary>
	/// Besides storing the flag, marks manpower refill as dirty so a refill is requested after the
	/// change.
	/// </summary>
	private IEnumerator BlockManpowerEmptyEventsProcessor(OrderBlockManpowerEmptyEvents order)
	{
		this.BlockManpowerEmptyEvents = order.Block;
		this.ManpowerRefillDirty = true;
		yield break;
	}
	/// <summary>
	/// Validates the design-creation part through CreateShipDesignPreprocessor, then checks that
	/// the target ship exists. It builds a throwaway design from the order's hull, role and layout
	/// and checks that the empire can retrofit the ship to it. If a hull or role database is
	/// missing, that lookup is skipped and null is passed to SetLayout.
	/// </summary>
	private bool CreateAndApplyShipDesignPreprocessor(OrderCreateAndApplyShipDesign order)
	{
		if (!this.CreateShipDesignPreprocessor(order))
		{
			return false;
		}
		Game.Assert(this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive, "GameEntityRepositoryService isn't ready");
		IGameEntity gameEntity;
		if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUID, out gameEntity))
		{
			Game.LogError("{0} preprocessor failed: Could not retrieve entity #{1}", new object[]
			{
				order.GetType(),
				order.ShipGUID
			});
			return false;
		}
		Ship ship = gameEntity as Ship;
		if (ship == null)
		{
			Game.LogError("{0} preprocessor failed: Entity #{1} is not a Ship", new object[]
			{
				order.GetType(),
				order.ShipGUID
			});
			return false;
		}
		HullDefinition hull = null;
		IDatabase<HullDefinition> hullDatabase = Databases.GetDatabase<HullDefinition>(false);
		if (hullDatabase != null && !hullDatabase.TryGetValue(order.HullName, out hull))
		{
			Game.LogError("{0} preprocessor failed: The hull {1} could not be found", new object[]
			{
				order.GetType(),
				order.HullName
			});
			return false;
		}
		ShipRoleDefinition role = null;
		IDatabase<ShipRoleDefinition> shipRoleDatabase = Databases.GetDatabase<ShipRoleDefinition>(false);
		if (shipRoleDatabase != null && !shipRoleDatabase.TryGetValue(order.RoleName, out role))
		{
			Game.LogError("{0} preprocessor failed: The role {1} could not be found", new object[]
			{
				order.GetType(),
				order.RoleName
			});
			return false;
		}
		// The zero GUID means this design is used only for the validity and retrofit checks and is
		// not the one later applied.
		ShipDesign shipDesign = new ShipDesign(GameEntityGUID.Zero, order.Model, order.Revision);
		shipDesign.SetLayout(hull, role, order.Layout);
		if (!shipDesign.IsValid)
		{
			Game.LogError("{0} preprocessor failed: The role {1} could not be found", new object[]
			{
				order.GetType(),
				order.RoleName
			});
			return false;
		}
		// Only the first failure's flag is reported in the warning.
		List<FailureInfo> retrofitFailures = new List<FailureInfo>();
		List<RetrofitCost> shipRetrofitCosts;
		if (!DepartmentOfDefense.CanRetrofitShip(base.Empire, ship, shipDesign, out shipRetrofitCosts, retrofitFailures))
		{
			Game.LogWarning("{0} preprocessor failed: Impossible to retrofit {1}: '{2}'", new object[]
			{
				order.GetType(),
				ship.Name,
				(retrofitFailures != null && retrofitFailures.Count > 0) ? retrofitFailures[0].Flag.ToString() : "Unknown error"
			});
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Runs the design-creation processor to completion first, because the design applied here is
	/// fetched by order.ShipDesignGUID and must already be in the repository.
	/// </summary>
	private IEnumerator CreateAndApplyShipDesignProcessor(OrderCreateAndApplyShipDesign order)
	{
		yield return this.CreateShipDesignProcessor(order);
		Game.Assert(this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive, "GameEntityRepositoryService isn't ready");
		IGameEntity shipEntity;
		if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUID, out shipEntity))
		{
			Game.LogWarning("{0} processor failed: Could not retrieve entity #{1}", new object[]
			{
				order.GetType(),
				order.ShipGUID
			});
		}
		else
		{
			Ship ship = shipEntity as Ship;
			if (ship == null)
			{
				Game.LogWarning("{0} processor failed: Entity #{1} is not a Ship", new object[]
				{
					order.GetType(),
					order.ShipGUID
				});
			}
			else
			{
				IGameEntity shipDesignEntity;
				// The retrofit is checked again against the stored design, and costs are taken
				// from that check rather than from the preprocessor.
				if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipDesignGUID, out shipDesignEntity))
				{
					Game.LogWarning("{0} processor failed: Could not retrieve the entity #{1}", new object[]
					{
						order.GetType(),
						order.ShipDesignGUID
					});
				}
				else
				{
					ShipDesign newShipDesign = shipDesignEntity as ShipDesign;
					if (newShipDesign == null)
					{
						Game.LogWarning("{0} processor failed: Entity #{1} is not a ship design", new object[]
						{
							order.GetType(),
							order.ShipDesignGUID
						});
					}
					else
					{
						List<FailureInfo> failureInfos = new List<FailureInfo>();
						List<RetrofitCost> costs;
						if (!DepartmentOfDefense.CanRetrofitShip(base.Empire, ship, newShipDesign, out costs, failureInfos))
						{
							Game.LogWarning("{0} processor failed: Impossible to retrofit {1}: '{2}'", new object[]
							{
								order.GetType(),
								ship.Name,
								(failureInfos != null && failureInfos.Count > 0) ? failureInfos[0].Flag.ToString() : "Unknown error"
							});
						}
						else
						{
							// Each cost is charged as a negative transfer of its resource. A
							// failed transfer ends the order before the design is bound or
							// movement changed.
							DepartmentOfTheTreasury departmentOfTheTreasury = base.Empire.GetAgency<DepartmentOfTheTreasury>();
							if (departmentOfTheTreasury != null && costs != null)
							{
								for (int i = 0; i < costs.Count; i++)
								{
									RetrofitCost retrofitCost = costs[i];
									float transferAmount = -retrofitCost.Value;
									if (!departmentOfTheTreasury.TryTransferResources(base.Empire, retrofitCost.ResourceName, transferAmount))
									{
										Game.LogError("{0} processor failed because it could not transfer -{1} {2}.", new object[]
										{
											order.GetType(),
											retrofitCost.Value,
											retrofitCost.ResourceName
										});
										yield break;
									}
								}
							}
							// After binding, the ship's movement base value is set to 0. The ship
							// and its garrison are refreshed so derived values reflect the new
							// design.
							ship.BindShipDesign(newShipDesign, false);
							ship.SetPropertyBaseValue(SimulationProperties.Ship.Movement, 0f);
							ship.Refresh(false);
							if (ship.Garrison != null)
							{
								ship.Garrison.Refresh(false);
							}
						}
					}
				}
			}
		}
		yield break;
	}
	/// <summary>
	/// Checks each descriptor's design and writes a fresh ship GUID into it, so the processor
	/// creates ships under these GUIDs. A fleet GUID is generated only when the order does not
	/// supply a valid one. The target node must exist and not be locked.
	/// </summary>
	private bool CreateFleetPreprocessor(OrderCreateFleet order)
	{
		for (int i = 0; i < order.ShipDescriptors.Length; i++)
		{
			if (!order.ShipDescriptors[i].ShipDesignGUID.IsValid)
			{
				Game.LogError("One of the ship design GUID is invalid", new object[0]);
				return false;
			}
			ShipDesign shipDesign = null;
			if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipDescriptors[i].ShipDesignGUID, out shipDesign))
			{
				Game.LogError("One of the ship design could not be found", new object[0]);
				return false;
			}
			order.ShipDescriptors[i].ShipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.ShipDescriptors[i].ShipGUID.IsValid)
			{
				Game.LogError("One of the ship GUID generation failed", new object[0]);
				return false;
			}
		}
		if (!order.FleetGUID.IsValid)
		{
			order.FleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.FleetGUID.IsValid)
			{
				Game.LogError("The fleet GUID generation failed.", new object[0]);
				return false;
			}
		}
		IPositioningService service = Services.GetService<IPositioningService>();
		GameNode gameNode = service.GetGameNode(order.Position);
		if (gameNode == null)
		{
			Game.LogError("Node position is invalid", new object[0]);
			return false;
		}
		if (gameNode.IsLocked)
		{
			Game.LogError("Game node is locked", new object[0]);
			return false;
		}
		return true;
	}
	/// <summary>
	/// Creates the fleet first, then one ship per descriptor. If a descriptor fails mid-loop, the
	/// fleet and any ships made before it stay in place.
	/// </summary>
	private IEnumerator CreateFleetProcessor(OrderCreateFleet order)
	{
		if (!order.FleetGUID.IsValid)
		{
			Game.LogWarning("The fleet GUID is not valid", new object[0]);
		}
		else
		{
			Fleet fleet = this.CreateFleet(order.FleetGUID, order.Position, false, null, false);
			for (int i = 0; i < order.ShipDescriptors.Length; i++)
			{
				if (!order.ShipDescriptors[i].ShipDesignGUID.IsValid)
				{
					Game.LogWarning("One of the ship design GUID is invalid", new object[0]);
					yield break;
				}
				else
				{
					ShipDesign shipDesign = null;
					if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipDescriptors[i].ShipDesignGUID, out shipDesign))
					{
						Game.LogWarning("One of the ship design could not be found", new object[0]);
						yield break;
					}
					else if (!order.ShipDescriptors[i].ShipGUID.IsValid)
					{
						Game.LogWarning("One of the ship GUID is not valid", new object[0]);
						yield break;
					}
					else
					{
						// Defer is true for every ship except the last; for three descriptors it
						// is true, true, false.
						bool defer = i != order.ShipDescriptors.Length - 1;
						Ship ship = this.CreateShipInGarrison(order.ShipDescriptors[i].ShipGUID, shipDesign, fleet, defer, true);
						ship.ComputeIndustryCost(base.Empire);
						// Ships of a pirate empire start with their manpower stock filled to their
						// maximum.
						if (base.Empire is PirateEmpire)
						{
							float maximumShipManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
							ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, maximumShipManpower);
						}
						this.BoardPopulationOnShip(ship, fleet);
					}
				}
			}
		}
		yield break;
	}
	/// <summary>
	/// The source garrison must exist; if it is a fleet, it must be modifiable. Every listed ship
	/// must exist, be a Ship, not be a HeroShip and not be an attached mothership. The split into
	/// new fleets is then computed here and stored in order.Fleets for the processor.
	/// </summary>
	private bool CreateFleetsFromGarrisonPreprocessor(OrderCreateFleetsFromGarrison order)
	{
		IGameEntity garrisonEntity;
		if (!this.gameEntityRepositoryService.Target.TryGetValue(order.GarrisonGUID, out garrisonEntity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.Empire,
				order.GetType(),
				order.GarrisonGUID
			});
			return false;
		}
		Garrison garrison = garrisonEntity as Garrison;
		if (garrison == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Garrison.", new object[]
			{
				base.Empire,
				order.GetType(),
				garrisonEntity
			});
			return false;
		}
		Fleet fleet = garrison as Fleet;
		if (fleet != null && !fleet.CanBeModified)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, or readonly).", new object[]
			{
				base.Empire,
				order.GetType(),
				fleet
			});
			return false;
		}
		for (int i = 0; i < order.ShipGUIDs.Length; i++)
		{
			IGameEntity garrisonShipEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUIDs[i], out garrisonShipEntity))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipGUIDs[i]
				});
				return false;
			}
			Ship ship = garrisonShipEntity as Ship;
			if (ship == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship.", new object[]
				{
					base.Empire,
					order.GetType(),
					garrisonShipEntity
				});
				return false;
			}
			if (garrisonShipEntity is HeroShip)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is a HeroShip!", new object[]
				{
					base.Empire,
					order.GetType(),
					garrisonShipEntity
				});
				return false;
			}
			if (AttachMothershipFleetAction.IsMothershipAttached(ship))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is an attached mothership.", new object[]
				{
					base.Empire,
					order.GetType(),
					ship
				});
				return false;
			}
		}
		OrderCreateFleetsFromGarrison.FleetDescription[] fleets = this.CreateFleetDescriptions(garrison, order.ShipGUIDs);
		if (fleets == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: CreateFleetDescriptions failed", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		order.Fleets = fleets;
		return true;
	}
	/// <summary>
	/// Depends on the preprocessor having filled order.Fleets; the garrison is fetched again before
	/// the fleets are built.
	/// </summary>
	private IEnumerator CreateFleetsFromGarrisonProcessor(OrderCreateFleetsFromGarrison order)
	{
		if (order.Fleets == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: There is no fleet description.", new object[]
			{
				base.Empire,
				order.GetType()
			});
		}
		else
		{
			IGameEntity gameEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.GarrisonGUID, out gameEntity))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.GarrisonGUID
				});
			}
			else
			{
				Garrison garrison = gameEntity as Garrison;
				if (garrison == null)
				{
					Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a Garrison.", new object[]
					{
						base.Empire,
						order.GetType(),
						gameEntity
					});
				}
				else
				{
					this.CreateFleetsFromDescriptions(garrison, order.Fleets, order.Position);
				}
			}
		}
		yield break;
	}
	/// <summary>
	/// Unlike CreateFleetPreprocessor, this always replaces order.FleetGUID with a newly generated
	/// GUID.
	/// </summary>
	private bool CreateFleetFromHeroPreprocessor(OrderCreateFleetFromHero order)
	{
		order.FleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.FleetGUID.IsValid)
		{
			Game.LogError("The fleet GUID generation failed.", new object[0]);
			return false;
		}
		return true;
	}
	/// <summary>
	/// The fleet is created before the hero lookup, so a missing hero leaves an empty fleet behind.
	/// </summary>
	private IEnumerator CreateFleetFromHeroProcessor(OrderCreateFleetFromHero order)
	{
		if (!order.FleetGUID.IsValid)
		{
			Game.LogWarning("The fleet GUID is not valid", new object[0]);
		}
		else
		{
			Fleet fleet = this.CreateFleet(order.FleetGUID, order.Position, false, null, false);
			Game.Assert(this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive);
			Hero hero;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero))
			{
				Game.LogError("Could not retrieve game entity #{0}", new object[]
				{
					order.HeroGUID
				});
			}
			else
			{
				// Giving the hero a role tied to the new fleet is how the hero joins it here.
				hero.SetRole(new HeroRole(fleet), false);
			}
		}
		yield break;
	}
	/// <summary>
	/// Writes into the order every GUID and model the processor will need: ship GUIDs, per-design
	/// GUIDs and models, the fleet GUID and, when a hero is named, the hero's GUIDs and ship model.
	/// It also checks an optional minigame team.
	/// </summary>
	private bool CreateFleetFromShipDesignNamePreprocessor(OrderCreateFleetFromShipDesignName order)
	{
		// Every ship GUID slot is overwritten, whatever the order carried.
		for (int i = 0; i < order.ShipGUIDs.Length; i++)
		{
			order.ShipGUIDs[i] = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.ShipGUIDs[i].IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
		}
		order.ShipDesignGUIDs = new GameEntityGUID[order.ShipDesigns.Length];
		order.ShipDesignModels = new uint[order.ShipDesigns.Length];
		// A name with no available design gets a new GUID and a new model. An existing design with
		// revision above 0 gets a new GUID but keeps its model. A revision-0 design leaves both
		// entries at their array defaults.
		for (int j = 0; j < order.ShipDesigns.Length; j++)
		{
			ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, order.ShipDesigns[j].Name);
			if (shipDesignByDefinitionName == null)
			{
				order.ShipDesignGUIDs[j] = this.gameEntityRepositoryService.Target.GenerateGUID();
				// Post-increment hands out the current model and advances the static counter, so
				// two unknown names in one order get consecutive models, such as 7 and 8.
				order.ShipDesignModels[j] = ShipDesign.NextModel++;
			}
			else if (shipDesignByDefinitionName.Revision > 0u)
			{
				order.ShipDesignGUIDs[j] = this.gameEntityRepositoryService.Target.GenerateGUID();
				order.ShipDesignModels[j] = shipDesignByDefinitionName.Model;
			}
		}
		// As in CreateFleetPreprocessor, a valid fleet GUID supplied by the order is kept.
		if (!order.FleetGUID.IsValid)
		{
			order.FleetGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.FleetGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
		}
		// Hero data is prepared only when a hero definition name is given; the definition must
		// exist in the database.
		if (!StaticString.IsNullOrEmpty(order.HeroDefinitionName))
		{
			IDatabase<HeroDefinition> database = Databases.GetDatabase<HeroDefinition>(false);
			Game.AssertNotNull(database);
			HeroDefinition heroDefinition;
			if (!database.TryGetValue(order.HeroDefinitionName, out heroDefinition))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HeroDefinition {2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.HeroDefinitionName
				});
				return false;
			}
			order.HeroGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.HeroGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
			order.HeroShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.HeroShipDesignGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
			order.HeroShipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
			if (!order.HeroShipGUID.IsValid)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				return false;
			}
			// The hero ship's model comes from the same static counter as new ship designs.
			order.HeroShipModel = ShipDesign.NextModel++;
		}
		// The minigame check runs only when the order names a valid minigame, and that minigame
		// must have the named team.
		if (order.MinigameGUID.IsValid)
		{
			Minigame minigame;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<Minigame>(order.MinigameGUID, out minigame))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
				{
					base.GetType(),
					order.GetType(),
					order.MinigameGUID
				});
				return false;
			}
			MinigameTeam team = minigame.GetTeam(order.MinigameTeamName);
			if (team == null)
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no team '{3}'", new object[]
				{
					base.GetType(),
					order.GetType(),
					minigame,
					order.MinigameTeamName
				});
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Checks that the design exists and defines a ship, generates the ship GUID into the order and
	/// resolves the target garrison. For a fleet, it also checks command points.
	/// </summary>
	private bool CreateShipPreprocessor(OrderCreateShip order)
	{
		if (!order.ShipDesignGUID.IsValid)
		{
			Game.LogError("The ship design GUID is invalid", new object[0]);
			return false;
		}
		ShipDesign shipDesign = null;
		if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipDesignGUID, out shipDesign))
		{
			Game.LogError("The ship design could not be found", new object[0]);
			return false;
		}
		// The GUID is generated before the garrison checks, so a later failure still uses up a
		// generated GUID.
		order.ShipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.ShipGUID.IsValid)
		{
			Game.LogError("The ship GUID generation failed.", new object[0]);
			return false;
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		if (!service.TryGetValue(order.GarrisonGUID, out gameEntity))
		{
			Game.LogError("The garrison couldn't be fetched from the entity repository.", new object[0]);
			return false;
		}
		Garrison garrison = gameEntity as Garrison;
		if (garrison == null)
		{
			Game.LogError("The garrison game entity is not a Garrison.", new object[0]);
			return false;
		}
		if (shipDesign.Ship == null)
		{
			Game.LogError("The ship design does not define a ship.", new object[0]);
			return false;
		}
		Fleet fleet = garrison as Fleet;
		if (fleet != null)
		{
			float shipCommandPoints = shipDesign.Ship.CommandPoints;
			float fleetCommandPoints = fleet.CommandPoints;
			float maximumCommandPoints = fleet.MaximumCommandPoints;
			// Reaching the maximum exactly is allowed: a fleet at 8 of 10 accepts a 2-point ship
			// but rejects a 3-point ship, since 11 > 10.
			if (fleetCommandPoints + shipCommandPoints > maximumCommandPoints)
			{
				Game.LogError("Preprocessor failed because the ship has to much command points ({0}) to fit the fleet ({1}/{2}).", new object[]
				{
					shipCommandPoints,
					fleetCommandPoints,
					maximumCommandPoints
				});
				return false;
			}
		}
		return true;
	}
	
}
