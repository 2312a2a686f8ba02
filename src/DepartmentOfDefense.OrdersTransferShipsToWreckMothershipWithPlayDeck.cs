/*
 * Carries out this empire's defense orders: moving ships between garrisons, unlocking ship
 * designs, binding encounter plays to deck slots, retrofitting fleet ships to newer design
 * revisions, and leaving a mothership as a wreck on its map node. Most orders have a preprocessor
 * and a processor coroutine. The preprocessor validates the order and writes generated GUIDs or
 * computed data into it. The processor re-checks the order and applies it, yielding break at the
 * first failure. Play deck work goes through playDeckController, with costs evaluated in
 * playDeckCostInterpreterContext. A deck change charges those costs and restarts a remaining-turns
 * counter that the turn-end handler counts down to zero.
 */
#region Using directives

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

#endregion

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
	/// <summary>
	/// Log channel for the play deck preprocessors and processors, kept apart from Order.LogFlags
	/// used by the ship orders.
	/// </summary>
	private const Cyrotor.Diagnostics.Flags PlayDeckLogFlags = (Cyrotor.Diagnostics.Flags)128;

	#region Events

	public event CollectionChangeEventHandler ShipDesignsCollectionChange;

	public event EventHandler<EventArgs> ShipsRetrofitted;

	#endregion

	#region Private methods

	/// <summary>
	/// Moves the requested ships into the destination garrison, or into a fleet created at
	/// order.Position when MustCreateDestinationFleet is set, and then optionally gives a hero the
	/// fleet role. Ships moved before the hero step stay moved if that step fails.
	/// </summary>
	private System.Collections.IEnumerator TransferShipsProcessor(OrderTransferShips order)
	{
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		// Needed even when creating the fleet, because CreateFleet is given this same GUID for the
		// new fleet.
		if (!order.DestinationGarrisonGUID.IsValid)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: DestinationGarrisonGUID is unset.", new object[]
			{
				base.Empire,
				order.GetType()
			});
			yield break;
		}
		System.Collections.Generic.List<Ship> ships = new System.Collections.Generic.List<Ship>();
		bool destinationShouldBeStealth = false;
		// Every GUID is resolved before anything moves, so a missing entity or a non-ship aborts
		// the order with no change made.
		for (int index = 0; index < order.ShipGUIDs.Count; index++)
		{
			IGameEntity requestedShipEntity = null;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipGUIDs[index], out requestedShipEntity))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: GameEntity {2} could not be found.", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipGUIDs[index]
				});
				yield break;
			}
			Ship requestedShip = requestedShipEntity as Ship;
			if (requestedShip == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: GameEntity {2} is not a Ship.", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipGUIDs[index]
				});
				yield break;
			}
			// Ships already in the destination garrison are skipped, and ships with no garrison
			// are kept for transfer.
			if (!(requestedShip.Garrison != null) || !(requestedShip.Garrison.GUID == order.DestinationGarrisonGUID))
			{
				ships.Add(requestedShip);
				Fleet requestedShipFleet = requestedShip.Garrison as Fleet;
				// One ship from an invisible fleet with positive anti-vision strength is enough to
				// make a newly created fleet stealthy. The flag is ignored when an existing
				// garrison is the destination.
				if (requestedShipFleet != null && requestedShipFleet.IsInvisible && requestedShip.GetPropertyValue(SimulationProperties.Fleet.AntiVisionStrengthForModule) > 0f)
				{
					destinationShouldBeStealth = true;
				}
			}
		}
		Garrison destinationGarrison = null;
		if (order.MustCreateDestinationFleet)
		{
			GameNode gameNode = positioningService.GetGameNode(order.Position);
			if (gameNode == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot fetch GameNode from positioning service.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				yield break;
			}
			destinationGarrison = this.CreateFleet(order.DestinationGarrisonGUID, order.Position, false, null, destinationShouldBeStealth);
		}
		else
		{
			IGameEntity destinationEntity;
			if (!this.gameEntityRepositoryService.Target.TryGetValue(order.DestinationGarrisonGUID, out destinationEntity))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot fetch destination garrison from game entity repository.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				yield break;
			}
			destinationGarrison = (destinationEntity as Garrison);
			if (destinationGarrison == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Destination garrison entity is not a Garrison.", new object[]
				{
					base.Empire,
					order.GetType()
				});
				yield break;
			}
		}
		Hangar destinationHangar = destinationGarrison as Hangar;
		// Counts the leaving ships per source garrison so the transfer loop can spot the last one
		// to leave. Example: two ships from fleet A and one from fleet B give A=2 and B=1. A
		// reaches 0 on its second ship.
		System.Collections.Generic.Dictionary<GameEntityGUID, int> originalFleetsShipsCount = new System.Collections.Generic.Dictionary<GameEntityGUID, int>();
		for (int i = 0; i < ships.Count; i++)
		{
			Ship countedShip = ships[i];
			if (countedShip.Garrison != null)
			{
				if (!originalFleetsShipsCount.ContainsKey(countedShip.Garrison.GUID))
				{
					originalFleetsShipsCount.Add(countedShip.Garrison.GUID, 0);
				}
				originalFleetsShipsCount[countedShip.Garrison.GUID]++;
			}
		}
		IEventService eventService = Services.GetService<IEventService>();
		for (int transferIndex = 0; transferIndex < ships.Count; transferIndex++)
		{
			Ship transferredShip = ships[transferIndex];
			if (transferredShip.Garrison != null)
			{
				Fleet formerFleet = transferredShip.Garrison as Fleet;
				originalFleetsShipsCount[transferredShip.Garrison.GUID]--;
				// The last ship leaving a source garrison is removed with the final RemoveShip
				// argument false. Earlier ships from that garrison pass true.
				bool startBlackHoleCountdown = originalFleetsShipsCount[transferredShip.Garrison.GUID] == 0;
				transferredShip.Garrison.RemoveShip(transferredShip, true, !startBlackHoleCountdown);
				if (formerFleet != null)
				{
					// An emptied fleet is reported to the DepartmentOfDefense of the fleet's own
					// empire, which may not be this one. A fleet destination is first passed to
					// OnLastShipTransferredToFleet.
					if (formerFleet.IsEmpty)
					{
						if (destinationGarrison is Fleet)
						{
							formerFleet.OnLastShipTransferredToFleet(destinationGarrison as Fleet);
						}
						DepartmentOfDefense formerFleetDefense = formerFleet.Empire.GetAgency<DepartmentOfDefense>();
						formerFleetDefense.OnFleetEmptied(formerFleet);
					}
					// Moving into a hangar raises one ship-disbanded event for each ship that came
					// from a fleet.
					if (destinationHangar != null && eventService != null)
					{
						eventService.Notify(new EventShipDisbanded(destinationHangar.Empire, transferredShip, destinationHangar, formerFleet));
					}
				}
			}
			// The second AddShip argument is true for every ship except the last. With three ships
			// the calls pass true, true and false.
			bool autoStateUpdateObjectModel = transferIndex == ships.Count - 1;
			destinationGarrison.AddShip(transferredShip, !autoStateUpdateObjectModel);
		}
		// Runs only after all ships are in place. The hero role needs the destination to be a
		// Fleet, so a hangar destination with a hero GUID fails here.
		if (order.HeroGUID.IsValid)
		{
			Hero hero = null;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<Hero>(order.HeroGUID, out hero))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a valid Hero GUID", new object[]
				{
					base.Empire,
					order.GetType(),
					order.HeroGUID
				});
				yield break;
			}
			Fleet destinationGarrisonFleet = destinationGarrison as Fleet;
			if (destinationGarrisonFleet == null)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a valid Fleet GUID", new object[]
				{
					base.Empire,
					order.GetType(),
					order.DestinationGarrisonGUID
				});
				yield break;
			}
			hero.SetRole(new HeroRole(destinationGarrisonFleet), false);
		}
		yield break;
	}

	/// <summary>
	/// Rejects an invalid slot index and a missing play database. IsSlotIndexValid is also false
	/// when there is no controller.
	/// </summary>
	private bool UnbindPlayFromDeckSlotPreprocessor(OrderUnbindPlayFromDeckSlot order)
	{
		if (!this.IsSlotIndexValid(order.DeckSlotIndex))
		{
			Diagnostics.LogWarning(DepartmentOfDefense.PlayDeckLogFlags, "The deck slot index is not valid", new object[0]);
			return false;
		}
		Cyrotor.Unity.Framework.IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
		return !(database == null);
	}

	/// <summary>
	/// Repeats the preprocessor's checks, then frees the slot through the controller.
	/// </summary>
	private System.Collections.IEnumerator UnbindPlayFromDeckSlotProcessor(OrderUnbindPlayFromDeckSlot order)
	{
		if (!this.IsSlotIndexValid(order.DeckSlotIndex))
		{
			Diagnostics.LogError(DepartmentOfDefense.PlayDeckLogFlags, "The deck slot index is not valid");
			yield break;
		}
		Cyrotor.Unity.Framework.IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
		if (database == null)
		{
			yield break;
		}
		if (this.playDeckController != null)
		{
			this.playDeckController.UnbindPlayFromDeckSlot(order.DeckSlotIndex);
		}
	}

	/// <summary>
	/// Generates the design GUID here and stores it on the order, so the processor unlocks under
	/// this same GUID. When the design database is missing, the definition name is not checked and
	/// the order passes.
	/// </summary>
	private bool UnlockShipDesignPreprocessor(OrderUnlockShipDesign order)
	{
		order.ShipDesignGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.ShipDesignGUID.IsValid)
		{
			Game.LogWarning("The ship design GUID generation failed", new object[0]);
			return false;
		}
		Cyrotor.Unity.Framework.IDatabase<ShipDesignDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<ShipDesignDefinition>(false);
		if (database != null)
		{
			ShipDesignDefinition shipDesignDefinition = null;
			if (!database.TryGetValue(order.ShipDesignDefinitionName, out shipDesignDefinition))
			{
				Game.LogWarning("The ship design definition {0} could not be found", new object[]
				{
					order.ShipDesignDefinitionName
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// An invalid GUID here means the preprocessor did not fill one in. The database check is
	/// repeated before the design is unlocked.
	/// </summary>
	private System.Collections.IEnumerator UnlockShipDesignProcessor(OrderUnlockShipDesign order)
	{
		if (!order.ShipDesignGUID.IsValid)
		{
			Game.LogError("The ship design GUID generation failed", new object[0]);
			yield break;
		}
		Cyrotor.Unity.Framework.IDatabase<ShipDesignDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<ShipDesignDefinition>(false);
		if (database != null)
		{
			ShipDesignDefinition shipDesignDefinition = null;
			if (!database.TryGetValue(order.ShipDesignDefinitionName, out shipDesignDefinition))
			{
				Game.LogError("The ship design definition {0} could not be found", new object[]
				{
					order.ShipDesignDefinitionName
				});
				yield break;
			}
		}
		this.UnlockShipDesign(order.ShipDesignDefinitionName, order.ShipDesignGUID);
		yield break;
	}

	/// <summary>
	/// Fails when the deck change cost is unaffordable, when a named play is unknown, or when a
	/// slot index is invalid. A null or empty play name passes, and the processor then binds a null
	/// definition to that slot.
	/// </summary>
	private bool UpdatePlayDeckPreprocessor(OrderUpdatePlayDeck order)
	{
		if (!this.CanAffordPlayDeckChangeCost())
		{
			Diagnostics.LogWarning(DepartmentOfDefense.PlayDeckLogFlags, "The empire {0} cannot afford play deck change", new object[]
			{
				order.EmpireIndex
			});
			return false;
		}
		Cyrotor.Unity.Framework.IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
		if (database == null)
		{
			return false;
		}
		for (int i = 0; i < order.SlotBindings.Count; i++)
		{
			EncounterPlayDefinition encounterPlayDefinition = null;
			if (!StaticString.IsNullOrEmpty(order.SlotBindings[i].PlayName) && !database.TryGetValue(order.SlotBindings[i].PlayName, out encounterPlayDefinition))
			{
				Diagnostics.LogWarning(DepartmentOfDefense.PlayDeckLogFlags, "The play {0} does not exist", new object[]
				{
					order.SlotBindings[i].PlayName.ToString()
				});
				return false;
			}
			if (!this.IsSlotIndexValid(order.SlotBindings[i].SlotIndex))
			{
				Diagnostics.LogWarning(DepartmentOfDefense.PlayDeckLogFlags, "the slot index {0} is not valid", new object[]
				{
					order.SlotBindings[i].SlotIndex
				});
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Binds the slots in list order, then charges the deck cost once through OnPlayDeckChanged. An
	/// abort midway leaves earlier bindings applied and charges nothing. Affordability is checked
	/// only in the preprocessor.
	/// </summary>
	private System.Collections.IEnumerator UpdatePlayDeckProcessor(OrderUpdatePlayDeck order)
	{
		Cyrotor.Unity.Framework.IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
		if (database == null)
		{
			yield break;
		}
		for (int i = 0; i < order.SlotBindings.Count; i++)
		{
			EncounterPlayDefinition encounterPlayDefinition = null;
			if (!StaticString.IsNullOrEmpty(order.SlotBindings[i].PlayName) && !database.TryGetValue(order.SlotBindings[i].PlayName, out encounterPlayDefinition))
			{
				Diagnostics.LogError(DepartmentOfDefense.PlayDeckLogFlags, "The play {0} does not exist", new object[]
				{
					order.SlotBindings[i].PlayName.ToString()
				});
				yield break;
			}
			if (!this.IsSlotIndexValid(order.SlotBindings[i].SlotIndex))
			{
				Diagnostics.LogError(DepartmentOfDefense.PlayDeckLogFlags, "the slot index {0} is not valid", new object[]
				{
					order.SlotBindings[i].SlotIndex
				});
				yield break;
			}
			if (this.playDeckController != null)
			{
				this.playDeckController.BindPlayToDeckSlot(order.SlotBindings[i].SlotIndex, encounterPlayDefinition);
			}
		}
		this.OnPlayDeckChanged();
		yield break;
	}

	/// <summary>
	/// Fills the order with every fleet ship whose model has a newer design revision. Example: a
	/// ship on revision 1 with revision 3 available is listed with the revision 3 design GUID.
	/// Ships already current, or whose model has no design, are left out. Returns true even when
	/// the list is empty.
	/// </summary>
	private bool UpgradeStartingShipsPreprocessor(OrderUpgradeStartingShips order)
	{
		System.Collections.Generic.List<OrderUpgradeStartingShips.ShipRetrofitData> shipsToRetrofit = new System.Collections.Generic.List<OrderUpgradeStartingShips.ShipRetrofitData>();
		for (int i = 0; i < this.Fleets.Count; i++)
		{
			for (int j = 0; j < this.Fleets[i].Ships.Count; j++)
			{
				Ship ship = this.Fleets[i].Ships[j];
				ShipDesign latestShipDesignOfModel = this.GetLatestShipDesignOfModel(ship.ShipDesign.Model);
				if (latestShipDesignOfModel != null && latestShipDesignOfModel.Revision > ship.ShipDesign.Revision)
				{
					shipsToRetrofit.Add(new OrderUpgradeStartingShips.ShipRetrofitData(ship.GUID, latestShipDesignOfModel.GUID));
				}
			}
		}
		order.ShipsToRetrofit = shipsToRetrofit.ToArray();
		return true;
	}

	/// <summary>
	/// Retrofits each listed ship and keeps its manpower stock at the same fraction of its maximum.
	/// An abort partway leaves earlier ships retrofitted and skips the empire refresh.
	/// </summary>
	private System.Collections.IEnumerator UpgradeStartingShipsProcessor(OrderUpgradeStartingShips order)
	{
		for (int i = 0; i < order.ShipsToRetrofit.Length; i++)
		{
			Ship shipToRetrofit;
			if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsToRetrofit[i].ShipGUID, out shipToRetrofit))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipsToRetrofit[i].ShipGUID
				});
				yield break;
			}
			ShipDesign newShipDesign;
			if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipsToRetrofit[i].NewShipDesignGUID, out newShipDesign))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ship design #{2}", new object[]
				{
					base.Empire,
					order.GetType(),
					order.ShipsToRetrofit[i].NewShipDesignGUID
				});
				yield break;
			}
			Game.Assert(shipToRetrofit.ShipDesign.Revision != newShipDesign.Revision, "Ship is already at maximum revision");
			float oldMaxShipManpower = shipToRetrofit.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
			float oldShipManpowerStock = shipToRetrofit.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
			// Example: 30 of 50 manpower gives 0.6. If the new maximum is 80, the stock becomes
			// 48. A zero old maximum gives 0, so the stock is set to 0.
			float currnentStockPercent = (oldMaxShipManpower > 0f) ? (oldShipManpowerStock / oldMaxShipManpower) : 0f;
			shipToRetrofit.RetrofitShipDesign(newShipDesign);
			float newMaxShipManpower = shipToRetrofit.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
			float newShipManpowerStock = currnentStockPercent * newMaxShipManpower;
			shipToRetrofit.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, newShipManpowerStock);
		}
		// One empire refresh after all retrofits rather than one per ship.
		base.Empire.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Requires the mothership to sit in a non-destroyed fleet. Generates the wreck's GUID, which
	/// the processor then uses.
	/// </summary>
	private bool WreckMothershipPreprocessor(OrderWreckMothership order)
	{
		Game.AssertNotNull(this.gameEntityRepositoryService);
		IGameEntity gameEntity;
		if (!this.gameEntityRepositoryService.Target.TryGetValue(order.MothershipGUID, out gameEntity))
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
			{
				base.Empire,
				order.GetType(),
				order.MothershipGUID
			});
			return false;
		}
		Mothership mothership = gameEntity as Mothership;
		// An entity that is not a Mothership fails this assert instead of taking the warning path.
		Game.AssertNotNull<Mothership>(mothership);
		Fleet fleet = mothership.Garrison as Fleet;
		if (fleet == null || fleet.IsDestroyed)
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not in a valid Fleet", new object[]
			{
				base.Empire,
				order.GetType(),
				mothership
			});
			return false;
		}
		order.WreckedMothershipGUID = this.gameEntityRepositoryService.Target.GenerateGUID();
		if (!order.WreckedMothershipGUID.IsValid)
		{
			Game.LogWarning("[{0}] {1} preprocessor failed: GUID generation failed.", new object[]
			{
				base.Empire,
				order.GetType()
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// Replaces the mothership with a WreckedMothership on its node, using the GUID the
	/// preprocessor wrote into the order.
	/// </summary>
	private System.Collections.IEnumerator WreckMothershipProcessor(OrderWreckMothership order)
	{
		Game.AssertNotNull(this.gameEntityRepositoryService);
		IPositioningService ps = Services.GetService<IPositioningService>();
		Game.AssertNotNull<IPositioningService>(ps);
		IGameEntity gameEntity;
		if (!this.gameEntityRepositoryService.Target.TryGetValue(order.MothershipGUID, out gameEntity))
		{
			Game.LogError("{0} processor failed: could not retrieve entity #{1}", new object[]
			{
				order.GetType(),
				order.MothershipGUID
			});
			yield break;
		}
		Mothership mothership = gameEntity as Mothership;
		Game.AssertNotNull<Mothership>(mothership);
		Fleet fromFleet = mothership.Garrison as Fleet;
		if (fromFleet == null || fromFleet.IsDestroyed)
		{
			Game.LogWarning("{0} preprocessor failed because mothership is not in a valid Fleet", new object[]
			{
				order.GetType()
			});
			yield break;
		}
		NodePosition position = fromFleet.NodePosition;
		// With no valid node position, the mothership is taken off the domestic council and
		// destroyed outright, and no wreck is made.
		if (position == NodePosition.Invalid)
		{
			DepartmentOfDomesticAffairs domesticAffairs = base.Empire.GetAgency<DepartmentOfDomesticAffairs>();
			domesticAffairs.RemoveCouncilFrom<Mothership>(mothership);
			this.DestroyShip(mothership, true, false, true, -1, false);
			yield break;
		}
		GameNode gameNode = ps.GetGameNode(position);
		if (gameNode == null)
		{
			Game.LogError("{0} processor failed because game node could not be retrieved", new object[]
			{
				order.GetType()
			});
			yield break;
		}
		// The wreck is attached to the node before the mothership is told it was wrecked. After
		// that, an emptied source fleet goes through OnFleetEmptied.
		WreckedMothership wreckedMothership = new WreckedMothership(order.WreckedMothershipGUID, mothership, gameNode);
		gameNode.AddWreckedMothership(wreckedMothership);
		mothership.OnMothershipWrecked(gameNode);
		if (fromFleet != null && fromFleet.IsEmpty)
		{
			this.OnFleetEmptied(fromFleet);
		}
		yield break;
	}

	#endregion

	#region Properties

	public EncounterPlayDeckController PlayDeckController
	{
		get
		{
			return this.playDeckController;
		}
	}

	/// <summary>
	/// Null when there is no controller.
	/// </summary>
	public EncounterPlayDeck PlayDeck
	{
		get
		{
			if (this.playDeckController != null)
			{
				return this.playDeckController.Deck;
			}
			return null;
		}
	}

	public int PlaySelectionsCountOverall
	{
		get
		{
			return this.playSelectionsCountOverall;
		}
	}

	public EncounterGroupSetup.ShipsDistributionMethod LastSelectedEncounterShipDistributionMethod { get; set; }

	public Garrison PhantomGarrison { get; private set; }

	public System.Collections.Generic.List<ShipDesign> AvailableShipDesigns
	{
		get
		{
			return this.availableShipDesigns;
		}
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Linear search that returns the first design whose DefaultName matches. A null name returns
	/// null, and the list must not be null.
	/// </summary>
	public static ShipDesign GetShipDesignByDefinitionName(System.Collections.Generic.List<ShipDesign> shipDesignsList, StaticString defaultName)
	{
		if (defaultName == null)
		{
			return null;
		}
		for (int i = 0; i < shipDesignsList.Count; i++)
		{
			if (shipDesignsList[i].DefaultName == defaultName)
			{
				return shipDesignsList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first design with this model whatever its revision, so list order decides when
	/// several designs share a model.
	/// </summary>
	public static ShipDesign GetShipDesignByModel(System.Collections.Generic.List<ShipDesign> shipDesignsList, uint shipDesignModel)
	{
		for (int i = 0; i < shipDesignsList.Count; i++)
		{
			if (shipDesignsList[i].Model == shipDesignModel)
			{
				return shipDesignsList[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Up to date means this exact design is present in availableShipDesigns.
	/// </summary>
	public bool IsShipDesignUpToDate(ShipDesign shipDesign)
	{
		return this.availableShipDesigns.Contains(shipDesign);
	}

	/// <summary>
	/// Stores the design as Outdated only if an available design of the same model has a higher
	/// revision. Example: with revision 3 available, adding revision 2 gives Outdated. Adding
	/// revision 3 or 4, or a new model, gives Available.
	/// </summary>
	public ShipDesign AddShipDesign(ShipDesign shipDesign)
	{
		ShipDesign existingShipDesign = DepartmentOfDefense.GetShipDesignByModel(this.availableShipDesigns, shipDesign.Model);
		if (existingShipDesign != null && existingShipDesign.Revision > shipDesign.Revision)
		{
			return this.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Outdated);
		}
		return this.AddShipDesign(shipDesign, DepartmentOfDefense.ShipDesignState.Available);
	}

	public void UnlockPlay(EncounterPlayDefinition play)
	{
		if (this.playDeckController != null)
		{
			this.playDeckController.RegisterPlay(play);
		}
	}

	/// <summary>
	/// An unknown name or a missing database does nothing.
	/// </summary>
	public void UnlockPlay(StaticString playName)
	{
		Cyrotor.Unity.Framework.IDatabase<EncounterPlayDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<EncounterPlayDefinition>(false);
		if (database != null)
		{
			EncounterPlayDefinition play = null;
			if (database.TryGetValue(playName, out play))
			{
				this.UnlockPlay(play);
			}
		}
	}

	/// <summary>
	/// False when there is no controller. Otherwise the treasury checks the deck's costs as
	/// evaluated in the deck cost context.
	/// </summary>
	public bool CanAffordPlayDeckChangeCost()
	{
		return this.playDeckController != null && DepartmentOfTheTreasury.CanAffordCosts(this.empire, this.playDeckController.Deck, this.playDeckCostInterpreterContext);
	}

	/// <summary>
	/// False when there is no controller or the play is already registered in the deck.
	/// </summary>
	public bool CanPlayBeRegisteredInDeck(EncounterPlayDefinition play)
	{
		return this.playDeckController != null && !this.playDeckController.Deck.IsPlayRegistered(play);
	}

	public bool CanPlayBeRegisteredInDeckAtIndex(EncounterPlayDefinition play, int index)
	{
		return this.playDeckController != null && !this.playDeckController.Deck.IsPlayRegisteredAtIndex(play, index);
	}

	/// <summary>
	/// The slot count comes from an empire property rounded with Mathf.RoundToInt, so 4.5 becomes 4
	/// and 5.5 becomes 6.
	/// </summary>
	public void ResetPlayDeck()
	{
		if (this.playDeckController != null)
		{
			this.playDeckController.ResetDeck(Mathf.RoundToInt(base.Empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckUnlockedSlotsCount)));
		}
	}

	/// <summary>
	/// Records one pick of a play against an opponent in three tallies: per play, per opponent, and
	/// overall. The per-opponent list gets a new counter or a replaced one with the count plus one.
	/// When it holds more than one entry, it is re-sorted by the counter's own comparison.
	/// </summary>
	public void ValidatePlaySelectionAgainstEmpire(StaticString playName, int opponentEmpireIndex)
	{
		if (!this.playSelectionsCount.ContainsKey(playName))
		{
			this.playSelectionsCount.Add(playName, 1);
		}
		else
		{
			this.playSelectionsCount[playName]++;
		}
		System.Collections.Generic.List<DepartmentOfDefense.PlaySelectionCounter> playSelectionCounters = null;
		if (!this.playSelectionsCountByEmpireIndex.ContainsKey(opponentEmpireIndex))
		{
			playSelectionCounters = new System.Collections.Generic.List<DepartmentOfDefense.PlaySelectionCounter>();
			this.playSelectionsCountByEmpireIndex.Add(opponentEmpireIndex, playSelectionCounters);
		}
		else
		{
			playSelectionCounters = this.playSelectionsCountByEmpireIndex[opponentEmpireIndex];
		}
		bool foundPlay = false;
		for (int i = 0; i < playSelectionCounters.Count; i++)
		{
			if (playSelectionCounters[i].PlayName == playName)
			{
				playSelectionCounters[i] = new DepartmentOfDefense.PlaySelectionCounter(playName, playSelectionCounters[i].SelectionsCount + 1);
				foundPlay = true;
				break;
			}
		}
		if (!foundPlay)
		{
			playSelectionCounters.Add(new DepartmentOfDefense.PlaySelectionCounter(playName));
		}
		if (playSelectionCounters.Count > 1)
		{
			playSelectionCounters.Sort();
		}
		this.playSelectionsCountOverall++;
	}

	public int GetPlaySelectionsCount(StaticString playName)
	{
		if (this.playSelectionsCount.ContainsKey(playName))
		{
			return this.playSelectionsCount[playName];
		}
		return 0;
	}

	/// <summary>
	/// Returns the stored list itself, so later selections show up in it. Returns null for an
	/// opponent with no recorded selections.
	/// </summary>
	public System.Collections.Generic.List<DepartmentOfDefense.PlaySelectionCounter> GetPlaySelectionsDataAgainstEmpire(int opponentEmpireIndex)
	{
		System.Collections.Generic.List<DepartmentOfDefense.PlaySelectionCounter> result = null;
		this.playSelectionsCountByEmpireIndex.TryGetValue(opponentEmpireIndex, out result);
		return result;
	}

	public int GetPlaySelectionsCountAgainstEmpire(StaticString playName, int opponentEmpireIndex)
	{
		System.Collections.Generic.List<DepartmentOfDefense.PlaySelectionCounter> playSelectionCounters = null;
		if (this.playSelectionsCountByEmpireIndex.TryGetValue(opponentEmpireIndex, out playSelectionCounters))
		{
			for (int i = 0; i < playSelectionCounters.Count; i++)
			{
				if (playSelectionCounters[i].PlayName == playName)
				{
					return playSelectionCounters[i].SelectionsCount;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Sums every play's count against that opponent. Returns 0 when the opponent is unknown.
	/// </summary>
	public int GetPlaySelectionsCountOverallAgainstEmpire(int opponentEmpireIndex)
	{
		int selectionsCount = 0;
		System.Collections.Generic.List<DepartmentOfDefense.PlaySelectionCounter> playSelectionCounters = null;
		if (this.playSelectionsCountByEmpireIndex.TryGetValue(opponentEmpireIndex, out playSelectionCounters))
		{
			for (int i = 0; i < playSelectionCounters.Count; i++)
			{
				selectionsCount += playSelectionCounters[i].SelectionsCount;
			}
		}
		return selectionsCount;
	}

	/// <summary>
	/// Returns the evaluated value of the first deck cost in the play deck cost resource, or 0 when
	/// no cost uses it.
	/// </summary>
	public float GetPlaydeckChangeCost()
	{
		ICost[] costs = this.playDeckController.Deck.Costs;
		for (int i = 0; i < costs.Length; i++)
		{
			if (costs[i].ResourceName == PlayDeck.GetCostRessourceName())
			{
				return costs[i].GetValue(this.playDeckCostInterpreterContext);
			}
		}
		return 0f;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Clears the deck cost context and registers the empire's simulation object under
	/// "StockLocation" for cost evaluation.
	/// </summary>
	private void ResetPlayDeckCostInterpreterContext()
	{
		this.playDeckCostInterpreterContext.Clear();
		this.playDeckCostInterpreterContext.Register("StockLocation", base.Empire.SimulationObject);
	}

	private bool IsSlotIndexValid(int slotIndex)
	{
		return this.playDeckController != null && this.playDeckController.IsSlotIndexValid(slotIndex);
	}

	/// <summary>
	/// Only unlocks that are encounter play definitions are registered. Other unlock kinds, a null
	/// technology, or a missing controller do nothing.
	/// </summary>
	private void CheckPlayUnlockedByTechnology(ScienceConstructibleElement technology)
	{
		if (technology == null)
		{
			return;
		}
		if (this.playDeckController == null)
		{
			return;
		}
		System.Collections.Generic.List<ScienceConstructibleElement.Unlockable> unlocksByTechnology = technology.GetUnlocksByTechnology();
		if (unlocksByTechnology == null)
		{
			return;
		}
		for (int i = 0; i < unlocksByTechnology.Count; i++)
		{
			EncounterPlayDefinition encounterPlayDefinition = unlocksByTechnology[i].Element as EncounterPlayDefinition;
			if (encounterPlayDefinition != null)
			{
				this.playDeckController.RegisterPlay(encounterPlayDefinition);
			}
		}
	}

	/// <summary>
	/// Deducts each deck cost by transferring its negated value from the empire, ignoring the
	/// transfer result. It then sets remaining turns to the max-turns property and refreshes the
	/// empire before notifying the controller.
	/// </summary>
	private void OnPlayDeckChanged()
	{
		DepartmentOfTheTreasury treasuryAgency = this.empire.GetAgency<DepartmentOfTheTreasury>();
		ICost[] costs = this.playDeckController.Deck.Costs;
		for (int i = 0; i < costs.Length; i++)
		{
			treasuryAgency.TryTransferResources(this.empire.SimulationObject, costs[i].ResourceName, -costs[i].GetValue(this.playDeckCostInterpreterContext));
		}
		this.empire.SetPropertyBaseValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns, this.empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckChangeCostTurnsMax));
		this.empire.Refresh(false);
		if (this.playDeckController != null)
		{
			this.playDeckController.OnPlayDeckChanged();
		}
	}

	/// <summary>
	/// Counts down the turns left on the deck change cost, clamped at 0. Example: 1 becomes 0 and
	/// raises EventPlayDeckFreeCost. 3 becomes 2 and raises nothing. A value already at 0 stays 0
	/// with no event.
	/// </summary>
	private System.Collections.IEnumerator GameClientState_Turn_End_UpdatePlayDeckChangeCostRemainingTurns(string context, string name)
	{
		int currentTurn = Mathf.RoundToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns));
		int oldTurn = currentTurn;
		currentTurn--;
		if (currentTurn < 0)
		{
			currentTurn = 0;
		}
		this.empire.SetPropertyBaseValue(SimulationProperties.Empire.PlayDeckChangeCostRemainingTurns, (float)currentTurn);
		this.empire.Refresh(false);
		if (currentTurn == 0 && currentTurn != oldTurn)
		{
			IEventService eventService = Services.GetService<IEventService>();
			eventService.Notify(new EventPlayDeckFreeCost(base.Empire as Empire));
		}
		yield break;
	}

	/// <summary>
	/// Keeps the controller's unlocked slot count in step with the rounded empire property after
	/// each empire refresh.
	/// </summary>
	private void Empire_Refreshed(object sender)
	{
		if (this.playDeckController != null)
		{
			this.playDeckController.RefreshUnlockedSlotsCount(Mathf.RoundToInt(this.empire.GetPropertyValue(SimulationProperties.Empire.PlayDeckUnlockedSlotsCount)));
		}
	}

	#endregion
}
