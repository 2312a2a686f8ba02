/*
 * Validates and carries out an empire's orders for moving population, triggering a star system
 * rebellion, turning ghost population into traitors and choosing the best system, and exposes a
 * few empire-wide population accessors. Each order type has a preprocessor that logs and returns
 * false to reject the order, and a processor written as an IEnumerator that looks the entities up
 * again by GUID and applies the change. Some preprocessors do more than check: the rebellion one
 * draws the rebels at random and posts the removal, fleet and mission orders, while the ghost and
 * best-system ones write values into the order for the processor to use.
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
using Cyrotor.Unity.Simulation;
using Cyrotor.Extensions;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public partial class DepartmentOfTheInterior : Agency, IRebellionProvider, IRepositoryService<SpaceRoots>, IEnumerable<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IPopulationOwner<Population>
{
	#region Task
	#region AddPopulation
	#region OrderTransferPopulationFromPlanetToPlanet
	/// <summary>
	/// Rejects a planet-to-planet transfer unless both GUIDs resolve to ColonizedPlanet entities of
	/// one empire, the source holds the requested units, neither star system node is locked and the
	/// target can take at least part of the population. Each failing check logs an error and
	/// returns false.
	/// </summary>
	private bool TransferPopulationFromPlanetToPlanetPreprocessor(OrderTransferPopulationFromPlanetToPlanet order)
	{
		#region Functional parameters check
		if (!order.SourcePlanetGUID.IsValid)
		{
			Game.LogError("Order preprocessing failed because the source planet guid is not valid.");
			return false;
		}

		var gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();

		IGameEntity sourcePlanetGameEntity;

		if (!gameEntityRepository.TryGetValue(order.SourcePlanetGUID, out sourcePlanetGameEntity))
		{
			Game.LogError("Order preprocessing failed because the source game entity is not referenced.");
			return false;
		}

		var sourcePlanet = sourcePlanetGameEntity as ColonizedPlanet;

		if (sourcePlanet == null)
		{
			Game.LogError("Order preprocessing failed because the source game entity is not a ColonizedPlanet.");
			return false;
		}

		if (!order.TargetPlanetGUID.IsValid)
		{
			Game.LogError("Order preprocessing failed because the source planet guid is not valid.");
			return false;
		}

		IGameEntity targetPlanetGameEntity;

		if (!gameEntityRepository.TryGetValue(order.TargetPlanetGUID, out targetPlanetGameEntity))
		{
			Game.LogError("Order preprocessing failed because the target game entity is not referenced.");
			return false;
		}

		var targetPlanet = targetPlanetGameEntity as ColonizedPlanet;

		if (targetPlanet == null)
		{
			Game.LogError("Order preprocessing failed because the target game entity is not a ColonizedPlanet.");
			return false;
		}
		#endregion
		#region Game rules check
		#region Same empire
		// Empires are compared through each planet's ColonizedStarSystem; order.EmpireIndex is not
		// consulted here.
		if (sourcePlanet.ColonizedStarSystem.Empire != targetPlanet.ColonizedStarSystem.Empire)
		{
			Game.LogError("Order preprocessing failed because the 2 planets are not owned by the same empire.");
			return false;
		}
		#endregion

		#region Source planet has population
		// Presence is checked for the full PopulationToTransfer.Count of that affinity, unlike the
		// target check below, which accepts a partial fit.
		if (!sourcePlanet.HasPopulation(order.PopulationToTransfer.Affinity, order.PopulationToTransfer.Count))
		{
			Game.LogError("Order preprocessing failed because the source planet does not contain the population to transfer.");
			return false;
		}
		#endregion

		#region Not locked
		if (sourcePlanet.ColonizedStarSystem.Node.IsLocked || targetPlanet.ColonizedStarSystem.Node.IsLocked)
		{
			Game.LogError("Order preprocessing failed because the star system is locked.");
			return false;
		}
		#endregion

		#region Target planet can welcome some of the population to transfer
		// Only "some" is required, so a target with room for fewer units than requested still
		// passes.
		if (!targetPlanet.CanWelcomeSomeOfPopulation(order.PopulationToTransfer))
		{
			Game.LogError("Order preprocessing failed because the target planet cannot welcome the population to transfer.");
			return false;
		}
		#endregion
		#endregion

		return true;
	}

	/// <summary>
	/// Repeats only the lookup checks of the preprocessor, ending silently on failure, then hands
	/// both planets, the population and PopulationToRemoveFirst to
	/// TransferPopulationFromPlanetToPlanet; the game-rule checks are not run again here.
	/// </summary>
	private IEnumerator TransferPopulationFromPlanetToPlanetProcessor(OrderTransferPopulationFromPlanetToPlanet order)
	{
		#region Functional parameters check
		if (!order.SourcePlanetGUID.IsValid)
		{
			yield break;
		}

		var gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();

		IGameEntity sourcePlanetGameEntity;

		if (!gameEntityRepository.TryGetValue(order.SourcePlanetGUID, out sourcePlanetGameEntity))
		{
			yield break;
		}

		var sourcePlanet = sourcePlanetGameEntity as ColonizedPlanet;

		if (sourcePlanet == null)
		{
			yield break;
		}

		if (!order.TargetPlanetGUID.IsValid)
		{
			yield break;
		}

		IGameEntity targetPlanetGameEntity;

		if (!gameEntityRepository.TryGetValue(order.TargetPlanetGUID, out targetPlanetGameEntity))
		{
			yield break;
		}

		var targetPlanet = targetPlanetGameEntity as ColonizedPlanet;

		if (targetPlanet == null)
		{
			yield break;
		}
		#endregion

		TransferPopulationFromPlanetToPlanet(sourcePlanet, targetPlanet, order.PopulationToTransfer, order.PopulationToRemoveFirst);
	}
	#endregion

	#region OrderTransferPopulationOnSystem
	/// <summary>
	/// Accepts a system-wide transfer when the affinity is set and the target system resolves,
	/// belongs to the empire whose index the order carries and is not locked. The target planet is
	/// optional: an invalid TargetPlanetGUID skips its lookup, while a valid one that fails to
	/// resolve rejects the order.
	/// </summary>
	private bool TransferPopulationOnSystemPreprocessor(OrderTransferPopulationOnSystem order)
	{
		if (StaticString.IsNullOrEmpty(order.Affinity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Requires a valid affiniy", this.empire, order.GetType());
			return false;
		}

		// Uses the gameEntityRepository field, whereas the planet-to-planet methods fetch the
		// repository service on each call.
		Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);

		// Retrieving the target of the order.
		ColonizedStarSystem targetSystem;
		if (!this.gameEntityRepository.Target.TryGetValue(order.TargetSystemGUID, out targetSystem))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.TargetSystemGUID);
			return false;
		}

		// Ownership is checked against order.EmpireIndex, not against this agency's empire.
		if (targetSystem.Empire.Index != order.EmpireIndex)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not owned by Empire#{3}", this.empire, order.GetType(), targetSystem, order.EmpireIndex);
			return false;
		}
		// Ignoring locked system
		if (targetSystem.Node.IsLocked)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is locked.", this.empire, order.GetType(), targetSystem);
			return false;
		}

		ColonizedPlanet targetPlanet;
		if (order.TargetPlanetGUID.IsValid && !this.gameEntityRepository.Target.TryGetValue(order.TargetPlanetGUID, out targetPlanet))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.TargetPlanetGUID);
			return false;
		}
		return true;
	}

	/// <summary>
	/// On success calls TransferPopulationOnStarSystem with the fourth argument false, and with
	/// targetPlanet still null when the order named no planet.
	/// </summary>
	private IEnumerator TransferPopulationOnSystemProcessor(OrderTransferPopulationOnSystem order)
	{
		Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);

		// Retrieving the target of the order.
		ColonizedStarSystem targetSystem;
		if (!this.gameEntityRepository.Target.TryGetValue(order.TargetSystemGUID, out targetSystem))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.TargetSystemGUID);
			yield break;
		}

		ColonizedPlanet targetPlanet = null;
		// Same optional-planet rule as the preprocessor: targetPlanet stays null when the GUID is
		// not valid.
		if (order.TargetPlanetGUID.IsValid && !this.gameEntityRepository.Target.TryGetValue(order.TargetPlanetGUID, out targetPlanet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.TargetPlanetGUID);
			yield break;
		}
		TransferPopulationOnStarSystem(targetSystem, order.Affinity, order.Amount, false, targetPlanet);
	}
	#endregion

	#region OrderTransferSpaceportPopulation
	/// <summary>
	/// Checks a move of population from a planet into its system's spaceport: the affinity is set,
	/// the planet resolves, and its system is not an ExploitedStarSystem, has a spaceport and is
	/// not locked. The affinity check runs only when PopulationCount is above zero, so a count of 0
	/// or less passes even if the planet has none of that affinity.
	/// </summary>
	private bool TransferSpaceportPopulationPreprocessor(OrderTransferSpaceportPopulation order)
	{
		if (StaticString.IsNullOrEmpty(order.PopulationAffinity))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: PopulationAffinity is null or empty", this.Empire, order.GetType());
			return false;
		}
		var gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		ColonizedPlanet planet = null;
		if (!gameEntityRepository.TryGetValue(order.SourcePlanetGUID, out planet))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve planet with GUID {2}", this.Empire, order.GetType(), order.SourcePlanetGUID);
			return false;
		}
		if (planet.ColonizedStarSystem is ExploitedStarSystem)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: star system '{2}' is an ExploitedStarSystem", this.Empire, order.GetType(), planet.ColonizedStarSystem.GUID);
			return false;
		}
		if (planet.ColonizedStarSystem.Spaceport == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: star system '{2}' has no Spaceport", this.Empire, order.GetType(), planet.ColonizedStarSystem.GUID);
			return false;
		}
		if (planet.ColonizedStarSystem.Node.IsLocked)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: star system '{2}' is locked", this.Empire, order.GetType(), planet.ColonizedStarSystem.GUID);
			return false;
		}
		if (order.PopulationCount > 0 && planet.GetPopulationByAffinity(order.PopulationAffinity) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: planet {2} does not have any population of affinity {3}", this.Empire, order.GetType(), planet.LocalizedName, order.PopulationAffinity);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Repeats the affinity, planet, spaceport and population checks, but not the exploited-system
	/// or lock checks, before asking the spaceport to move the units.
	/// </summary>
	private IEnumerator TransferSpaceportPopulationProcessor(OrderTransferSpaceportPopulation order)
	{
		if (StaticString.IsNullOrEmpty(order.PopulationAffinity))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: PopulationAffinity is null or empty", this.Empire, order.GetType());
			yield break;
		}
		var gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		ColonizedPlanet planet = null;
		if (!gameEntityRepository.TryGetValue(order.SourcePlanetGUID, out planet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: failed to retrieve planet with GUID {2}", this.Empire, order.GetType(), order.SourcePlanetGUID);
			yield break;
		}
		if (planet.ColonizedStarSystem.Spaceport == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: star system '{2}' has no Spaceport", this.Empire, order.GetType(), planet.ColonizedStarSystem.GUID);
			yield break;
		}
		if (order.PopulationCount > 0 && planet.GetPopulationByAffinity(order.PopulationAffinity) == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: planet {2} does not have any population of affinity {3}", this.Empire, order.GetType(), planet.LocalizedName, order.PopulationAffinity);
			yield break;
		}
		int populationTransferred = planet.ColonizedStarSystem.Spaceport.TransferPopulation(order.PopulationAffinity, order.PopulationCount, planet);
		// TransferPopulation returns how many units moved; the event is sent only when that number
		// is positive, so a transfer that moved nothing notifies no one.
		if (populationTransferred > 0)
		{
			Game.Assert(this.eventService != null && this.eventService.IsAlive);
			this.eventService.Target.Notify(new EventPopulationTransferredToSpaceport(this.empire));
		}
	}
	#endregion
	#endregion

	#region Rebellion
	#region OrderTriggerStarSystemRebellion
	/// <summary>
	/// Besides validating the rebellion order, this preprocessor carries much of it out: it draws
	/// which units rebel, posts one OrderTransferPopulationOnSystem per affinity to remove them,
	/// picks tagged small or medium designs worth the rebels' military power and posts the fleet's
	/// creation and its mission. It returns false when the system is invalid or unowned, or has
	/// rebels to remove but no non-invincible unit.
	/// </summary>
	private bool TriggerStarSystemRebellionPreprocessor(OrderTriggerStarSystemRebellion order)
	{
		if (!order.StarSystemGUID.IsValid)
		{
			Game.LogError("Preprocessor failed because the star system GUID is not valid.");
			return false;
		}

		IGameEntity gameEntity;
		if (!gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out gameEntity))
		{
			Game.LogError("Preprocessor failed because the star system could not be found in the repository.");
			return false;
		}

		ColonizedStarSystem starSystem = gameEntity as ColonizedStarSystem;

		if (starSystem == null)
		{
			Game.LogError("Preprocessor failed because the star system entity is not of type ColonizedStarSystem.");
			return false;
		}

		if (starSystem.Empire != this.Empire)
		{
			Game.LogError("Preprocessor failed because the star system is not owned by this empire.");
			return false;
		}

		// Get number of population(s) to leave the star system
		int populationToRemove = starSystem.PopulationToRemoveAfterRebellion;
		if (populationToRemove > 0)
		{
			// Make list of affinity from existing populations.
			var affinityList = new List<StaticString>();
			// One list entry per unit: 3 units of affinity A and 1 of B give [A, A, A, B];
			// invincible populations add none.
			foreach (var entry in starSystem.PopulationsByAffinity)
			{
				for (int i = 0; i < entry.Value.Count; i++)
				{
					if (!entry.Value.PopulationDefinition.IsInvincible)
					{
						affinityList.Add(entry.Key);
					}
				}
			}
			if (affinityList.Count == 0)
			{
				// Returns false before any order is posted.
				return false;
			}

			// Select the affinity for rebel
			var affinityPopulationToRemove = new Dictionary<StaticString, int>();
			for (int i = 0; i < populationToRemove && affinityList.Count > 0; i++)
			{
				// Each pick removes one entry from affinityList, so no single population unit is
				// chosen twice. A weighted draw: an affinity with 3 non-invincible units is three
				// times as likely as one with 1. If populationToRemove exceeds the list size,
				// the loop stops once the list is empty.
				int affinity = UnityEngine.Random.Range(0, affinityList.Count);
				var affinityString = affinityList[affinity];
				// Tallies the draws per affinity, so three draws of A, B, A give {A: 2, B: 1}.
				if (affinityPopulationToRemove.ContainsKey(affinityString))
				{
					affinityPopulationToRemove[affinityString] += 1;
				}
				else
				{
					affinityPopulationToRemove.Add(affinityString, 1);
				}
				affinityList.RemoveAt(affinity);
			}

			// Remove the population(s) from the star system
			var populationRemovedAsRebels = 0;
			foreach (var pair in affinityPopulationToRemove)
			{
				// The count is negated: two rebels of affinity A post an order with amount -2.
				var orderTransferPopulationOnSystem = new OrderTransferPopulationOnSystem(order.EmpireIndex, order.StarSystemGUID, pair.Key, -pair.Value);
				this.empire.PlayerControllers.Server.PostOrder(orderTransferPopulationOnSystem);
				// The sum of drawn units sizes the fleet's military power budget below.
				populationRemovedAsRebels += pair.Value;
			}

			// Creation of the fleet
			// Retrieve the first pirate empire
			var gameService = Services.GetService<IGameService>();
			// Only the first pirate empire in the game's enumeration receives the fleet.
			PirateEmpire pirateEmpire = (gameService.Game as Game).EnumerablePirateEmpires.FirstOrDefault();

			var pirateShipsWithTag = new List<ShipDesign>();
			var empireShipsWithTag = new List<ShipDesign>();

			// Two passes gather eligible designs: pass 0 reads this empire's DepartmentOfDefense
			// into pirateShipsWithTag, pass 1 reads the pirate empire's into empireShipsWithTag. A
			// design is kept only if it carries the needed tag, lacks the forbidden tag and its
			// size descriptor is small or medium.
			for (int iDesignType = 0; iDesignType < 2; iDesignType++)
			{
				var empire = iDesignType == 0 ? this.empire : pirateEmpire as Empire; 
				var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();

				// Get the ship design list
				foreach (var shipDesign in departmentOfDefense.AvailableShipDesigns)
				{
					// Ignore custom design of others empires
					if (this.Empire == empire && !shipDesign.CanBeEditedBy(this.empire))
					{
						continue;
					}

					// No Tag needed, then ignore
					var tags = shipDesign.Ship.GetTags();
					if (!tags.Contains(DepartmentOfTheInterior.RebellionShipNeededTagName))
					{
						continue;
					}
					// Tag forbidden, then ignore
					if (tags.Contains(DepartmentOfTheInterior.RebellionShipForbiddenTagName))
					{
						continue;
					}

					// Check the size of the ship. Only small and medium are allowed
					StaticString shipSize = shipDesign.Ship.GetDescriptorNameFromType(GuiShipDesign.ReadOnlyShipSizeDescriptorType);
					
					// Ignore big ships design
					if (shipSize != Ship.ShipSizeSmall && shipSize != Ship.ShipSizeMedium)
					{
						continue;
					}

					if (iDesignType == 0)
					{
						pirateShipsWithTag.Add(shipDesign);
					}
					else
					{
						empireShipsWithTag.Add(shipDesign);
					}
				}
			}
			// If neither list has a design, no fleet or mission is posted, yet the removal orders
			// above are already posted and the method still returns true.
			if (pirateShipsWithTag.Count + empireShipsWithTag.Count > 0)
			{
				// Shuffling changes which designs the greedy fill below meets first.
				pirateShipsWithTag.Shuffle();
				empireShipsWithTag.Shuffle();

				var departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
				Game.AssertNotNull(departmentOfDomesticAffairs);
				// Get the military power corresponding to the number of population(s) that are rebels
				float remainMilitaryPower = populationRemovedAsRebels * departmentOfDomesticAffairs.Senate.GetPropertyValue(SimulationProperties.Senate.RebellionArmyMilitaryPowerPerPopulation);

				// Select the ship with the corresponding military power. 
				var shipDesigns = new List<ShipDesign>();
				// Greedy fill in two phases: pirateShipsWithTag first, then empireShipsWithTag
				// with whatever budget is left. Each sweep walks the list backward, adding every
				// design whose power fits the remaining budget (a design can be added again on
				// later sweeps) and dropping those that no longer fit. Example with budget 10 and
				// powers [3, 5]: adds 5 (left 5), adds 3 (left 2), and the next sweep drops both.
				for (var phase = 0; phase < 2; phase++)
				{
					var listOfTagShips = phase == 0 ? pirateShipsWithTag : empireShipsWithTag;

					while (remainMilitaryPower > 0.0f &&
						   listOfTagShips.Count > 0)
					{
						for (int iShip = listOfTagShips.Count - 1; iShip >= 0; iShip--)
						{
							var shipDesign = listOfTagShips[iShip];
							float shipMilitaryPower = shipDesign.Ship.GetPropertyValue(SimulationProperties.Ship.MilitaryPower);
							if (shipMilitaryPower <= remainMilitaryPower)
							{
								shipDesigns.Add(shipDesign);
								remainMilitaryPower -= shipMilitaryPower;
							}
							else
							{
								listOfTagShips.RemoveAt(iShip);
							}
						}
					}
				}

				// Designs existed but none fit the budget; this is logged, yet the method still
				// returns true with the removal orders already posted.
				if (shipDesigns.Count == 0)
				{
					Game.LogError("Failed to find ship design to create rebellious pirate fleet on " + starSystem.LocalizedName);
					return true;
				}

				// Spawn the fleet
				var fleetGUID = gameEntityRepository.Target.GenerateGUID();
				var orderCreateFleet = new OrderCreateFleet(pirateEmpire.Index, starSystem.NodePosition, fleetGUID, shipDesigns.ToArray());
				Ticket ticket;
				// When the fleet order completes, the ticket callback is the star system's
				// OnRebelliousFleetCreated.
				this.empire.PlayerControllers.Server.PostOrder(orderCreateFleet, out ticket, starSystem.OnRebelliousFleetCreated);

				// Fleet mission
				var orderCreateFleetMission = new OrderCreateFleetMission(RebellionFleetMissionName, fleetGUID, new GameEntityGUID[]{ this.empire.GUID }, new GameEntityGUID[] { starSystem.GUID });
				this.empire.PlayerControllers.Server.PostOrder(orderCreateFleetMission);
			}
		}
		return true;
	}

	/// <summary>
	/// Repeats the lookup and ownership checks, then only resets the system's RebellionValue to 0;
	/// the removals and the fleet were posted by the preprocessor.
	/// </summary>
	private IEnumerator TriggerStarSystemRebellionProcessor(OrderTriggerStarSystemRebellion order)
	{
		if (!order.StarSystemGUID.IsValid)
		{
			Game.LogError("Processor failed because the star system GUID is not valid.");
			yield break;
		}

		IGameEntity gameEntity;
		if (!gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out gameEntity))
		{
			Game.LogError("Processor failed because the star system could not be found in the repository.");
			yield break;
		}

		ColonizedStarSystem starSystem = gameEntity as ColonizedStarSystem;

		if (starSystem == null)
		{
			Game.LogError("Processor failed because the star system entity is not of type ColonizedStarSystem.");
			yield break;
		}

		if (starSystem.Empire != this.Empire)
		{
			Game.LogError("Processor failed because the star system is not owned by this empire.");
			yield break;
		}

		// Remove rebellion points
		starSystem.RebellionValue = 0;
	}
	#endregion
	#endregion

	#region SpawnTraitorPopulation
	#region OrderTurnGhostPopulationIntoTraitor
	/// <summary>
	/// Accepts turning one ghost unit into a traitor when the planet resolves, its system is in the
	/// Ghost state and belongs to this empire, and it has population with a unit that the system
	/// picks to remove first. Before the remaining checks run in
	/// SpawnTraitorPopulationPreprocessor, it writes FavoredColonizedPlanetGUID into the order from
	/// the underlying planet's ColonizedPlanet, when there is one.
	/// </summary>
	private bool TurnGhostPopulationIntoTraitorPreprocessor(OrderTurnGhostPopulationIntoTraitor order)
	{
		ColonizedPlanet ghostPlanet;
		if (!this.gameEntityRepository.Target.TryGetValue(order.GhostPlanetGUID, out ghostPlanet))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ColonizedPlanet#{2}", this.empire, order.GetType(), order.GhostPlanetGUID);
			return false;
		}
		if (ghostPlanet.ColonizedStarSystem == null || ghostPlanet.ColonizedStarSystem.State != StarSystemState.Ghost)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ghost", this.empire, order.GetType(), ghostPlanet);
			return false;
		}
		if (ghostPlanet.Empire != this.empire)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not owned by {3}", this.empire, order.GetType(), ghostPlanet, this.empire);
			return false;
		}
		Population populationToRemove = ghostPlanet.ColonizedStarSystem.GetPopulationToRemoveFirst();
		if (ghostPlanet.PopulationCount <= 0 || populationToRemove == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot remove populations from {2}", this.empire, order.GetType(), ghostPlanet);
			return false;
		}
		if (ghostPlanet.Planet.ColonizedPlanet != null)
		{
			order.FavoredColonizedPlanetGUID = ghostPlanet.Planet.ColonizedPlanet.GUID;
		}
		return this.SpawnTraitorPopulationPreprocessor(order);
	}

	/// <summary>
	/// Looks the ghost planet up again and removes one unit of the affinity returned by
	/// GetPopulationToRemoveFirst (third argument true). It then yields the enumerator of
	/// SpawnTraitorPopulationProcessor to the caller. The Ghost state and ownership are not checked
	/// again here.
	/// </summary>
	private IEnumerator TurnGhostPopulationIntoTraitorProcessor(OrderTurnGhostPopulationIntoTraitor order)
	{
		IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(entityRepositoryService);
		ColonizedPlanet ghostPlanet;
		if (!entityRepositoryService.TryGetValue(order.GhostPlanetGUID, out ghostPlanet))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ColonizedPlanet#{2}", this.empire, order.GetType(), order.GhostPlanetGUID);
			yield break;
		}
		Population populationToRemove = ghostPlanet.ColonizedStarSystem.GetPopulationToRemoveFirst();
		if (ghostPlanet.PopulationCount <= 0 || populationToRemove == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot remove populations from {2}", this.empire, order.GetType(), ghostPlanet);
			yield break;
		}
		ghostPlanet.RemovePopulation(populationToRemove.Affinity, 1, true);
		yield return this.SpawnTraitorPopulationProcessor(order);
	}
	#endregion
	#endregion

	#region UpdateBestSystem
	#region OrderUpdateBestSystem
	/// <summary>
	/// Picks the best system during preprocessing and stores its GUID in the order, where the
	/// processor reads it. Only systems in the Colony state count. The home system wins as soon as
	/// it is met, even over a higher score seen earlier; otherwise the highest BestSystemScore
	/// wins, and ties keep the earlier system. Example: [A colony 5, B colony 8] gives B; [A colony
	/// 9, Home colony] gives Home. Always returns true.
	/// </summary>
	private bool UpdateBestSystemPreprocessor(OrderUpdateBestSystem order)
	{
		float bestSystemScore = float.MinValue;
		GameEntityGUID bestEntityGUID = GameEntityGUID.Zero;

		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem starSystem = this.ColonizedStarSystems[i];
			if (starSystem.State != StarSystemState.Colony)
			{
				continue;
			}
			if (starSystem == this.HomeSystem)
			{
				bestEntityGUID = starSystem.GUID;
				break;
			}
			float systemScore = starSystem.GetPropertyValue(SimulationProperties.StarSystem.BestSystemScore);
			if (systemScore > bestSystemScore)
			{
				bestSystemScore = systemScore;
				bestEntityGUID = starSystem.GUID;
			}
		}
		order.ColonizedStarSystemGUID = bestEntityGUID;
		return true;
	}

	/// <summary>
	/// A valid GUID is resolved with GetStarSystem and set as the best system; otherwise the best
	/// system is cleared by passing null.
	/// </summary>
	private IEnumerator UpdateBestSystemProcessor(OrderUpdateBestSystem order)
	{
		if (order.ColonizedStarSystemGUID.IsValid)
		{
			ColonizedStarSystem colonizedStarSystem = GetStarSystem(order.ColonizedStarSystemGUID);
			SetBestSystem(colonizedStarSystem);
		}
		else
		{
			SetBestSystem(null);
		}
		yield break;
	}
	#endregion
	#endregion
	#endregion

	#region IPopulationOwner
	public event Action<StaticString> OnPopulationCountChanged;
	#endregion

	/// <summary>
	/// Looked up in the SimulationDescriptor database on first access and cached in a static field
	/// shared by every instance. A failed lookup is logged, and the lookup runs again on a later
	/// access while the field is still null.
	/// </summary>
	public static SimulationDescriptor MajorPopulationDescriptor
	{
		get
		{
			if (majorPopulationDescriptor == null)
			{
				var databaseService = Databases.GetDatabase<SimulationDescriptor>();
				if (!databaseService.TryGetValue(Population.MajorPopulationDescriptor, out majorPopulationDescriptor))
				{
					Game.LogError("Could not retrieve major population descriptor '{0}'.", Population.MajorPopulationDescriptor);
				}
			}
			return majorPopulationDescriptor;
		}
	}

	/// <summary>
	/// Uses the same lazy lookup and caching as MajorPopulationDescriptor, keyed by
	/// Population.NonMajorPopulationDescriptor.
	/// </summary>
	public static SimulationDescriptor NonMajorPopulationDescriptor
	{
		get
		{
			if (nonMajorPopulationDescriptor == null)
			{
				var databaseService = Databases.GetDatabase<SimulationDescriptor>();
				if (!databaseService.TryGetValue(Population.NonMajorPopulationDescriptor, out nonMajorPopulationDescriptor))
				{
					Game.LogError("Could not retrieve minor population descriptor '{0}'.", Population.NonMajorPopulationDescriptor);
				}
			}
			return nonMajorPopulationDescriptor;
		}
	}

	/// <summary>
	/// Returns the backing dictionary itself, so callers see its current contents and any change
	/// they make to it.
	/// </summary>
	public System.Collections.Generic.Dictionary<StaticString, Population> PopulationsByAffinity
	{
		get
		{
			return this.populationsByAffinity;
		}
	}

	/// <summary>
	/// Not stored as a count: it is read from the empire's Population property and rounded, so 12.4
	/// gives 12 and 12.6 gives 13.
	/// </summary>
	public int PopulationCount
	{
		get
		{
			return Mathf.RoundToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.Population));
		}
	}

	// The empire-wide populations are the sum of the systems' ones: they are never moved as such.
	public bool CanMovePopulation
	{
		get
		{
			return false;
		}
	}
}
