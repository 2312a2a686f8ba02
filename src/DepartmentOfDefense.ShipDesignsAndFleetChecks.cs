/*
 * Keeps an empire's ship designs and answers whether fleet operations are allowed. Designs live in
 * two lists: an available list that holds one design per model number, and an outdated list for
 * older or base revisions. Each available design's ship is attached to a phantom garrison, and
 * that garrison is a child of the empire. The static checks (CanCreateFleet, CanTransferShips,
 * CanScrapShip, CanRepairShip) report success or a FailureInfo naming the first rule that failed.
 * The two fleet checks share the static uniqueRolesCache under a lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using Cyrotor.Path;
using UnityEngine;
using Cyrotor.Serialization;
using Cyrotor.Unity.Runtime;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Puts a design into the available or outdated list. For Available, at most one design per
	/// model is kept, and a newcomer must carry a higher revision than the stored one. Example:
	/// stored revision 2, incoming 2 gives a warning and the stored design is returned unchanged.
	/// Incoming 3 moves the stored design to outdated and adds the new one.
	/// </summary>
	public ShipDesign AddShipDesign(ShipDesign shipDesign, DepartmentOfDefense.ShipDesignState shipDesignState)
	{
		switch (shipDesignState)
		{
		case DepartmentOfDefense.ShipDesignState.Available:
		{
			ShipDesign shipDesignByModel = DepartmentOfDefense.GetShipDesignByModel(this.availableShipDesigns, shipDesign.Model);
			if (shipDesignByModel != null)
			{
				// The comparison is >=, so an equal revision is refused just as a lower one is.
				if (shipDesignByModel.Revision >= shipDesign.Revision)
				{
					Game.LogWarning("Trying to add an available ship design with a revision lower than the currently stored model. Operation aborted.", new object[0]);
					return shipDesignByModel;
				}
				// RemoveShipDesign unbinds the old ship, files the old design as outdated and
				// raises a Remove event, all before the Add event below.
				this.RemoveShipDesign(shipDesignByModel);
			}
			// The ship is bound and the design is in the list before the Add event fires, so
			// handlers already see the new state.
			this.BindShipToPhantomGarrison(shipDesign.Ship, false);
			this.availableShipDesigns.Add(shipDesign);
			this.OnShipDesignsCollectionChange(CollectionChangeAction.Add, shipDesign);
			break;
		}
		case DepartmentOfDefense.ShipDesignState.Outdated:
			// The outdated list is kept free of duplicates. No collection event is raised for
			// outdated additions.
			if (this.outdatedShipDesigns.Contains(shipDesign))
			{
				return shipDesign;
			}
			this.outdatedShipDesigns.Add(shipDesign);
			break;
		}
		return shipDesign;
	}

	/// <summary>
	/// Server-side entry point. It draws a fresh GUID from the entity repository and hands it to
	/// UnlockShipDesign.
	/// </summary>
	public ShipDesign ServerAddShipDesign(StaticString shipDesignName)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		GameEntityGUID newShipDesignGUID = service.GenerateGUID();
		return this.UnlockShipDesign(shipDesignName, newShipDesignGUID);
	}

	/// <summary>
	/// Looks up an available design by definition name, then takes one of three paths. None found,
	/// or the found design is unique: a new model at revision 0 is created, registered and made
	/// available. Found with revision above 0: a revision-0 design of the same model is created and
	/// filed as outdated, and the available one stays. Found at revision 0: it is returned and
	/// nothing is created.
	/// </summary>
	public ShipDesign UnlockShipDesign(StaticString shipDesignName, GameEntityGUID newShipDesignGUID)
	{
		IShipDesignRepositoryService service = Services.GetService<IShipDesignRepositoryService>();
		StaticString key = shipDesignName;
		ShipDesign shipDesign = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, key);
		if (shipDesign == null || shipDesign.IsUnique)
		{
			// The post-increment reads the static counter and then advances it, so each new model
			// gets a distinct number. Example: NextModel 7 gives model 7 and leaves the counter at
			// 8.
			shipDesign = this.CreateShipDesignFromDefinitionName(newShipDesignGUID, ShipDesign.NextModel++, 0u, key);
			if (shipDesign == null)
			{
				throw new global::Cyrotor.Diagnostics.Exception("The ship design {0} could not be created...",
					new object[]
					{
						key
					});
			}
			// Registration comes before AddShipDesign, so the repositories know the design by the
			// time the collection event fires.
			this.RegisterShipDesign(shipDesign);
			this.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Available);
		}
		else if (shipDesign.Revision > 0u)
		{
			// Reuses the existing model number with revision 0. AddShipDesign takes the Outdated
			// path, so the higher available revision is not displaced.
			shipDesign = this.CreateShipDesignFromDefinitionName(newShipDesignGUID, shipDesign.Model, 0u, key);
			if (shipDesign == null)
			{
				throw new global::Cyrotor.Diagnostics.Exception("The ship design {0} could not be created...",
					new object[]
					{
						key
					});
			}
			this.RegisterShipDesign(shipDesign);
			this.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Outdated);
		}
		return shipDesign;
	}

	/// <summary>
	/// Acts only if the design was in the available list, and otherwise does nothing. The ship
	/// leaves the phantom garrison, the design joins the outdated list, and then the Remove event
	/// fires.
	/// </summary>
	public void RemoveShipDesign(ShipDesign shipDesign)
	{
		if (this.availableShipDesigns.Remove(shipDesign))
		{
			this.UnbindShipFromPhantomGarrison(shipDesign.Ship, false);
			this.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Outdated);
			this.OnShipDesignsCollectionChange(CollectionChangeAction.Remove, shipDesign);
		}
	}

	/// <summary>
	/// The displayed revision is one above the internal one. Revision 0 shows as 1 and revision 2
	/// shows as 3.
	/// </summary>
	public ShipDesign CreateShipDesign(GameEntityGUID shipDesignGUID, uint model, uint revision)
	{
		return this.CreateShipDesign(shipDesignGUID, model, revision, revision + 1u);
	}

	public ShipDesign CreateShipDesign(GameEntityGUID shipDesignGUID, uint model, uint revision, uint displayedRevision)
	{
		ShipDesign shipDesign = new ShipDesign(shipDesignGUID, model, revision, displayedRevision);
		// Load runs before BindEmpire, so the design is initialised before it is tied to this
		// empire.
		shipDesign.Load();
		shipDesign.BindEmpire(this.empire);
		return shipDesign;
	}

	/// <summary>
	/// A missing definition only logs a warning. The design is still returned, but
	/// BuildShipDesignFromDefinition has not run on it.
	/// </summary>
	public ShipDesign CreateShipDesignFromDefinitionName(GameEntityGUID shipDesignGUID, uint model, uint revision, StaticString definitionName)
	{
		ShipDesign shipDesign = this.CreateShipDesign(shipDesignGUID, model, revision);
		if (shipDesign != null)
		{
			IDatabase<ShipDesignDefinition> database = Databases.GetDatabase<ShipDesignDefinition>(false);
			ShipDesignDefinition buildDefinition = null;
			if (database.TryGetValue(definitionName, out buildDefinition))
			{
				shipDesign.BuildShipDesignFromDefinition(buildDefinition);
			}
			else
			{
				Diagnostics.LogWarning(Diagnostics.Flags.Warning, "The ship design definition {0} could not be found in the database.",
					new object[]
					{
						definitionName
					});
			}
		}
		return shipDesign;
	}

	/// <summary>
	/// Registers with the ship design repository only while its reference reports IsAlive. It also
	/// registers with the constructible repository when that service can be found.
	/// </summary>
	public void RegisterShipDesign(ShipDesign shipDesign)
	{
		if (this.shipDesignRepositoryService.IsAlive)
		{
			this.shipDesignRepositoryService.Target.Register(shipDesign);
		}
		IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
		if (constructibleRepositoryService != null)
		{
			constructibleRepositoryService.Register(shipDesign);
		}
	}

	/// <summary>
	/// The available list keeps one design per model, so this returns the newest available
	/// revision, or null when the model has no available design.
	/// </summary>
	public ShipDesign GetLatestShipDesignOfModel(uint model)
	{
		return DepartmentOfDefense.GetShipDesignByModel(this.availableShipDesigns, model);
	}

	/// <summary>
	/// A ship is retrofittable when its model still has an available design whose revision differs
	/// from the ship's. Example: a ship at revision 1 with available revision 3 is included. A ship
	/// whose model has no available design is skipped.
	/// </summary>
	public List<Ship> GetRetrofittableShips(List<Ship> ships)
	{
		List<Ship> list = new List<Ship>();
		for (int i = 0; i < ships.Count; i++)
		{
			Ship ship = ships[i];
			ShipDesign latestShipDesignOfModel = this.GetLatestShipDesignOfModel(ship.ShipDesign.Model);
			if (latestShipDesignOfModel != null && latestShipDesignOfModel.Revision != ship.ShipDesign.Revision)
			{
				list.Add(ship);
			}
		}
		return list;
	}

	/// <summary>
	/// Does nothing for a null ship or one already in the phantom garrison. Otherwise it adds the
	/// ship as a child, points the ship at the garrison, then refreshes, using silent to choose the
	/// refresh mode.
	/// </summary>
	public void BindShipToPhantomGarrison(Ship ship, bool silent = false)
	{
		if (ship == null)
		{
			return;
		}
		if (ship.Garrison == this.PhantomGarrison)
		{
			return;
		}
		this.PhantomGarrison.AddChild(ship);
		ship.SetGarrison(this.PhantomGarrison);
		this.PhantomGarrison.Refresh(silent);
	}

	public void UnbindShipFromPhantomGarrison(Ship ship, bool silent = false)
	{
		if (ship == null)
		{
			return;
		}
		// A design reads its values from the first ship built from it (Ship.BindShipDesign), which
		// sits in a fleet or hangar, not in the phantom garrison: that ship is left where it is.
		if (this.PhantomGarrison == null || ship.Garrison != this.PhantomGarrison)
		{
			return;
		}
		// Undoes the binding in reverse order: the ship's garrison is cleared first, then the
		// child is removed, then the garrison refreshes.
		ship.SetGarrison(null);
		this.PhantomGarrison.RemoveChild(ship);
		this.PhantomGarrison.Refresh(silent);
	}

	/// <summary>
	/// Builds the phantom garrison with a zero GUID and this empire as owner. If the descriptor is
	/// missing, an error is logged, but the garrison is still attached to the empire and the empire
	/// is refreshed.
	/// </summary>
	private void CreatePhantomGarrison()
	{
		this.PhantomGarrison = new Garrison(GameEntityGUID.Zero, DepartmentOfDefense.phantomGarrisonName,
			ModifierForwardType.AreaOfForward);
		this.PhantomGarrison.Load();
		this.PhantomGarrison.Empire = this.empire;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		Game.AssertNotNull(database);
		SimulationDescriptor element = null;
		if (database.TryGetValue(DepartmentOfDefense.phantomGarrisonClass, out element))
		{
			this.PhantomGarrison.AddDescriptor(element, false);
		}
		else
		{
			Data.LogError("The descriptor '{0}' cannot be found in the database",
				new object[]
				{
					DepartmentOfDefense.phantomGarrisonClass
				});
		}
		this.empire.AddChild(this.PhantomGarrison);
		this.empire.Refresh(true);
	}

	/// <summary>
	/// Detaches the garrison from the empire before disposing it. The field is set to null, so a
	/// second call does nothing.
	/// </summary>
	private void ReleasePhantomGarrison()
	{
		if (this.PhantomGarrison != null)
		{
			this.empire.RemoveChild(this.PhantomGarrison);
			this.PhantomGarrison.Dispose();
			this.PhantomGarrison = null;
		}
	}

	/// <summary>
	/// Only drops the two list references. Unregistering and disposing of designs is what
	/// ReleaseShipDesignsList does.
	/// </summary>
	private void ReleaseShipDesigns()
	{
		if (this.availableShipDesigns != null)
		{
			this.availableShipDesigns = null;
		}
		if (this.outdatedShipDesigns != null)
		{
			this.outdatedShipDesigns = null;
		}
	}

	/// <summary>
	/// For each design: unregister it (while the repository reference is alive), then dispose of
	/// it. The list is cleared at the end.
	/// </summary>
	private void ReleaseShipDesignsList(List<ShipDesign> shipDesignList)
	{
		for (int i = 0; i < shipDesignList.Count; i++)
		{
			if (this.shipDesignRepositoryService.IsAlive)
			{
				this.shipDesignRepositoryService.Target.Unregister(shipDesignList[i]);
			}
			shipDesignList[i].Dispose();
		}
		shipDesignList.Clear();
	}

	private void OnShipDesignsCollectionChange(CollectionChangeAction action, ShipDesign element)
	{
		if (this.ShipDesignsCollectionChange != null)
		{
			this.ShipDesignsCollectionChange(this, new CollectionChangeEventArgs(action, element));
		}
	}

	/// <summary>
	/// Only Remove actions are handled. The design is taken out of the available list if it is
	/// there, and otherwise out of the outdated list. No collection event is raised.
	/// </summary>
	private void ShipDesignRepositoryService_ShipDesignRepositoryChange(object sender, ShipDesignRepositoryChangeEventArgs e)
	{
		if (e.Action == ShipDesignRepositoryChangeAction.Remove)
		{
			ShipDesign shipDesign = e.ShipDesign;
			if (!this.availableShipDesigns.Remove(shipDesign))
			{
				this.outdatedShipDesigns.Remove(shipDesign);
			}
		}
	}

	/// <summary>
	/// Stored effects are pushed onto fleets by UpdateFleetZoneEffect when it is called with Add.
	/// </summary>
	public void AddFleetBaseZoneEffect(ZoneEffectDefinition definition)
	{
		this.fleetBaseZoneEffects.Add(definition);
	}

	/// <summary>
	/// Adds or removes every stored base effect on the fleet's effect zone. Fleets without an
	/// effect zone are skipped, and actions other than Add and Remove do nothing.
	/// </summary>
	private void UpdateFleetZoneEffect(CollectionChangeAction action, Fleet fleet)
	{
		switch (action)
		{
		case CollectionChangeAction.Add:
		{
			for (int i = 0; i < this.fleetBaseZoneEffects.Count; i++)
			{
				if (fleet.EffectZone != null)
				{
					fleet.EffectZone.AddEffect(this.fleetBaseZoneEffects[i]);
				}
			}
			break;
		}
		case CollectionChangeAction.Remove:
		{
			for (int i = 0; i < this.fleetBaseZoneEffects.Count; i++)
			{
				if (fleet.EffectZone != null)
				{
					fleet.EffectZone.RemoveEffect(this.fleetBaseZoneEffects[i]);
				}
			}
			break;
		}
		}
	}

	public event CollectionChangeEventHandler FleetsCollectionChange;

	public ReadOnlyCollection<Fleet> Fleets
	{
		get
		{
			// The read-only wrapper is created once and cached. AsReadOnly wraps the live list, so
			// later changes to fleets show through it.
			return this.cachedFleets ?? (this.cachedFleets = this.fleets.AsReadOnly());
		}
	}

	public IEnumerable<Fleet> EnumerableFleets
	{
		get
		{
			// Hands out the underlying list itself, without the read-only wrapper.
			return this.fleets;
		}
	}

	public ReadOnlyCollection<Probe> Probes
	{
		get
		{
			return this.cachedProbes ?? (this.cachedProbes = this.probes.AsReadOnly());
		}
	}

	public ReadOnlyCollection<ObliteratorProjectile> ObliteratorProjectiles
	{
		get
		{
			return this.cachedObliteratorProjectiles ?? (this.cachedObliteratorProjectiles = this.obliteratorProjectiles.AsReadOnly());
		}
	}

	public int MaximumCommandPoints
	{
		get
		{
			// The empire property is a float and is floored. Example: 7.9 gives 7 command points.
			return Mathf.FloorToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumCommandPoints));
		}
	}

	public Dictionary<GameEntityGUID, Hangar> HangarsByGameEntityGUID
	{
		get
		{
			return this.hangarsByGameEntityGUID;
		}
	}

	public bool HasMotherships
	{
		get
		{
			return this.empire.SimulationObject.Tags.Contains(DepartmentOfDefense.HasMothershipsTag);
		}
	}

	public bool MilitaryScreenGameplayUnlocked
	{
		get
		{
			// Rounds the float property and compares with 1. Example: 0.6 rounds to 1 and gives
			// true, while 0.4 gives false.
			return Mathf.RoundToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.MilitaryScreenGameplayUnlocked)) == 1;
		}
	}

	public bool HasPendingGroundBattleOutcomes
	{
		get
		{
			return this.pendingGroundBattleOutcomes != null && this.pendingGroundBattleOutcomes.Count > 0;
		}
	}

	public static bool CanCreateFleet(List<Ship> ships, out FailureInfo failureInfo)
	{
		return DepartmentOfDefense.CanCreateFleet(ships, null, out failureInfo);
	}

	/// <summary>
	/// Checks whether the given ships, and optionally a hero, may form a new fleet. The order is:
	/// empty selection, hero release, per-ship rules, a privateering mix, the command-point limit,
	/// and a final no-op test. The first failure returns false with its FailureInfo. On success
	/// failureInfo is null.
	/// </summary>
	public static bool CanCreateFleet(List<Ship> ships, Hero hero, out FailureInfo failureInfo)
	{
		if (hero == null && ships.Count == 0)
		{
			failureInfo = new FailureInfo(FailureFlags.NoShipsSelected);
			return false;
		}
		// An assigned hero must be releasable from its role. CanBeUnassignedFrom fills failureInfo
		// itself.
		if (hero != null && hero.IsAssigned && !hero.Role.Assignation.CanBeUnassignedFrom(out failureInfo))
		{
			return false;
		}
		bool allShipsFromFleets = true;
		bool hasPrivateeringFleet = false;
		// uniqueRolesCache is a static list shared with CanTransferShips. The lock keeps one check
		// from clearing or filling it while another is reading it. It is cleared first, so
		// leftovers from an earlier call do not count.
		List<StaticString> uniqueRolesLock = DepartmentOfDefense.uniqueRolesCache;
		lock (uniqueRolesLock)
		{
			DepartmentOfDefense.uniqueRolesCache.Clear();
			for (int i = 0; i < ships.Count; i++)
			{
				if (ships[i].IsLockedInGarrison)
				{
					failureInfo = new FailureInfo(FailureFlags.ShipLockedInGarrison);
					bool result = false;
					return result;
				}
				if (ships[i] is HeroShip)
				{
					failureInfo = new FailureInfo(FailureFlags.CannotMoveHeroShip);
					bool result = false;
					return result;
				}
				if (AttachMothershipFleetAction.IsMothershipAttached(ships[i]))
				{
					failureInfo = new FailureInfo(FailureFlags.CannotDoThisOnAttachedMothership);
					bool result = false;
					return result;
				}
				if (ships[i].Garrison != null && ships[i].Garrison.IsInEncounter)
				{
					failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
					bool result = false;
					return result;
				}
				if (ships[i].Garrison != null && ships[i].Garrison.IsReadOnly)
				{
					failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
					bool result = false;
					return result;
				}
				if (ships[i].Garrison != null && ships[i].Garrison.IsLocked)
				{
					failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen, ships[i].Garrison.LocalizedName);
					bool result = false;
					return result;
				}
				if (ships[i].Garrison != null && ships[i].Garrison.IsDisbandOnly)
				{
					failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
					bool result = false;
					return result;
				}
				if (ships[i].AlwaysInSameFleet)
				{
					failureInfo = new FailureInfo(FailureFlags.ShipCannotBeReassigned, ships[i].ShipDesign.LocalizedName);
					bool result = false;
					return result;
				}
				// Role names are collected as ships are checked, so a second flagged ship with the
				// same role in the selection fails. Example: two flagged ships of role R means the
				// second one is refused.
				if (ships[i].OnlyOneOfRolePerFleet)
				{
					if (DepartmentOfDefense.uniqueRolesCache.Contains(ships[i].ShipDesign.Role.Name))
					{
						failureInfo = new FailureInfo(FailureFlags.OnlyOneOfTheseShipsPerFleet, ships[i].ShipDesign.LocalizedName);
						bool result = false;
						return result;
					}
					DepartmentOfDefense.uniqueRolesCache.Add(ships[i].ShipDesign.Role.Name);
				}
				Fleet sourceFleet = ships[i].Garrison as Fleet;
				if (sourceFleet != null)
				{
					if (sourceFleet.IsDocking)
					{
						failureInfo = new FailureInfo(FailureFlags.FleetIsDocking);
						bool result = false;
						return result;
					}
					if (sourceFleet.Position.IsInMovement)
					{
						failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
						bool result = false;
						return result;
					}
					// Privateering only sets a flag here. Whether it matters is decided after the
					// loop.
					if (sourceFleet.IsPrivateering)
					{
						hasPrivateeringFleet = true;
					}
					if (sourceFleet.IsAttachedToSystem)
					{
						failureInfo = new FailureInfo(FailureFlags.CannotDoThisOnAttachedMothership);
						bool result = false;
						return result;
					}
				}
				else
				{
					// A ship from a hangar or with no garrison clears the flag that says every
					// ship came from a fleet.
					allShipsFromFleets = false;
				}
				Hangar sourceHangar = ships[i].Garrison as Hangar;
				if (sourceHangar != null)
				{
					StarSystemNode sourceSystemNode = sourceHangar.GetGameNode() as StarSystemNode;
					if (sourceSystemNode != null && sourceSystemNode.IsBlackedOut)
					{
						StaticString sourceBlackoutFailureFlag = sourceSystemNode.GetBlackoutFailureFlag(ships[i].Empire);
						if (!StaticString.IsNullOrEmpty(sourceBlackoutFailureFlag))
						{
							failureInfo = new FailureInfo(sourceBlackoutFailureFlag);
							bool result = false;
							return result;
						}
					}
				}
			}
		}
		// Ships from a privateering fleet cannot be combined with ships that came from outside any
		// fleet. Ships from privateering and normal fleets together pass this check.
		if (hasPrivateeringFleet && !allShipsFromFleets)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
			return false;
		}
		// Collects the distinct source garrisons; a ship with no garrison adds null as one entry.
		// The ships' command points are summed at the same time.
		HashSet<Garrison> hashSet = new HashSet<Garrison>();
		int totalCommandPoints = 0;
		for (int j = 0; j < ships.Count; j++)
		{
			hashSet.Add(ships[j].Garrison);
			totalCommandPoints += ships[j].CommandPoints;
		}
		// The owner is the first ship's empire, or the hero's empire when no ships are given.
		// Example: ships worth 3 and 4 against a limit of 6 fail with TooManyCommandPoints
		// carrying 6.
		Empire ownerEmpire = (ships.Count > 0) ? ships[0].Empire : hero.Empire;
		int commandPointsLimit = ownerEmpire.GetAgency<DepartmentOfDefense>().MaximumCommandPoints;
		if (totalCommandPoints > commandPointsLimit)
		{
			failureInfo = new FailureInfo(FailureFlags.TooManyCommandPoints, commandPointsLimit);
			return false;
		}
		// The set is empty only when there are no ships, and the first check then guarantees a
		// hero. The hero's current garrison becomes the single source.
		if (hashSet.Count == 0 && hero.IsAssigned)
		{
			Garrison garrison;
			if ((garrison = (hero.Role.Assignation as Garrison)) != null)
			{
				hashSet.Add(garrison);
			}
		}
		// With exactly one source fleet, taking all of its ships makes the new fleet the same as
		// the old one. This holds when no hero is involved or the hero already leads that fleet,
		// and the action is then disabled. Example: a 4-ship fleet with all 4 selected is
		// disabled, while selecting 3 is allowed.
		if (hashSet.Count == 1)
		{
			Fleet singleSourceFleet;
			if ((singleSourceFleet = (hashSet.First<Garrison>() as Fleet)) != null)
			{
				bool takesAllShips = singleSourceFleet.ShipsCount == ships.Count;
				bool noHeroInvolved = hero == null && singleSourceFleet.AssignedHero == null;
				bool isHeroAlreadyAssigned = hero != null && hero.IsAssigned && hero.Role.Assignation == singleSourceFleet;
				if ((noHeroInvolved || isHeroAlreadyAssigned) && takesAllShips)
				{
					failureInfo = new FailureInfo(FailureInfo.DisableFlag);
					return false;
				}
			}
		}
		failureInfo = null;
		return true;
	}

	public static bool CanTransferShips(Garrison destinationGarrison, List<Ship> ships, out FailureInfo failureInfo)
	{
		return DepartmentOfDefense.CanTransferShips(destinationGarrison, ships, null, out failureInfo);
	}

	/// <summary>
	/// Checks whether ships, and optionally a hero, may move into destinationGarrison. The
	/// destination's own state is checked first, then every ship. Fleet destinations then get
	/// privateering, command-point, hero and composition rules, and hangar destinations a blackout
	/// test. The first failure returns false, and success leaves failureInfo null.
	/// </summary>
	public static bool CanTransferShips(Garrison destinationGarrison, List<Ship> ships, Hero hero, out FailureInfo failureInfo)
	{
		if (hero == null && ships.Count == 0)
		{
			failureInfo = new FailureInfo(FailureFlags.NoShipsSelected);
			return false;
		}
		if (destinationGarrison.IsReadOnly || destinationGarrison.IsDisbandOnly)
		{
			failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, destinationGarrison.LocalizedName);
			return false;
		}
		if (destinationGarrison.IsLocked)
		{
			failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
			return false;
		}
		List<StaticString> uniqueRolesLock = DepartmentOfDefense.uniqueRolesCache;
		lock (uniqueRolesLock)
		{
			DepartmentOfDefense.uniqueRolesCache.Clear();
			for (int i = 0; i < ships.Count; i++)
			{
				if (ships[i].Garrison != null && ships[i].Garrison.IsInEncounter)
				{
					failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
					bool result = false;
					return result;
				}
				if (ships[i].Garrison != null && ships[i].Garrison.IsReadOnly)
				{
					failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
					bool result = false;
					return result;
				}
				// A ship in a disband-only garrison may still be sent to a hangar, but not to a
				// fleet.
				if (ships[i].Garrison != null && ships[i].Garrison.IsDisbandOnly && !(destinationGarrison is Hangar))
				{
					failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ships[i].Garrison.LocalizedName);
					bool result = false;
					return result;
				}
				if (ships[i].Garrison.IsLocked)
				{
					failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
					bool result = false;
					return result;
				}
				Fleet sourceFleet = ships[i].Garrison as Fleet;
				if (sourceFleet != null && sourceFleet.IsDocking)
				{
					failureInfo = new FailureInfo(FailureFlags.FleetIsDocking);
					bool result = false;
					return result;
				}
				Hangar sourceHangar = ships[i].Garrison as Hangar;
				if (sourceHangar != null)
				{
					StarSystemNode sourceSystemNode = sourceHangar.GetGameNode() as StarSystemNode;
					if (sourceSystemNode != null && sourceSystemNode.IsBlackedOut)
					{
						StaticString sourceBlackoutFailureFlag = sourceSystemNode.GetBlackoutFailureFlag(ships[i].Empire);
						if (!StaticString.IsNullOrEmpty(sourceBlackoutFailureFlag))
						{
							failureInfo = new FailureInfo(sourceBlackoutFailureFlag);
							bool result = false;
							return result;
						}
					}
				}
				if (AttachMothershipFleetAction.IsMothershipAttached(ships[i]))
				{
					failureInfo = new FailureInfo(FailureFlags.FleetIsBusy);
					bool result = false;
					return result;
				}
				// AlwaysInSameFleet refuses every move. The failure flag depends on whether the
				// destination is a fleet or a hangar.
				if (ships[i].AlwaysInSameFleet)
				{
					if (destinationGarrison is Fleet)
					{
						failureInfo = new FailureInfo(FailureFlags.ShipCannotBeReassigned, ships[i].ShipDesign.LocalizedName);
					}
					else
					{
						failureInfo = new FailureInfo(FailureFlags.ShipCannotBeInHangar, ships[i].ShipDesign.LocalizedName);
					}
					bool result = false;
					return result;
				}
				if (ships[i].AlwaysInAFleet && destinationGarrison is Hangar)
				{
					failureInfo = new FailureInfo(FailureFlags.ShipCannotBeInHangar, ships[i].ShipDesign.LocalizedName);
					bool result = false;
					return result;
				}
				if (ships[i].OnlyOneOfRolePerFleet)
				{
					if (DepartmentOfDefense.uniqueRolesCache.Contains(ships[i].ShipDesign.Role.Name))
					{
						failureInfo = new FailureInfo(FailureFlags.OnlyOneOfTheseShipsPerFleet, ships[i].ShipDesign.LocalizedName);
						bool result = false;
						return result;
					}
					DepartmentOfDefense.uniqueRolesCache.Add(ships[i].ShipDesign.Role.Name);
				}
			}
			// After the loop, uniqueRolesCache holds the flagged roles of the moving ships, and
			// these are checked against the destination's ships further down.
			Fleet destinationFleet = destinationGarrison as Fleet;
			if (destinationFleet != null)
			{
				float destinationCommandPoints = destinationFleet.CommandPoints;
				for (int j = 0; j < ships.Count; j++)
				{
					// Ships already in the destination are not counted twice. Example: the
					// destination holds 5 points and two ships worth 2 and 3 are moving, with the
					// 3-point ship already inside, giving 7.
					if (ships[j].Garrison != destinationGarrison)
					{
						destinationCommandPoints += ships[j].CommandPoints;
					}
					Fleet shipSourceFleet = ships[j].Garrison as Fleet;
					if (shipSourceFleet != null)
					{
						// Privateering status must match between each source fleet and the
						// destination. A ship not coming from a fleet cannot join a privateering
						// destination.
						if ((shipSourceFleet.IsPrivateering && !destinationFleet.IsPrivateering) || (!shipSourceFleet.IsPrivateering && destinationFleet.IsPrivateering))
						{
							failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
							bool result = false;
							return result;
						}
					}
					else if (destinationFleet.IsPrivateering)
					{
						failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
						bool result = false;
						return result;
					}
				}
				float maximumCommandPoints = destinationFleet.MaximumCommandPoints;
				if (destinationCommandPoints > maximumCommandPoints)
				{
					failureInfo = new FailureInfo(FailureFlags.TooManyCommandPoints, maximumCommandPoints);
					bool result = false;
					return result;
				}
				if (hero != null && !destinationFleet.CanHeroBeAssignedTo(hero, out failureInfo))
				{
					bool result = false;
					return result;
				}
				for (int k = 0; k < destinationFleet.Ships.Count; k++)
				{
					// Any ship in the destination with MustBeAlone blocks additions. A destination
					// ship whose flagged role is among the moving roles is refused as a duplicate.
					if (destinationFleet.Ships[k].MustBeAlone)
					{
						failureInfo = new FailureInfo(FailureFlags.FleetCannotBeModified);
						bool result = false;
						return result;
					}
					if (destinationFleet.Ships[k].OnlyOneOfRolePerFleet && DepartmentOfDefense.uniqueRolesCache.Contains(destinationFleet.Ships[k].ShipDesign.Role.Name))
					{
						failureInfo = new FailureInfo(FailureFlags.OnlyOneOfTheseShipsPerFleet, destinationFleet.Ships[k].ShipDesign.LocalizedName);
						bool result = false;
						return result;
					}
				}
				if (destinationFleet.IsAttachedToSystem)
				{
					failureInfo = new FailureInfo(FailureFlags.CannotDoThisOnAttachedMothership);
					bool result = false;
					return result;
				}
			}
			else if (hero != null)
			{
				// A hero can be moved only into a fleet. Any other destination fails while a hero
				// is given.
				failureInfo = new FailureInfo(FailureFlags.NotHeroAssignation);
				return false;
			}
			Hangar receivingHangar = destinationGarrison as Hangar;
			if (receivingHangar != null)
			{
				StarSystemNode destinationSystemNode = receivingHangar.GetGameNode() as StarSystemNode;
				if (destinationSystemNode != null && destinationSystemNode.IsBlackedOut)
				{
					// The blackout flag for a destination hangar is looked up for the hangar's own
					// empire. An empty flag means the blackout does not block the move.
					StaticString destinationBlackoutFailureFlag = destinationSystemNode.GetBlackoutFailureFlag(receivingHangar.Empire);
					if (!StaticString.IsNullOrEmpty(destinationBlackoutFailureFlag))
					{
						failureInfo = new FailureInfo(destinationBlackoutFailureFlag);
						bool result = false;
						return result;
					}
				}
			}
		}
		failureInfo = null;
		return true;
	}

	/// <summary>
	/// Checks in order: the fleet is in orbit, the hangar is not blacked out, the garrison is not
	/// locked, read-only or disband-only, the ship can be scrapped, and there is no encounter. The
	/// first failure wins.
	/// </summary>
	public static bool CanScrapShip(Ship ship, out FailureInfo failureInfo)
	{
		Fleet fleet = ship.Garrison as Fleet;
		if (fleet != null && !fleet.Position.IsInOrbit)
		{
			failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
			return false;
		}
		Hangar hangar = ship.Garrison as Hangar;
		if (hangar != null)
		{
			StarSystemNode starSystemNode = hangar.GetGameNode() as StarSystemNode;
			if (starSystemNode != null && starSystemNode.IsBlackedOut)
			{
				StaticString blackoutFailureFlag = starSystemNode.GetBlackoutFailureFlag(ship.Empire);
				if (!StaticString.IsNullOrEmpty(blackoutFailureFlag))
				{
					failureInfo = new FailureInfo(blackoutFailureFlag);
					return false;
				}
			}
		}
		if (ship.Garrison.IsLocked)
		{
			failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
			return false;
		}
		if (ship.Garrison.IsReadOnly || ship.Garrison.IsDisbandOnly)
		{
			failureInfo = new FailureInfo(FailureFlags.OneOfFleetsCannotBeModified, ship.Garrison.LocalizedName);
			return false;
		}
		if (!ship.CanBeScrapped)
		{
			failureInfo = new FailureInfo(FailureFlags.ShipCannotBeScrapped, ship.ShipDesign.LocalizedName);
			return false;
		}
		if (ship.Garrison.IsInEncounter)
		{
			failureInfo = new FailureInfo(FailureFlags.ShipIsInEncounter);
			return false;
		}
		failureInfo = null;
		return true;
	}

	/// <summary>
	/// A juggernaut still specialising is refused first, then the general repair check runs, then
	/// affordability is checked. cost stays 0 unless both earlier checks pass.
	/// </summary>
	public static bool CanRepairShip(Empire empire, Ship ship, out float cost, List<FailureInfo> failureInfos = null)
	{
		cost = 0f;
		if (ship.GetTags().Contains(SpecializeJuggernautShipActionDefinition.SpecializingDescriptorName))
		{
			FailureInfo.Add(FailureFlags.JuggernautSpecializationOngoing, failureInfos);
			return false;
		}
		if (!DepartmentOfDefense.CanRepairShip(ship, failureInfos))
		{
			return false;
		}
		cost = DepartmentOfTheTreasury.GetRepairCost(empire, ship);
		// The cost is tested as a negative transfer of EmpireMoney, that is, a withdrawal.
		// Example: a cost of 50 tests a transfer of -50.
		float signedRepairCost = -cost;
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(agency);
		if (!agency.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, ref signedRepairCost))
		{
			// failureInfos is optional, so the affordability failure is recorded only when a list
			// was supplied.
			if (failureInfos != null)
			{
				FailureInfo.Add(FailureFlags.CannotAffordRepair, cost, failureInfos);
			}
			return false;
		}
		return true;
	}
}
