/*
 * Manages the empire-owned units of this defense agency: probes, obliterator projectiles, ships
 * and fleets, plus ground battle outcome selection and damage reports. Creation methods build an
 * entity, load it against the empire, add it to the agency's lists and register it with the game
 * entity repository when that service is still alive; destruction methods undo these steps and
 * then dispose or release the entity. Fleets are kept in a GUID-sorted list that AddFleet and
 * RemoveFleet maintain, and DestroyShip feeds emptied fleets back into fleet removal. OnInitialize
 * must run before the load methods, because it sets the weak reference to the entity repository
 * that they use, and it registers the per-turn passes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Interop;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Adds the new probe as a child of the empire and refreshes the empire before tracking it, so
	/// the empire's simulation sees the probe from the start; repository registration is skipped if
	/// the service has gone away.
	/// </summary>
	public Probe CreateProbe(GameEntityGUID probeGuid, GalaxyPosition position)
	{
		Probe probe = new Probe(probeGuid, this.empire);
		probe.GalaxyPosition = position;
		probe.Load(this.empire);
		this.empire.AddChild(probe);
		this.empire.Refresh(false);
		this.probes.Add(probe);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(probe);
		}
		return probe;
	}

	/// <summary>
	/// Reverses CreateProbe: detaches from the empire, unregisters, stops tracking, and only then
	/// disposes, so nothing still refers to a disposed probe.
	/// </summary>
	public void DestroyProbe(Probe probe)
	{
		Game.AssertNotNull<Probe>(probe);
		this.empire.RemoveChild(probe);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Unregister(probe);
		}
		this.probes.Remove(probe);
		probe.Dispose();
	}

	/// <summary>
	/// Unlike probes, the projectile is not added as a child of the empire; it is only tracked in
	/// obliteratorProjectiles and registered, with vision switched on before Load.
	/// </summary>
	public ObliteratorProjectile CreateObliteratorProjectile(GameEntityGUID obliteratorProjectileGuid, GalaxyPosition origin, StarSystemNode destination, float speed)
	{
		ObliteratorProjectile obliteratorProjectile = new ObliteratorProjectile(obliteratorProjectileGuid, this.empire, origin, destination, speed);
		obliteratorProjectile.SetVisionActive(true, false);
		obliteratorProjectile.Load(this.empire);
		this.obliteratorProjectiles.Add(obliteratorProjectile);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Register(obliteratorProjectile);
		}
		return obliteratorProjectile;
	}

	/// <summary>
	/// Mirrors CreateObliteratorProjectile and ends with Release rather than Dispose.
	/// </summary>
	public void DestroyObliteratorProjectile(ObliteratorProjectile obliteratorProjectile)
	{
		Game.AssertNotNull<ObliteratorProjectile>(obliteratorProjectile);
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Unregister(obliteratorProjectile);
		}
		this.obliteratorProjectiles.Remove(obliteratorProjectile);
		obliteratorProjectile.Release();
	}

	/// <summary>
	/// Destroys a ship, with several ways out. Hero ships are refused with a logged error.
	/// Motherships are wrecked instead when wreckMotherships is set, after the destroyed event has
	/// already been raised. Indestructible ships are moved to a fallback garrison rather than
	/// disposed. Otherwise the ship is removed from its garrison, unregistered and disposed, and
	/// its fleet is removed if this left it empty.
	/// </summary>
	public void DestroyShip(Ship ship, bool dispose = true, bool wreckMotherships = true, bool disposeFleet = true, int empireWhoCausedDestruction = -1, bool discreet = false)
	{
		Game.AssertNotNull<Ship>(ship);
		if (ship is HeroShip)
		{
			Diagnostics.LogError("Destroying a Hero Ship is forbidden");
			return;
		}
		// The event is raised before any of the early returns below, so listeners hear of a
		// wrecked mothership too.
		IEventService service = Services.GetService<IEventService>();
		service.Notify(new EventShipDestroyed(base.Empire as Empire, ship));
		Mothership mothership = ship as Mothership;
		if (mothership != null && wreckMotherships)
		{
			mothership.Wreck(empireWhoCausedDestruction);
			return;
		}
		// Juggernaut losses are counted on the empire by adding 1 to the current property value
		// and writing it back as the base value, for example 2 becomes 3.
		if (ship.IsJuggernaut)
		{
			float lostJuggernautCount = this.empire.GetPropertyValue(SimulationProperties.Empire.LostJuggernautCount);
			this.empire.SetPropertyBaseValue(SimulationProperties.Empire.LostJuggernautCount, lostJuggernautCount + 1f);
			this.empire.Refresh(true);
		}
		// The owner and garrison are read before RemoveShip, since the later steps still need the
		// original garrison.
		Empire empire = ship.Empire;
		Garrison garrison = ship.Garrison;
		garrison.RemoveShip(ship, true, discreet);
		// If no fallback garrison is found, the indestructible ship is treated like any other and
		// disposed below.
		if (ship.IsIndestructible)
		{
			Garrison garrisonToTeleportDestroyedShip = this.GetGarrisonToTeleportDestroyedShip();
			if (garrisonToTeleportDestroyedShip != null)
			{
				ShipSection coreSection = ship.GetCoreSection();
				if (coreSection != null)
				{
					coreSection.SetPropertyBaseValue(SimulationProperties.ShipSection.Health, 1f);
					ship.Refresh(true);
				}
				garrisonToTeleportDestroyedShip.AddShip(ship, false);
				// The lock-in order is only posted where the owner has a server player controller.
				if (empire.PlayerControllers.Server != null)
				{
					Order order = new OrderForceEntityAction(empire.Index, LockInGarrisonShipAction.LockInGarrisonAfterDestructionActionName, ship, new EntityActionContext_Garrison(garrisonToTeleportDestroyedShip));
					empire.PlayerControllers.Server.PostOrder(order);
				}
				// Overrides the caller's dispose argument so the teleported ship survives.
				dispose = false;
			}
		}
		if (dispose)
		{
			if (this.gameEntityRepositoryService.IsAlive)
			{
				this.gameEntityRepositoryService.Target.Unregister(ship);
			}
			// A ship still taking part in an encounter is not disposed; its garrison reference is
			// set back to the one it was just removed from.
			if (ship.Encounter == null)
			{
				ship.Dispose();
			}
			else
			{
				ship.SetGarrison(garrison);
			}
		}
		if (disposeFleet)
		{
			Fleet fleet = garrison as Fleet;
			if (fleet != null && fleet.IsEmpty)
			{
				this.OnFleetEmptied(fleet);
			}
		}
	}

	/// <summary>
	/// Adds healthAmount to each ship's core section and then destroys any ship whose total health
	/// is at or below zero, so a negative amount can be used as damage. The fleet must belong to
	/// this agency.
	/// </summary>
	public void HealFleet(Fleet fleet, float healthAmount, bool includeHeroShip = false)
	{
		Game.Assert(this.Fleets.Contains(fleet));
		List<Ship> shipsToHeal = null;
		// The ships are copied into a new list because DestroyShip removes ships from the fleet
		// while this loop is still running.
		if (includeHeroShip)
		{
			shipsToHeal = new List<Ship>(fleet.ShipsIncludingHero);
		}
		else
		{
			shipsToHeal = new List<Ship>(fleet.Ships);
		}
		for (int i = 0; i < shipsToHeal.Count; i++)
		{
			Ship ship = shipsToHeal[i];
			Game.AssertNotNull<Ship>(ship);
			ShipSection coreSection = ship.GetCoreSection();
			Game.AssertNotNull<ShipSection>(coreSection);
			// ResetHealth takes a fraction of maximum, not an absolute value: current 40 plus 20
			// against a maximum of 100 gives 60 / 100 = 0.6.
			float newHealth = coreSection.GetPropertyValue(SimulationProperties.ShipSection.Health) + healthAmount;
			float maximumCoreHealth = coreSection.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth);
			coreSection.ResetHealth(newHealth / maximumCoreHealth);
			ship.Refresh(false);
			float shipHealth = ship.GetPropertyValue(SimulationProperties.Ship.Health);
			if (shipHealth <= 0f)
			{
				// Uses the default DestroyShip arguments, so an emptied fleet is also removed, and
				// the loop keeps going over the copied list.
				this.DestroyShip(ship, true, true, true, -1, false);
			}
		}
	}

	/// <summary>
	/// Walks the list from the end so the index stays valid when a fleet is removed from
	/// this.fleets during the loop. Fleets in an encounter are skipped entirely.
	/// </summary>
	public void RemoveAndDestroyAllFleets(bool includeMotherships)
	{
		for (int i = this.fleets.Count - 1; i >= 0; i--)
		{
			Fleet fleet = this.fleets[i];
			if (!fleet.IsInEncounter)
			{
				// When motherships are to be kept, a fleet holding one keeps the mothership and
				// loses only its other ships.
				if (Mothership.FleetContainsMothership(fleet) && !includeMotherships)
				{
					this.DestroyAllShipsButMothership(fleet);
				}
				else
				{
					this.RemoveAndDestroyFleet(fleet, false);
				}
			}
		}
	}

	/// <summary>
	/// Null fleets are ignored, and so are fleets already owned by another empire or whose GUID is
	/// already in the list; each of the last two is logged.
	/// </summary>
	public void AddFleet(Fleet fleet)
	{
		if (fleet == null)
		{
			return;
		}
		if (fleet.Empire != null && fleet.Empire != this.empire)
		{
			Game.LogError("Trying to add a fleet for empire #{0} that is already owned by another empire.", new object[]
			{
				this.empire.Index
			});
			return;
		}
		// The fleet list is kept sorted by GUID so BinarySearch works. A negative result is the
		// bitwise complement of the insertion index, so ~searchResult below keeps the order. For example,
		// -3 means insert at index 2.
		int searchResult = this.fleets.BinarySearch((Fleet match) => match.GUID.CompareTo(fleet.GUID));
		if (searchResult >= 0)
		{
			Diagnostics.LogWarning("The fleet #{0} could not be added to the empire #{1} because it is already present in its list of fleets.", new object[]
			{
				fleet.GUID,
				this.empire.Index
			});
			return;
		}
		this.fleets.Insert(~searchResult, fleet);
		// Ownership and the empire's child link are set only after the insert succeeds, then
		// listeners are told of the addition.
		fleet.Empire = this.empire;
		this.empire.AddChild(fleet);
		this.empire.Refresh(false);
		this.OnFleetsCollectionChange(CollectionChangeAction.Add, fleet);
	}

	/// <summary>
	/// Does nothing for null fleets or fleets that another empire owns or that have no owner. Any
	/// assigned hero loses its role first.
	/// </summary>
	public void RemoveFleet(Fleet fleet)
	{
		if (fleet == null)
		{
			return;
		}
		if (fleet.Empire == null || fleet.Empire != this.empire)
		{
			return;
		}
		if (fleet.AssignedHero != null)
		{
			fleet.AssignedHero.SetRole(null, false);
		}
		// The event and child removal happen only if the fleet was actually in the list, but
		// Empire is cleared in either case.
		if (this.fleets.Remove(fleet))
		{
			this.OnFleetsCollectionChange(CollectionChangeAction.Remove, fleet);
			this.empire.RemoveChild(fleet);
			this.empire.Refresh(false);
		}
		fleet.Empire = null;
	}

	public void OnFleetEmptied(Fleet fleet)
	{
		this.RemoveAndDestroyFleet(fleet, false);
	}

	/// <summary>
	/// Scans the list in order and returns null when no fleet has that GUID.
	/// </summary>
	public Fleet GetFleetByGUID(GameEntityGUID guid)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			if (this.Fleets[i].GUID == guid)
			{
				return this.Fleets[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Changes the affinity of every transiting population that matches the old one, on ships in
	/// fleets and hangars, hero ships included; ships with no population array are skipped.
	/// </summary>
	public void SwitchFaction(StaticString oldMajorPopulationAffinity, StaticString newMajorPopulationAffinity)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			foreach (Ship fleetShip in this.Fleets[i].ShipsIncludingHero)
			{
				TransitingPopulation[] fleetShipPopulation = fleetShip.PopulationOnBoard;
				if (fleetShipPopulation != null)
				{
					for (int j = 0; j < fleetShipPopulation.Length; j++)
					{
						if (fleetShipPopulation[j].Affinity == oldMajorPopulationAffinity)
						{
							fleetShipPopulation[j].SwitchAffinity(newMajorPopulationAffinity);
						}
					}
				}
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> keyValuePair in this.HangarsByGameEntityGUID)
		{
			Hangar value = keyValuePair.Value;
			foreach (Ship hangarShip in value.ShipsIncludingHero)
			{
				TransitingPopulation[] hangarShipPopulation = hangarShip.PopulationOnBoard;
				if (hangarShipPopulation != null)
				{
					for (int k = 0; k < hangarShipPopulation.Length; k++)
					{
						if (hangarShipPopulation[k].Affinity == oldMajorPopulationAffinity)
						{
							hangarShipPopulation[k].SwitchAffinity(newMajorPopulationAffinity);
						}
					}
				}
			}
		}
	}

	public void PostFactionTraitCommandsExecution()
	{
		this.ResetPlayDeck();
	}

	/// <summary>
	/// Picks the valid outcome with the lowest Priority value. Because the comparison is strict,
	/// the first candidate met wins a tie: with valid priorities 3, 1, 1 the first priority-1
	/// outcome is kept. A battle may be recorded only once per pending set.
	/// </summary>
	public void NotifyGroundBattleVictory(GroundBattle groundBattle)
	{
		Game.Assert(!this.pendingGroundBattleOutcomes.ContainsKey(groundBattle.GUID), "{0} has already been added to the list of won ground battles.", new object[]
		{
			groundBattle
		});
		IDatabase<GroundBattleOutcomeDefinition> database = Databases.GetDatabase<GroundBattleOutcomeDefinition>(false);
		Game.AssertNotNull<IDatabase<GroundBattleOutcomeDefinition>>(database);
		GroundBattleOutcomeDefinition bestOutcome = null;
		int bestPriority = int.MaxValue;
		foreach (GroundBattleOutcomeDefinition candidateOutcome in database)
		{
			if (candidateOutcome.Priority < bestPriority && candidateOutcome.IsValid(groundBattle, null))
			{
				bestOutcome = candidateOutcome;
				bestPriority = candidateOutcome.Priority;
			}
		}
		Game.AssertNotNull<GroundBattleOutcomeDefinition>(bestOutcome);
		// Only the outcome's name is stored, keyed by battle GUID; ServerForceSelectedOutcome
		// looks it up again by name.
		this.pendingGroundBattleOutcomes.Add(groundBattle.GUID, bestOutcome.Name);
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull<IEventService>(service);
		service.Notify(new EventGroundBattleOutcomeSelection(this.empire, groundBattle));
		// Marks the defender's star system as waiting until an outcome is applied.
		groundBattle.DefenderColonizedStarSystem.IsWaitingForGroundBattleOutcome = true;
	}

	/// <summary>
	/// Returns the default StaticString value when no outcome is pending for that battle.
	/// </summary>
	public StaticString GetSelectedGroundBattleOutcome(GameEntityGUID groundBattleGUID)
	{
		StaticString result;
		this.pendingGroundBattleOutcomes.TryGetValue(groundBattleGUID, out result);
		return result;
	}

	public void RegisterDamageReport(DamageReport report)
	{
		this.damageReports.Add(report);
	}

	/// <summary>
	/// Turns the pending choice into an order posted through the server controller. Returns quietly
	/// if nothing is pending, and logs and returns if the battle or the stored definition can't be
	/// found.
	/// </summary>
	public void ServerForceSelectedOutcome(GameEntityGUID guid)
	{
		StaticString name;
		if (!this.pendingGroundBattleOutcomes.TryGetValue(guid, out name))
		{
			return;
		}
		GroundBattle groundBattle;
		if (!this.gameEntityRepositoryService.Target.TryGetValue<GroundBattle>(guid, out groundBattle))
		{
			Game.LogError("Could not retrieve entity #{0}", new object[]
			{
				guid
			});
			return;
		}
		IDatabase<GroundBattleOutcomeDefinition> database = Databases.GetDatabase<GroundBattleOutcomeDefinition>(false);
		Game.AssertNotNull<IDatabase<GroundBattleOutcomeDefinition>>(database);
		GroundBattleOutcomeDefinition selectedOutcome;
		if (!database.TryGetValue(name, out selectedOutcome))
		{
			Game.LogError("Could not retrieve GroundBattleOutcomeDefinition {0}", new object[]
			{
				name
			});
			return;
		}
		// If the stored outcome is no longer valid for the battle's current state, it is chosen
		// again with the same lowest-priority rule as NotifyGroundBattleVictory.
		if (!selectedOutcome.IsValid(groundBattle, null))
		{
			selectedOutcome = null;
			int bestPriority = int.MaxValue;
			foreach (GroundBattleOutcomeDefinition candidateOutcome in database)
			{
				if (candidateOutcome.Priority < bestPriority && candidateOutcome.IsValid(groundBattle, null))
				{
					selectedOutcome = candidateOutcome;
					bestPriority = candidateOutcome.Priority;
				}
			}
		}
		Game.AssertNotNull<GroundBattleOutcomeDefinition>(selectedOutcome);
		Order order = new OrderSelectGroundBattleOutcome(this.empire.Index, groundBattle.GUID, selectedOutcome.Name, true);
		this.empire.PlayerControllers.Server.PostOrder(order);
	}

	public IEnumerable<DamageReport> GetDamageReports()
	{
		return this.damageReports;
	}

	/// <summary>
	/// Rebuilds runtime state after deserialization: loads and registers fleets, probes and
	/// projectiles, turns saved ship design GUID lists back into objects, hooks into the senate and
	/// the play deck, then refreshes the empire.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		if (this.fleetNameGenerator == null)
		{
			this.fleetNameGenerator = new FleetNameGenerator(FleetNameGenerator.FindFleetNameMappingDefinition(this.empire.Faction));
		}
		for (int fleetIndex = 0; fleetIndex < this.fleets.Count; fleetIndex++)
		{
			Fleet fleet = this.fleets[fleetIndex];
			fleet.Load();
			this.gameEntityRepositoryService.Target.Register(fleet);
			// Vision and fog of war are marked dirty so they are worked out again for the loaded
			// entities.
			fleet.SetVisionAndFogOfWarDirty();
		}
		for (int probeIndex = 0; probeIndex < this.probes.Count; probeIndex++)
		{
			Probe probe = this.probes[probeIndex];
			probe.Load(this.empire);
			this.gameEntityRepositoryService.Target.Register(probe);
			probe.SetVisionAndFogOfWarDirty();
		}
		for (int obliteratorProjectileIndex = 0; obliteratorProjectileIndex < this.obliteratorProjectiles.Count; obliteratorProjectileIndex++)
		{
			ObliteratorProjectile obliteratorProjectile = this.obliteratorProjectiles[obliteratorProjectileIndex];
			obliteratorProjectile.Load(this.empire);
			this.gameEntityRepositoryService.Target.Register(obliteratorProjectile);
			obliteratorProjectile.SetVisionAndFogOfWarDirty();
		}
		// The phantom garrison has to exist before the available designs below are bound to it.
		this.CreatePhantomGarrison();
		if (this.availableShipDesignsGuids != null)
		{
			// Both design lists are cleared and rebuilt only when the saved GUID list exists; a
			// GUID missing from the repository is logged and skipped.
			this.availableShipDesigns.Clear();
			for (int availableShipDesignsGuidsIndex = 0; availableShipDesignsGuidsIndex < this.availableShipDesignsGuids.Count; availableShipDesignsGuidsIndex++)
			{
				ShipDesign availableShipDesign;
				if (!this.gameEntityRepositoryService.Target.TryGetValue<ShipDesign>(this.availableShipDesignsGuids[availableShipDesignsGuidsIndex], out availableShipDesign))
				{
					Game.LogWarning("Could not retrieve entity #{0}", new object[]
					{
						this.availableShipDesignsGuids[availableShipDesignsGuidsIndex]
					});
				}
				else
				{
					this.availableShipDesigns.Add(availableShipDesign);
					this.BindShipToPhantomGarrison(availableShipDesign.Ship, false);
				}
			}
		}
		if (this.outdatedShipDesignsGuids != null)
		{
			this.outdatedShipDesigns.Clear();
			for (int outdatedShipDesignsGuidsIndex = 0; outdatedShipDesignsGuidsIndex < this.outdatedShipDesignsGuids.Count; outdatedShipDesignsGuidsIndex++)
			{
				ShipDesign outdatedShipDesign;
				if (!this.gameEntityRepositoryService.Target.TryGetValue<ShipDesign>(this.outdatedShipDesignsGuids[outdatedShipDesignsGuidsIndex], out outdatedShipDesign))
				{
					Game.LogWarning("Could not retrieve entity #{0}", new object[]
					{
						this.outdatedShipDesignsGuids[outdatedShipDesignsGuidsIndex]
					});
				}
				else
				{
					// Outdated designs are kept in their list but, unlike available ones, are not
					// bound to the phantom garrison.
					this.outdatedShipDesigns.Add(outdatedShipDesign);
				}
			}
		}
		DepartmentOfDomesticAffairs agency = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
		if (agency != null && agency.Senate != null)
		{
			this.senate = agency.Senate;
			this.senate.OnActiveLawCollectionChanged += this.Senate_OnActiveLawCollectionChanged;
		}
		if (this.playDeckController == null)
		{
			// The play deck size comes from the empire's slot count property, rounded to the
			// nearest whole number, for example 4.6 gives 5 slots.
			this.playDeckController = new EncounterPlayDeckController(Mathf.RoundToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckSlotsCount)));
		}
		this.playDeckController.Deck.UnlockedSlotsCountChanged += this.EncounterPlayDeck_UnlockedSlotCountsChanged;
		this.ResetPlayDeckCostInterpreterContext();
		base.Empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Finishes loading once the game object is available: fleets get the game, and hangars not yet
	/// in the repository are loaded and attached to their owning star system. Hangars whose owner
	/// can't be found are deleted together with their ships.
	/// </summary>
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		yield return base.OnLoadGame(game);
		for (int fleetIndex = 0; fleetIndex < this.fleets.Count; fleetIndex++)
		{
			Fleet fleet = this.fleets[fleetIndex];
			fleet.LoadGame((Game)game);
		}
		// Failed keys are collected first and removed after the loop, since the dictionary can't
		// be changed while it is being enumerated.
		List<GameEntityGUID> failureList = new List<GameEntityGUID>();
		foreach (KeyValuePair<GameEntityGUID, Hangar> keyValuePair in this.hangarsByGameEntityGUID)
		{
			Hangar value = keyValuePair.Value;
			if (!this.gameEntityRepositoryService.Target.Contains(value.GUID))
			{
				value.Load();
				if (value.OwnerEntity == null)
				{
					Game.LogError("Hangar {0} failed to retrieve its ColonizedStarSystem. It will be deleted.", new object[]
					{
						value.GUID
					});
					failureList.Add(keyValuePair.Key);
				}
				else
				{
					// The owner is cast to ColonizedStarSystem with as, so an owner of any other
					// type gives null here.
					ColonizedStarSystem colonizedStarSystem = value.OwnerEntity as ColonizedStarSystem;
					colonizedStarSystem.AddChild(value);
					this.gameEntityRepositoryService.Target.Register(value);
				}
			}
		}
		for (int failureIndex = 0; failureIndex < failureList.Count; failureIndex++)
		{
			GameEntityGUID key = failureList[failureIndex];
			Hangar hangar = this.hangarsByGameEntityGUID[key];
			this.hangarsByGameEntityGUID.Remove(key);
			// Ships are destroyed from the last index down, and only the one at index 0 is
			// destroyed non-discreetly: with 3 ships, indices 2 and 1 are discreet and index 0 is
			// not.
			for (int shipIndex = hangar.Ships.Count - 1; shipIndex >= 0; shipIndex--)
			{
				bool isLastShip = shipIndex == 0;
				Ship ship = hangar.Ships[shipIndex];
				bool discreet = !isLastShip;
				this.DestroyShip(ship, true, true, true, -1, discreet);
			}
			// Ownership links are cleared before Dispose so the hangar no longer points at the
			// empire or a star system.
			hangar.Empire = null;
			hangar.OwnerEntity = null;
			hangar.Dispose();
		}
		yield break;
	}

	/// <summary>
	/// Gets the services, subscribes to the events of the services and sibling agencies, and
	/// registers this agency's turn passes; the string arrays name passes that must run earlier in
	/// the same phase.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		IGameEntityRepositoryService gameEntityRepository = Services.GetService<IGameEntityRepositoryService>();
		// The repository is held through a weak reference, which is why other methods check
		// IsAlive before using it.
		this.gameEntityRepositoryService = new Cyrotor.WeakReference<IGameEntityRepositoryService>(gameEntityRepository);
		this.shipDesignRepositoryService = Services.GetServiceWeakRef<IShipDesignRepositoryService>();
		Game.Assert(this.shipDesignRepositoryService != null && this.shipDesignRepositoryService.IsAlive);
		this.shipDesignRepositoryService.Target.ShipDesignRepositoryChange += this.ShipDesignRepositoryService_ShipDesignRepositoryChange;
		this.minigamesManagementService = Services.GetServiceWeakRef<IMinigamesManagementService>();
		Game.Assert(this.minigamesManagementService != null && this.minigamesManagementService.IsAlive);
		this.minigamesManagementService.Target.MinigamesUpdated += this.MinigamesManagementService_MinigamesUpdated;
		ISessionService sessionService = Services.GetService<ISessionService>();
		Game.AssertNotNull<ISessionService>(sessionService);
		// Server visibility updates are listened to only when this session is hosting.
		if (sessionService.Session != null && sessionService.Session.IsHosting)
		{
			this.visibilityService = Services.GetService<IVisibilityService>();
			Game.AssertNotNull<IVisibilityService>(this.visibilityService);
			this.visibilityService.ServerVisibilityUpdated += this.VisibilityService_ServerVisibilityUpdated;
		}
		this.colonizedStarSystemRepositoryService = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
		Game.Assert(this.colonizedStarSystemRepositoryService != null && this.colonizedStarSystemRepositoryService.IsAlive);
		this.departmentOfIndustry = this.empire.GetAgency<DepartmentOfIndustry>();
		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.AddConstructionChangeEventHandler<ShipDesign>(this.DepartmentOfDefense_ShipDesignConstructionchange);
		}
		this.departmentOfScience = this.empire.GetAgency<DepartmentOfScience>();
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
		}
		this.departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.ColonizedStarSystemCollectionChange += this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
		}
		IDatabase<ShipConditionalConstructionEffectDefinition> shipBonusEffectDefinitionsDatabase = Databases.GetDatabase<ShipConditionalConstructionEffectDefinition>(false);
		Game.AssertNotNull<IDatabase<ShipConditionalConstructionEffectDefinition>>(shipBonusEffectDefinitionsDatabase);
		this.shipBonusEffectDefinitions.AddRange(shipBonusEffectDefinitionsDatabase.GetValues());
		// The starting-fleet invisibility pass is registered only while that step has not yet been
		// handled.
		if (!this.hasHandledStartingInvisibleFleets)
		{
			base.Empire.RegisterPass("GameServerState_Turn_Begin", "MakeStartingFleetsInvisible", new Agency.Action(this.GameServerState_Turn_Begin_MakeStartingFleetsInvisible), new string[0]);
		}
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "HandleElimination", new Agency.Action(this.GameServerState_Turn_Begin_HandleElimination), new string[0]);
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "AutoUpgradeDefaultShipDesigns", new Agency.Action(this.GameServerState_Turn_Begin_AutoUpgradeUnlockableShipDesigns), new string[0]);
		// Runs after AutoUpgradeDefaultShipDesigns, so starting ships are upgraded to designs that
		// are already up to date.
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "UpgradeStartingShips", new Agency.Action(this.GameServerState_Turn_Begin_UpgradeStartingShips), new string[]
		{
			"AutoUpgradeDefaultShipDesigns"
		});
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "TransferExcessManpower", new Agency.Action(this.GameClientState_Turn_Begin_TransferExcessManpower), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "HandleElimination", new Agency.Action(this.GameClientState_Turn_Begin_HandleElimination), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "ManpowerUpgradeAutoUnlock", new Agency.Action(this.GameClientState_Turn_Begin_ManpowerUpgradeAutoUnlock), new string[0]);
		// Runs after ManpowerUpgradeAutoUnlock in the client turn-begin phase, so the refill
		// reflects any upgrade unlocked there.
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "RefreshManpowerRefill", new Agency.Action(this.GameClientState_Turn_Begin_RefreshManpowerRefill), new string[]
		{
			"ManpowerUpgradeAutoUnlock"
		});
		base.Empire.RegisterPass("GameServerState_Turn_FinishedAndLocked", "HandleGroundBattleOutcomes", new Agency.Action(this.GameServerState_Turn_FinishedAndLocked_ClearPendingGroundBattleOutcomes), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "AutoRepairShips", new Agency.Action(this.GameClientState_Turn_End_AutoRepairShips), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "ComputeShipExperience", new Agency.Action(this.GameClientState_Turn_End_ComputeShipExperience), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdatePlayDeckChangeCostRemainingTurns", new Agency.Action(this.GameClientState_Turn_End_UpdatePlayDeckChangeCostRemainingTurns), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_End", "NotifyReadyJuggernauts", new Agency.Action(this.GameClientState_Turn_End_NotifyReadyJuggernauts), new string[0]);
		// This pass runs after DepartmentOfIndustry's ComputeBuildConstruction.
		base.Empire.RegisterPass("GameClientState_Turn_End", "RefreshManpowerRefill", new Agency.Action(this.GameClientState_Turn_End_RefreshManpowerRefill), new string[]
		{
			"ComputeBuildConstruction"
		});
		base.Empire.RegisterPass("GameClientState_Turn_End", "ResetFleetInterceptionStatus", new Agency.Action(this.GameClientState_Turn_End_ResetFleetInterceptionStatus), new string[0]);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ClearDamageReports", new Agency.Action(this.GameClientState_Turn_End_ClearDamageReports), new string[0]);
		base.Empire.RegisterPass("GameServerState_Turn_Ended", "SendFleetsPendingOrders", new Agency.Action(this.GameServerState_Turn_Ended_SendFleetsPendingOrders), new string[0]);
		// Subscribed last, once every other hook and pass is in place.
		base.Empire.Refreshed += this.Empire_Refreshed;
		yield break;
	}
}
