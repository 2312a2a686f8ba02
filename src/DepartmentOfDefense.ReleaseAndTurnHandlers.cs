/*
 * Handles teardown and turn-phase work for the defense agency, which owns the empire's fleets,
 * probes and hangars. OnRelease unsubscribes from sibling agencies and services and disposes the
 * owned entities. The coroutines are named after game states: the server-side ones post orders and
 * wreck or upgrade things, and the client-side ones move manpower, add experience, auto-repair
 * ships and clear reports. The event handlers turn finished ship constructions into ships, react
 * to unlocked technologies, and forward minigame updates to every fleet. Shared state ties them
 * together: pendingInvisibleFleetSpawns is filled by HandleInvisibleFleetSpawn and flushed at turn
 * end, and one-shot flags plus autoUpgradedUnlockableShipDesigns keep work from being repeated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Interop;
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

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Each publisher is unsubscribed before its field is nulled, so its handler cannot run against
	/// a half-released agency. After this, fleets and probes are null while hangarsByGameEntityGUID
	/// is only emptied, so later enumeration of hangars sees an empty dictionary.
	/// </summary>
	protected override void OnRelease()
	{
		base.OnRelease();
		this.interpreterContext = null;
		// Each fleet is disposed before the list is cleared and dropped, so the handlers here that
		// index this.fleets directly need it non-null again before they run.
		if (this.fleets != null)
		{
			for (int i = 0; i < this.fleets.Count; i++)
			{
				this.fleets[i].Dispose();
			}
			this.fleets.Clear();
			this.fleets = null;
		}
		if (this.probes != null)
		{
			for (int i = 0; i < this.probes.Count; i++)
			{
				this.probes[i].Dispose();
			}
			this.probes.Clear();
			this.probes = null;
		}
		// The hangar dictionary is emptied but kept, unlike the fleet and probe lists.
		if (this.hangarsByGameEntityGUID != null)
		{
			foreach (Hangar hangar in this.hangarsByGameEntityGUID.Values)
			{
				hangar.Dispose();
			}
			this.hangarsByGameEntityGUID.Clear();
		}
		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<ShipDesign>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfDefense_ShipDesignConstructionchange));
			this.departmentOfIndustry = null;
		}
		if (this.departmentOfTheInterior != null)
		{
			this.departmentOfTheInterior.ColonizedStarSystemCollectionChange -= this.DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
			this.departmentOfTheInterior = null;
		}
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			this.departmentOfScience = null;
		}
		// These services are held through IsAlive/Target references. When the target is no longer
		// alive, no unsubscription is attempted and the field is left as it is.
		if (this.shipDesignRepositoryService != null && this.shipDesignRepositoryService.IsAlive)
		{
			this.shipDesignRepositoryService.Target.ShipDesignRepositoryChange -= this.ShipDesignRepositoryService_ShipDesignRepositoryChange;
			this.shipDesignRepositoryService = null;
		}
		if (this.minigamesManagementService != null && this.minigamesManagementService.IsAlive)
		{
			this.minigamesManagementService.Target.MinigamesUpdated -= this.MinigamesManagementService_MinigamesUpdated;
			this.minigamesManagementService = null;
		}
		if (this.visibilityService != null)
		{
			this.visibilityService.ServerVisibilityUpdated -= this.VisibilityService_ServerVisibilityUpdated;
			this.visibilityService = null;
		}
		// Only the reference is dropped here, because no event of this repository was subscribed.
		if (this.colonizedStarSystemRepositoryService != null && this.colonizedStarSystemRepositoryService.IsAlive)
		{
			this.colonizedStarSystemRepositoryService = null;
		}
		if (this.senate != null)
		{
			this.senate.OnActiveLawCollectionChanged -= this.Senate_OnActiveLawCollectionChanged;
			this.senate = null;
		}
		this.manpowerUpgradeDatabase = null;
		this.ReleaseShipDesigns();
		this.ReleasePhantomGarrison();
		this.ReleaseBattleActions();
		this.fleetNameGenerator = null;
		if (base.Empire != null)
		{
			base.Empire.Refreshed -= this.Empire_Refreshed;
		}
		// The deck handler is removed before the controller is disposed, while Deck can still be
		// reached. The controller field itself is not nulled.
		if (this.playDeckController != null)
		{
			if (this.playDeckController.Deck != null)
			{
				this.playDeckController.Deck.UnlockedSlotsCountChanged -= this.EncounterPlayDeck_UnlockedSlotCountsChanged;
			}
			this.playDeckController.Dispose();
		}
		// damageReports is used without a null check. Each report is released before the list is
		// cleared, the same as the end-of-turn clear.
		for (int i = 0; i < this.damageReports.Count; i++)
		{
			this.damageReports[i].Release();
		}
		this.damageReports.Clear();
	}

	/// <summary>
	/// Fails for a null ship, a ship at or above full health, a ship with no garrison, a locked
	/// garrison, or a ship that IsShipAvailableForRepair rejects. Only the null-ship and
	/// locked-garrison cases add a failure flag. Full health and a missing garrison fail silently,
	/// and the remaining check records its own failures into the same list.
	/// </summary>
	private static bool CanRepairShip(Ship ship, List<FailureInfo> failureInfos = null)
	{
		if (ship == null)
		{
			FailureInfo.Add(FailureFlags.NoShipsSelected, failureInfos);
			return false;
		}
		if (ship.Health >= ship.MaximumHealth)
		{
			return false;
		}
		if (ship.Garrison == null)
		{
			return false;
		}
		if (ship.Garrison.IsLocked)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
			return false;
		}
		if (!DepartmentOfDefense.IsShipAvailableForRepair(ship, failureInfos))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Subscribers are notified first, then the manpower refill is marked dirty, and the fleet zone
	/// effect is updated for the same action and fleet.
	/// </summary>
	private void OnFleetsCollectionChange(CollectionChangeAction action, Fleet element)
	{
		if (this.FleetsCollectionChange != null)
		{
			this.FleetsCollectionChange(this, new CollectionChangeEventArgs(action, element));
		}
		this.ManpowerRefillDirty = true;
		this.UpdateFleetZoneEffect(action, element);
	}

	/// <summary>
	/// The handled flag is set before the empire property is read, so this runs at most once per
	/// instance. For example, if FleetsSpawnInvisible is 0 on the first call, the flag is set and
	/// no orders go out, and nothing is posted on later turns even if the property reaches 1.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_MakeStartingFleetsInvisible(string context, string name)
	{
		if (this.hasHandledStartingInvisibleFleets)
		{
			yield break;
		}
		this.hasHandledStartingInvisibleFleets = true;
		if (this.empire.GetPropertyValue(SimulationProperties.Empire.FleetsSpawnInvisible) < 1f)
		{
			yield break;
		}
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			// One finish-spawning order is posted for each fleet that exists at that moment.
			Order order = new OrderFinishSpawningInvisibleFleet(this.empire.Index, this.Fleets[i].GUID);
			this.empire.PlayerControllers.Server.PostOrder(order);
		}
		yield break;
	}

	private IEnumerator GameServerState_Turn_Begin_HandleElimination(string context, string name)
	{
		if (!this.empire.HasBeenEliminated)
		{
			yield break;
		}
		// Runs every turn start while the empire stays eliminated.
		this.ServerWreckAllMotherships();
		yield break;
	}

	private IEnumerator GameServerState_Turn_Begin_AutoUpgradeUnlockableShipDesigns(string context, string name)
	{
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// On turn 0 existing ships are ignored, so designs are upgraded even if ships already use
		// them. Technology unlocks call the same method with false.
		this.ServerAutoUpgradeUnlockableShipDesigns(game.Turn == 0);
		yield break;
	}

	private IEnumerator GameServerState_Turn_Begin_UpgradeStartingShips(string context, string name)
	{
		// Guarded by a per-instance flag, so the upgrade order is posted only once.
		if (this.startingShipsUpgraded)
		{
			yield break;
		}
		this.startingShipsUpgraded = true;
		OrderUpgradeStartingShips order = new OrderUpgradeStartingShips(this.empire.Index);
		this.empire.PlayerControllers.Server.PostOrder(order);
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_HandleElimination(string context, string name)
	{
		if (!this.empire.HasBeenEliminated)
		{
			yield break;
		}
		// Entities are removed first, and the empire is refreshed once afterwards.
		this.ClientDestroyAllEntitiesButMotherships();
		base.Empire.Refresh(false);
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_ManpowerUpgradeAutoUnlock(string context, string name)
	{
		this.CheckManpowerUpgradeAutoUnlock();
		// Yields once after the check, so the coroutine does not finish on its first step.
		yield return null;
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_RefreshManpowerRefill(string context, string name)
	{
		this.RefreshManpowerRefill();
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_TransferExcessManpower(string context, string name)
	{
		// Covers each fleet, each hangar and each colonized system. departmentOfTheInterior is
		// used without a null check.
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			this.TransferExcessManpowerToEmpire(fleet);
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> hangarEntry in this.hangarsByGameEntityGUID)
		{
			Hangar ownedHangar = hangarEntry.Value;
			this.TransferExcessManpowerToEmpire(ownedHangar);
		}
		for (int j = 0; j < this.departmentOfTheInterior.ColonizedStarSystems.Count; j++)
		{
			ColonizedStarSystem ownedSystem = this.departmentOfTheInterior.ColonizedStarSystems[j];
			this.TransferExcessManpowerToEmpire(ownedSystem);
		}
		yield break;
	}

	private IEnumerator GameServerState_Turn_FinishedAndLocked_ClearPendingGroundBattleOutcomes(string context, string name)
	{
		// Forces an outcome for every ground battle still pending when the turn locks.
		foreach (KeyValuePair<GameEntityGUID, StaticString> keyValuePair in this.pendingGroundBattleOutcomes)
		{
			this.ServerForceSelectedOutcome(keyValuePair.Key);
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_NotifyReadyJuggernauts(string context, string name)
	{
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			for (int j = 0; j < fleet.Ships.Count; j++)
			{
				Ship ship = fleet.Ships[j];
				if (ship.IsJuggernaut)
				{
					// The comparison is for exactly 1, so counters at 0 or 2 send nothing. The
					// check is per ship, so two juggernauts in one fleet that both reach 1 give
					// two notifications for that fleet.
					if (ship.GetPropertyValue(SimulationProperties.Ship.TurnsBeforeNextFreeObliteratorShot) == 1f)
					{
						eventService.Notify(new EventFleetActionReady(this.empire, fleet, FireObliteratorFleetAction.ActionDefinitionReference));
					}
					if (ship.GetPropertyValue(SimulationProperties.Ship.TurnsBeforeIonWaveIsAvailable) == 1f)
					{
						eventService.Notify(new EventFleetActionReady(this.empire, fleet, FireIonWaveFleetAction.ActionDefinitionReference));
					}
				}
			}
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_RefreshManpowerRefill(string context, string name)
	{
		this.RefreshManpowerRefill();
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeShipExperience(string context, string name)
	{
		// Experience is added to ships in fleets and hangars only. The empire is refreshed once
		// after all ships are done.
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			for (int j = 0; j < fleet.ShipsCount; j++)
			{
				fleet.Ships[j].AddExperience(fleet.Ships[j].ExperiencePerTurn);
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> keyValuePair in this.HangarsByGameEntityGUID)
		{
			Hangar hangar = keyValuePair.Value;
			for (int k = 0; k < hangar.ShipsCount; k++)
			{
				hangar.Ships[k].AddExperience(hangar.Ships[k].ExperiencePerTurn);
			}
		}
		base.Empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Unlike experience, repair also reaches the ships of active heroes, provided the empire has a
	/// DepartmentOfEducation.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_AutoRepairShips(string context, string name)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			for (int j = 0; j < fleet.ShipsCount; j++)
			{
				fleet.Ships[j].AutoRepair();
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> keyValuePair in this.HangarsByGameEntityGUID)
		{
			Hangar hangar = keyValuePair.Value;
			for (int k = 0; k < hangar.ShipsCount; k++)
			{
				hangar.Ships[k].AutoRepair();
			}
		}
		DepartmentOfEducation departmentOfEducation = this.empire.GetAgency<DepartmentOfEducation>();
		if (departmentOfEducation != null)
		{
			for (int l = 0; l < departmentOfEducation.ActiveHeroes.Count; l++)
			{
				departmentOfEducation.ActiveHeroes[l].Ship.AutoRepair();
			}
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ResetFleetInterceptionStatus(string context, string name)
	{
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			Fleet fleet = this.Fleets[i];
			// Cleared for every fleet, so interception status lasts only until the end of the
			// turn.
			fleet.HasBeenIntercepted = false;
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ClearDamageReports(string context, string name)
	{
		for (int i = 0; i < this.damageReports.Count; i++)
		{
			this.damageReports[i].Release();
		}
		this.damageReports.Clear();
		yield break;
	}

	/// <summary>
	/// Flushes the GUIDs that HandleInvisibleFleetSpawn queued while orders could not be sent right
	/// away. Each order carries the same completion callback as an immediate post, and the list is
	/// cleared after all of them are posted.
	/// </summary>
	private IEnumerator GameServerState_Turn_Ended_SendFleetsPendingOrders(string context, string name)
	{
		for (int i = 0; i < this.pendingInvisibleFleetSpawns.Count; i++)
		{
			Order order = new OrderFinishSpawningInvisibleFleet(this.empire.Index, this.pendingInvisibleFleetSpawns[i]);
			this.empire.PlayerControllers.Server.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnFinishSpawningInvisibleFleetOrderProcessed));
		}
		this.pendingInvisibleFleetSpawns.Clear();
		yield break;
	}

	/// <summary>
	/// The fleet is marked as spawning invisibly on every machine, but only the server sends the
	/// finishing order. The order goes out at once when the last client state is Turn_Main,
	/// Turn_Finished or GameLaunchedAndReady. Otherwise the GUID waits in
	/// pendingInvisibleFleetSpawns until Turn_Ended.
	/// </summary>
	private void HandleInvisibleFleetSpawn(Fleet newFleet, NodePosition position)
	{
		newFleet.SetSpawningWhileInvisible(true);
		if (this.empire.PlayerControllers.Server != null)
		{
			IEndTurnControl endTurnControl = Services.GetService<IEndTurnService>() as IEndTurnControl;
			Game.AssertNotNull(endTurnControl);
			if (endTurnControl.LastGameClientState is GameClientState_Turn_Main || endTurnControl.LastGameClientState is GameClientState_Turn_Finished || endTurnControl.LastGameClientState is GameClientState_GameLaunchedAndReady)
			{
				Order order = new OrderFinishSpawningInvisibleFleet(this.empire.Index, newFleet.GUID);
				this.empire.PlayerControllers.Server.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnFinishSpawningInvisibleFleetOrderProcessed));
				return;
			}
			this.pendingInvisibleFleetSpawns.Add(newFleet.GUID);
		}
	}

	/// <summary>
	/// Returns without effect for a null fleet, or for a fleet that has no empire or belongs to
	/// another empire.
	/// </summary>
	private void RemoveAndDestroyFleet(Fleet fleet, bool notify)
	{
		if (fleet == null || fleet.Empire == null || fleet.Empire != this.empire)
		{
			return;
		}
		fleet.MarkAsDestroyed();
		GameNode orbit = fleet.Position.GetOrbit();
		if (orbit != null)
		{
			orbit.UndockEntity(fleet);
		}
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.Unregister(fleet);
		}
		// Ships are walked from the end so that index access stays valid if DestroyShip shrinks
		// the list. Only index 0, the last ship destroyed, keeps standard logs. For example, with
		// 3 ships, indices 2 and 1 are suppressed and index 0 logs.
		for (int i = fleet.Ships.Count - 1; i >= 0; i--)
		{
			bool recoverPopulation = i == 0;
			Ship ship = fleet.Ships[i];
			bool deduceCommandPointUpkeep = true;
			bool partialLossDueToInvasion = false;
			bool keepPopulation = false;
			bool suppressStandardLogs = recoverPopulation ? false : true;
			this.DestroyShip(ship, deduceCommandPointUpkeep, partialLossDueToInvasion, keepPopulation, -1, suppressStandardLogs);
		}
		if (fleet.AssignedHero != null)
		{
			fleet.AssignedHero.SetRole(null, false);
		}
		// OnDestroyed, the collection event, detaching from the empire and the refresh happen only
		// if the fleet was actually in the list. The destroyed notification below depends only on
		// notify.
		if (this.fleets.Remove(fleet))
		{
			fleet.OnDestroyed();
			this.OnFleetsCollectionChange(CollectionChangeAction.Remove, fleet);
			this.empire.RemoveChild(fleet);
			this.empire.Refresh(false);
		}
		if (notify)
		{
			IEventService eventNotifier = Services.GetService<IEventService>();
			eventNotifier.Notify(new EventFleetDestroyed(base.Empire as Empire, fleet));
		}
		// The owner is cleared last, after every step above that still reads fleet.Empire.
		fleet.Empire = null;
		fleet.Dispose();
	}

	/// <summary>
	/// Destroys every non-mothership ship, and only the first non-mothership in list order keeps
	/// standard logs. For example, with [Mothership, A, B], the index is 1, so B is destroyed
	/// silently, A logs, and the mothership stays. If every ship is a mothership, the index stays
	/// -1 and nothing is destroyed.
	/// </summary>
	private void DestroyAllShipsButMothership(Fleet fleet)
	{
		int firstNonMothershipIndex = -1;
		for (int i = 0; i < fleet.Ships.Count; i++)
		{
			Ship scannedShip = fleet.Ships[i];
			if (!(scannedShip is Mothership))
			{
				firstNonMothershipIndex = i;
				break;
			}
		}
		for (int j = fleet.Ships.Count - 1; j >= 0; j--)
		{
			Ship candidateShip = fleet.Ships[j];
			if (!(candidateShip is Mothership))
			{
				bool recoverPopulation = j == firstNonMothershipIndex;
				Ship shipToDestroy = candidateShip;
				bool deduceCommandPointUpkeep = true;
				bool partialLossDueToInvasion = false;
				bool keepPopulation = false;
				bool suppressStandardLogs = !recoverPopulation;
				this.DestroyShip(shipToDestroy, deduceCommandPointUpkeep, partialLossDueToInvasion, keepPopulation, -1, suppressStandardLogs);
			}
		}
	}

	private void ServerWreckAllMotherships()
	{
		// Fleets engaged in an encounter are skipped. Every mothership in the other fleets is
		// wrecked.
		for (int i = this.fleets.Count - 1; i >= 0; i--)
		{
			Fleet fleet = this.fleets[i];
			if (!fleet.IsInEncounter)
			{
				if (Mothership.FleetContainsMothership(fleet))
				{
					for (int j = 0; j < fleet.Ships.Count; j++)
					{
						Mothership mothership = fleet.Ships[j] as Mothership;
						if (mothership != null)
						{
							mothership.Wreck(-1);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Requires the server controller and does nothing for an eliminated empire. A design is
	/// considered only if it has unlock prerequisites and its GUID has not been recorded, and all
	/// of its prerequisites must pass.
	/// </summary>
	private void ServerAutoUpgradeUnlockableShipDesigns(bool includeExistingShips = false)
	{
		Game.AssertNotNull(this.empire.PlayerControllers.Server);
		if (this.empire.HasBeenEliminated)
		{
			return;
		}
		for (int i = 0; i < this.AvailableShipDesigns.Count; i++)
		{
			ShipDesign shipDesign = this.AvailableShipDesigns[i];
			if (shipDesign.HasUnlockPrerequisites && !this.autoUpgradedUnlockableShipDesigns.Contains(shipDesign.GUID))
			{
				bool prerequisiteFailed = false;
				for (int j = 0; j < shipDesign.UnlockPrerequisites.Length; j++)
				{
					Prerequisite prerequisite = shipDesign.UnlockPrerequisites[j];
					if (!PrerequisiteHelper.CheckPrerequisite(this.empire.SimulationObject, prerequisite))
					{
						prerequisiteFailed = true;
						break;
					}
				}
				if (!prerequisiteFailed)
				{
					// The GUID is recorded before the in-use check and the
					// CanAutoUpgradeShipDesign check. A design that is skipped for either reason
					// is therefore never reconsidered.
					this.autoUpgradedUnlockableShipDesigns.Add(shipDesign.GUID);
					if (!includeExistingShips)
					{
						bool designInUse = false;
						for (int k = 0; k < this.Fleets.Count; k++)
						{
							Fleet fleet = this.Fleets[k];
							for (int l = 0; l < fleet.Ships.Count; l++)
							{
								Ship fleetShip = fleet.Ships[l];
								if (fleetShip.ShipDesign == shipDesign)
								{
									designInUse = true;
									break;
								}
							}
							// Each fleet's hero ship is checked after its regular ships, so a
							// design used only by a hero ship also counts as in use.
							if (fleet.HeroShip != null && fleet.HeroShip.ShipDesign == shipDesign)
							{
								designInUse = true;
							}
							if (designInUse)
							{
								break;
							}
						}
						if (!designInUse)
						{
							// Hangars are scanned only when no fleet uses the design.
							foreach (KeyValuePair<GameEntityGUID, Hangar> keyValuePair in this.HangarsByGameEntityGUID)
							{
								Hangar hangar = keyValuePair.Value;
								for (int m = 0; m < hangar.Ships.Count; m++)
								{
									Ship hangarShip = hangar.Ships[m];
									if (hangarShip.ShipDesign == shipDesign)
									{
										designInUse = true;
										break;
									}
								}
								if (designInUse)
								{
									break;
								}
							}
						}
						if (designInUse)
						{
							Game.Log("Skipping auto-upgrade of '{0}' since there's already a corresponding ship in the empire.", new object[]
							{
								shipDesign.LocalizedName
							});
							continue;
						}
					}
					if (ShipDesignAutoUpgradeExtention.CanAutoUpgradeShipDesign(shipDesign))
					{
						ShipDesignAutoUpgradeExtention.AutoUpgradeShipDesign(shipDesign, this.empire.PlayerControllers.Server, false);
					}
				}
			}
		}
	}

	private void ClientDestroyAllEntitiesButMotherships()
	{
		this.RemoveAndDestroyAllFleets(false);
		// Probes and projectiles are destroyed from the end of their lists.
		for (int i = this.Probes.Count - 1; i >= 0; i--)
		{
			this.DestroyProbe(this.Probes[i]);
		}
		for (int j = this.ObliteratorProjectiles.Count - 1; j >= 0; j--)
		{
			this.DestroyObliteratorProjectile(this.ObliteratorProjectiles[j]);
		}
	}

	private void ApplyShipConditionalConstructionEffects(Ship newShip, ColonizedStarSystem colonizedStarSystem)
	{
		// Every definition whose prerequisites the system meets adds its descriptors, so effects
		// from several definitions stack on one ship.
		for (int i = 0; i < this.shipBonusEffectDefinitions.Count; i++)
		{
			ShipConditionalConstructionEffectDefinition shipConditionalConstructionEffectDefinition = this.shipBonusEffectDefinitions[i];
			if (PrerequisiteHelper.CheckPrerequisites(colonizedStarSystem, shipConditionalConstructionEffectDefinition))
			{
				foreach (SimulationDescriptor descriptor in shipConditionalConstructionEffectDefinition.GetDescriptors())
				{
					newShip.AddDescriptor(descriptor, false);
				}
			}
		}
	}

	private void TransferExcessManpowerToEmpire(ILocalManpowerHolder manpowerHolder)
	{
		float localManpowerStock = manpowerHolder.GetLocalManpowerStock();
		float maximumLocalManpower = manpowerHolder.GetMaximumLocalManpower();
		float excessManpower = localManpowerStock - maximumLocalManpower;
		// Tiny float excess is ignored. For example, stock 12.5 with maximum 10 moves 2.5 to the
		// empire and sets the stock to 10, while stock 10.005 leaves everything unchanged.
		if (excessManpower <= 0.01f)
		{
			return;
		}
		DepartmentOfTheTreasury empireTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(empireTreasury);
		// The result of the transfer is not checked, and the local stock is capped at the maximum
		// either way.
		empireTreasury.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireManpower, excessManpower);
		manpowerHolder.SetLocalManpowerStock(maximumLocalManpower);
	}

	/// <summary>
	/// Returns the hangar of the first colonized system, in list order, that has one. Returns null
	/// when there is no interior agency, no colonized system, or no matching hangar.
	/// </summary>
	private Garrison GetGarrisonToTeleportDestroyedShip()
	{
		if (this.departmentOfTheInterior == null)
		{
			return null;
		}
		if (this.departmentOfTheInterior.ColonizedStarSystems.Count == 0)
		{
			return null;
		}
		for (int i = 0; i < this.departmentOfTheInterior.ColonizedStarSystems.Count; i++)
		{
			GameEntityGUID guid = this.departmentOfTheInterior.ColonizedStarSystems[i].GUID;
			Hangar result = null;
			if (this.HangarsByGameEntityGUID.TryGetValue(guid, out result))
			{
				return result;
			}
		}
		return null;
	}

	private void NotifyGameplayUnlocked()
	{
		IEventService eventNotifier = Services.GetService<IEventService>();
		Game.AssertNotNull(eventNotifier);
		eventNotifier.Notify(new EventGameplayUnlockedMilitary(this.empire));
	}

	private void DepartmentOfDefense_ShipDesignConstructionchange(object sender, ConstructionChangeEventArgs e)
	{
		Game.AssertNotNull(e.Construction.ConstructibleElement);
		Game.Assert(e.Construction.ConstructibleElement.Category == ShipDesign.ReadOnlyCategory);
		Game.Assert(e.Context is ColonizedStarSystem);
		ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)e.Context;
		ConstructionChangeEventAction action = e.Action;
		// Only completed constructions are handled, and every other action returns after the
		// assertions.
		if (action != ConstructionChangeEventAction.Completed)
		{
			return;
		}
		ShipDesign shipDesign = e.Construction.ConstructibleElement as ShipDesign;
		Game.Assert(shipDesign != null, "IConstructible is not a ShipDesign.");
		Ship ship = null;
		Hangar garrison = this.GetHangar<ColonizedStarSystem>(colonizedStarSystem);
		Game.AssertNotNull(garrison);
		// There are three paths. A usable spawn point puts the ship into a fleet at that point. A
		// BuildAsFleet design gets a new fleet at the system. Any other design goes into the
		// system's hangar.
		if (colonizedStarSystem.ShipsSpawnPoint != null && colonizedStarSystem.ShipsSpawnPoint.CanBeAShipSpawnPoint(null))
		{
			ship = this.CreateShip(e.Construction.AdditionalGUIDs[0], shipDesign);
			// The last spawned fleet is reused unless it is null or the new ship would exceed its
			// command points. For example, a fleet at 4 with a maximum of 5 and a ship costing 2
			// gives 6 > 5, so a new fleet is created from AdditionalGUIDs[1].
			if (colonizedStarSystem.LastSpawnedFleet == null || colonizedStarSystem.LastSpawnedFleet.CommandPoints + ship.CommandPoints > colonizedStarSystem.LastSpawnedFleet.MaximumCommandPoints)
			{
				colonizedStarSystem.LastSpawnedFleet = this.CreateFleet(e.Construction.AdditionalGUIDs[1], colonizedStarSystem.ShipsSpawnPoint.NodePosition, false, null, false);
			}
			// Conditional construction effects are applied only on this spawn-point path.
			this.ApplyShipConditionalConstructionEffects(ship, colonizedStarSystem);
			ship.AddExperience(garrison.ExperienceAtShipCreation);
			colonizedStarSystem.LastSpawnedFleet.AddShip(ship, false);
			this.BoardPopulationOnShip(ship, colonizedStarSystem.LastSpawnedFleet);
			ship.ResetProperties(true);
			ship.RefillManpower();
			base.Empire.Refresh(false);
		}
		else if (shipDesign.BuildAsFleet)
		{
			Game.Assert(e.Construction.AdditionalGUIDs.Length >= 2, "Insufficient AdditionalGUIDs");
			// In this path AdditionalGUIDs[0] names the fleet and [1] names the ship, the reverse
			// of the spawn-point path.
			Fleet fleet = this.CreateFleet(e.Construction.AdditionalGUIDs[0], colonizedStarSystem.NodePosition, false, null, false);
			ship = this.CreateShipInGarrison(e.Construction.AdditionalGUIDs[1], shipDesign, fleet, false, true);
			this.BoardPopulationOnShip(ship, fleet);
			ship.AddExperience(garrison.ExperienceAtShipCreation);
		}
		else
		{
			Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
			ship = this.CreateShipInGarrison(e.Construction.AdditionalGUIDs[0], shipDesign, garrison, false, true);
			this.BoardPopulationOnShip(ship, garrison);
		}
		// IndustryCost becomes the sum of every SystemProduction stock entry of the construction.
		// For example, entries of 30 and 20 give 50.
		float propertyBaseValue = 0f;
		for (int i = 0; i < e.Construction.CurrentStocks.Length; i++)
		{
			if (e.Construction.CurrentStocks[i].ResourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
			{
				propertyBaseValue += e.Construction.CurrentStocks[i].Stock;
			}
		}
		ship.SetPropertyBaseValue(SimulationProperties.Ship.IndustryCost, propertyBaseValue);
		ship.Refresh(false);
		IEventService eventNotifier = Services.GetService<IEventService>();
		eventNotifier.Notify(new EventShipConstructed(base.Empire as Empire, ship));
		// A per-role counter named "<role>Built" is incremented only when the empire already has
		// that property.
		StaticString staticString = new StaticString(string.Format("{0}Built", shipDesign.Role.Name));
		if (this.empire.HasProperty(staticString))
		{
			float propertyValue = this.empire.GetPropertyValue(staticString);
			this.empire.SetPropertyBaseValue(staticString, propertyValue + 1f);
			this.empire.Refresh(false);
		}
	}

	private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
	{
		this.CheckManpowerUpgradeAutoUnlock();
		this.CheckPlayUnlockedByTechnology(technology as ScienceConstructibleElement);
		// The private flag makes the unlock notification fire once, on the first unlock that finds
		// the military screen unlocked.
		if (this.MilitaryScreenGameplayUnlocked && !this.privateMilitaryScreenGameplayUnlocked)
		{
			this.privateMilitaryScreenGameplayUnlocked = true;
			this.NotifyGameplayUnlocked();
		}
		if (this.empire.PlayerControllers.Server != null)
		{
			IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
			Game.AssertNotNull(endTurnService);
			IEndTurnControl endTurnControl = endTurnService as IEndTurnControl;
			Game.AssertNotNull(endTurnControl);
			// The server skips the auto-upgrade when the last client state is Turn_End, and
			// existing ships are respected in all other states.
			if (!(endTurnControl.LastGameClientState is GameClientState_Turn_End))
			{
				this.ServerAutoUpgradeUnlockableShipDesigns(false);
			}
		}
	}

	private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		this.ManpowerRefillDirty = true;
	}

	/// <summary>
	/// While a minigame runs, each fleet receives the empire's team. Once it is finished, each
	/// fleet is told that it terminated.
	/// </summary>
	private void MinigamesManagementService_MinigamesUpdated(object sender, MinigameUpdatedEventArgs e)
	{
		if (!e.Minigame.IsFinished)
		{
			MinigameTeam team = e.Minigame.GetTeam(this.empire);
			for (int i = 0; i < this.Fleets.Count; i++)
			{
				this.Fleets[i].OnMinigameUpdated(e.Minigame, team);
			}
			return;
		}
		for (int j = 0; j < this.Fleets.Count; j++)
		{
			this.Fleets[j].OnMinigameTerminated(e.Minigame);
		}
	}

	private void EncounterPlayDeck_UnlockedSlotCountsChanged(object sender, EncounterPlayDeckUnlockedSlotsCountChangedEventArgs e)
	{
		// Only a rise of exactly one slot notifies. A rise of two, or any decrease, sends nothing.
		if (e.NewCount - e.OldCount == 1)
		{
			IEventService eventNotifier = Services.GetService<IEventService>();
			eventNotifier.Notify(new EventPlayDeckNewSlot(base.Empire as Empire));
		}
	}
}
