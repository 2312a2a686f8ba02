/*
 * Moves a fleet to a colonized star system and hands its carried population and growth stock over
 * there, then destroys the fleet. Load subscribes to repository removal and star system state
 * changes, both of which cancel the action; when a server controller exists it also subscribes to
 * destination refreshes and, after arrival, to docking and diplomacy changes, each of which
 * retries delivery while the action is not past Main. Delivery is tried on arrival and at each
 * server end of turn. If all the cargo fits, a terminate order is posted, so ClientTerminate
 * transfers everything and ClientFinalize destroys the fleet. If only part fits, a
 * deliver-population order is posted instead. DestinationSystem.DeliveringPopulationFleet acts as
 * a claim: CanDeliver refuses while another fleet holds it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class AutomatedDeliveryFleetAction : GoToFleetAction
{
	/// <summary>
	/// Server-side arrival flag, set once in ServerOnDestinationReached and serialized. CanDeliver
	/// accepts it in place of the base hasReachedDestination.
	/// </summary>
	private bool hasReachedDestinationForServer;

	/// <summary>
	/// Node the fleet sits on after arrival, kept so Release can detach the docking handler.
	/// </summary>
	private GameNode reachedNode;

	private IColonizedStarSystemRepositoryService repositoryService;

	/// <summary>
	/// Set only in Load when the action is reloaded after arrival; Release uses it to detach the
	/// diplomacy handler.
	/// </summary>
	private DepartmentOfForeignAffairs departmentOfForeignAffairs;

	public AutomatedDeliveryFleetAction(ulong entityActionID, AutomatedDeliveryFleetActionDefinition definition, Fleet initiator, EntityActionContext_GalaxyPathAndSystem context) : base(entityActionID, definition, initiator, context)
	{
	}

	public AutomatedDeliveryFleetAction()
	{
	}

	public override bool TerminateOnInterception
	{
		get
		{
			return false;
		}
	}

	public ColonizedStarSystem DestinationSystem { get; private set; }

	/// <summary>
	/// True only while ClientTerminate transfers cargo. Any ServerDeliverIFN call made while it is
	/// set returns without posting orders.
	/// </summary>
	public bool IsDelivering { get; set; }

	/// <summary>
	/// Set when a partial deliver-population order is posted and cleared only when that order's
	/// ticket comes back unprocessed. While it is set, ServerDeliverIFN posts no second partial
	/// order.
	/// </summary>
	public bool HasPendingDeliveryOrder { get; set; }

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		this.repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(this.repositoryService);
		this.repositoryService.OnColonizedStarSystemCollectionChanged += new CollectionChangeEventHandler(this.RepositoryService_OnColonizedStarSystemCollectionChanged);
		this.DestinationSystem = ((EntityActionContext_GalaxyPathAndSystem)this.Context).ColonizedStarSystem;
		Game.AssertNotNull(this.DestinationSystem);
		this.DestinationSystem.OnStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(DestinationSystem_OnStarSystemStateChanged);
		// Without a server controller, the action stops here: the listeners below exist only to
		// retry delivery, and delivery orders are posted only through the server controller.
		if (this.Fleet.Empire.PlayerControllers.Server == null)
		{
			return true;
		}
		this.DestinationSystem.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.DestinationSystem_Refreshed);
		// On a reload after arrival, this re-attaches the node and diplomacy listeners that were
		// set up before the save.
		if (this.hasReachedDestination)
		{
			this.reachedNode = this.Fleet.GetGameNode();
			Game.AssertNotNull(this.reachedNode);
			this.reachedNode.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
			this.departmentOfForeignAffairs = this.Fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(this.departmentOfForeignAffairs);
			this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged += new EventHandler<DiplomaticAbilityChangeEventArgs>(this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged);
		}
		return true;
	}

	/// <summary>
	/// Each subscription is detached and its field nulled before base.Release, so a repeated
	/// Release skips the already-cleared parts.
	/// </summary>
	public override void Release()
	{
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= new EventHandler<DiplomaticAbilityChangeEventArgs>(this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged);
			this.departmentOfForeignAffairs = null;
		}
		if (this.reachedNode != null)
		{
			this.reachedNode.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
			this.reachedNode = null;
		}
		if (this.DestinationSystem != null)
		{
			this.DestinationSystem.OnStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(DestinationSystem_OnStarSystemStateChanged);
			this.DestinationSystem.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.DestinationSystem_Refreshed);
			this.DestinationSystem = null;
		}
		if (this.repositoryService != null)
		{
			this.repositoryService.OnColonizedStarSystemCollectionChanged -= new CollectionChangeEventHandler(this.RepositoryService_OnColonizedStarSystemCollectionChanged);
			this.repositoryService = null;
		}
		base.Release();
	}

	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		this.Continue();
	}

	/// <summary>
	/// Retrying at every server end of turn lets a fleet waiting at a full system deliver once room
	/// appears.
	/// </summary>
	public override void ServerEndTurn()
	{
		base.ServerEndTurn();
		this.ServerDeliverIFN();
	}

	/// <summary>
	/// The checks run in order and the first failure returns false; only some of them add a
	/// FailureFlags entry. With entireStock set, every nonzero cargo kind must fit in the free
	/// room. Without it, one kind with both cargo and free room is enough. Example: ship growth 30,
	/// free growth 20, population 0: the full check fails because 30 &gt; 20, and the partial check
	/// passes because 30 &gt; 0 and 20 &gt; 0.
	/// </summary>
	public bool CanDeliver(bool entireStock, List<FailureInfo> failureInfos = null)
	{
		if (!this.HasTurnBegun)
		{
			return false;
		}
		// An action already past Main cannot deliver.
		if (this.State > EntityActionState.Main)
		{
			return false;
		}
		if (!this.hasReachedDestination && !this.hasReachedDestinationForServer)
		{
			return false;
		}
		if (this.Fleet == null || this.Fleet.IsDestroyed)
		{
			return false;
		}
		if (this.Fleet.IsInEncounter)
		{
			FailureInfo.Add(FailureFlags.EncounterInProgress, failureInfos);
			return false;
		}
		Game.AssertNotNull(this.DestinationSystem);
		if (this.DestinationSystem.Destroyed)
		{
			return false;
		}
		if (this.DestinationSystem.IsBeingBlockaded)
		{
			FailureInfo.Add(FailureFlags.SystemIsBeingBlockaded, failureInfos);
			return false;
		}
		if (this.DestinationSystem.IsUnderSiege)
		{
			FailureInfo.Add(FailureFlags.SiegeInProgress, failureInfos);
			return false;
		}
		// Zero means no fleet holds the claim, and this fleet's own GUID means it already holds
		// the claim; any other value blocks delivery.
		if (this.DestinationSystem.DeliveringPopulationFleet != GameEntityGUID.Zero && this.DestinationSystem.DeliveringPopulationFleet != this.Fleet.GUID)
		{
			FailureInfo.Add(FailureFlags.FleetIsBusy, failureInfos);
			return false;
		}
		var shipGrowthStock = this.Fleet.GetPropertyValue(SimulationProperties.Fleet.AutomatedShipGrowthStock);
		// Free room is the system's maximum minus its current value, for both growth stock and
		// population.
		var systemGrowthStock = this.DestinationSystem.MaximumSystemGrowthStock - this.DestinationSystem.SystemGrowthStock;
		var shipPopulationCount = (int)this.Fleet.GetPropertyValue(SimulationProperties.Fleet.AutomatedShipPopulationCount);
		var systemPopulationCount = this.DestinationSystem.MaximumPopulationCount - this.DestinationSystem.PopulationCount;
		if (entireStock)
		{
			// A cargo kind the ship does not carry (0) never blocks. For example, no population
			// aboard passes even if the system's population is full.
			if (shipGrowthStock > 0 && shipGrowthStock > systemGrowthStock)
			{
				FailureInfo.Add(FailureFlags.SystemPopulationFull, failureInfos);
				return false;
			}
			if (shipPopulationCount > 0 && shipPopulationCount > systemPopulationCount)
			{
				FailureInfo.Add(FailureFlags.SystemPopulationFull, failureInfos);
				return false;
			}
		}
		else
		{
			if (shipGrowthStock > 0 && systemGrowthStock > 0)
				return true;
			if (shipPopulationCount > 0 && systemPopulationCount > 0)
				return true;
			FailureInfo.Add(FailureFlags.SystemPopulationFull, failureInfos);
			return false;
		}
		return true;
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Persisting the flag keeps a reloaded server from handling arrival a second time.
		this.hasReachedDestinationForServer = serializer.SerializeAttribute("HasReachedDestinationForServer", this.hasReachedDestinationForServer);
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// The incoming counter is raised here and lowered in ClientFinalize, so these two steps
		// must stay paired; Refresh(false) then updates the system's derived values.
		var incomingAutomatedShips = this.DestinationSystem.GetPropertyValue(SimulationProperties.StarSystem.IncomingAutomatedShips);
		incomingAutomatedShips++;
		this.DestinationSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.IncomingAutomatedShips, incomingAutomatedShips);
		this.DestinationSystem.Refresh(false);
	}

	/// <summary>
	/// Cargo goes through the destination owner's DepartmentOfTheInterior, one population group at
	/// a time, and then each ship's growth stock. Hero ships are included.
	/// </summary>
	protected override void ClientTerminate()
	{
		this.IsDelivering = true;
		Game.AssertNotNull(this.DestinationSystem);
		var agency = this.DestinationSystem.Empire.GetAgency<DepartmentOfTheInterior>();
		foreach (var ship in this.Fleet.ShipsIncludingHero)
		{
			if (ship.PopulationOnBoard != null)
			{
				for (var i = 0; i < ship.PopulationOnBoard.Length; i++)
				{
					var transitingPopulation = ship.PopulationOnBoard[i];
					var success = agency.TransferPopulationOnStarSystem(this.DestinationSystem, transitingPopulation.Affinity, transitingPopulation.Count, transitingPopulation);
				}
			}
			// Growth stock is taken from each ship's own property, not from the fleet total that
			// CanDeliver checked.
			this.DestinationSystem.TryTransferResources(DepartmentOfTheTreasury.Resources.SystemGrowth, ship.GetPropertyValue(SimulationProperties.Ship.AutomatedShipGrowthStock), true);
		}
		this.IsDelivering = false;
		base.ClientTerminate();
	}

	/// <summary>
	/// Fleet and destination are read into locals before the base call, and every later step uses
	/// those locals.
	/// </summary>
	protected override void ClientFinalize()
	{
		var fleet = this.Fleet;
		var destinationSystem = this.DestinationSystem;
		base.ClientFinalize();
		if (!fleet.IsDestroyed)
		{
			fleet.MarkAsDestroyed();
			var agency = fleet.Empire.GetAgency<DepartmentOfDefense>();
			// Ships are destroyed from last to first, so removals from fleet.Ships do not shift
			// indexes not yet visited. The last argument is false only for index 0, the final ship
			// destroyed.
			for (var i = fleet.Ships.Count - 1; i >= 0; i--)
			{
				var ship = fleet.Ships[i];
				var isLastShip = i == 0;
				agency.DestroyShip(ship, true, true, false, -1, !isLastShip);
			}
			if (fleet.AssignedHero != null)
				fleet.AssignedHero.SetRole(null, false);

			agency.OnFleetEmptied(fleet);
		}
		if (destinationSystem != null && !destinationSystem.Destroyed)
		{
			var incomingAutomatedShips = destinationSystem.GetPropertyValue(SimulationProperties.StarSystem.IncomingAutomatedShips);
			incomingAutomatedShips--;
			destinationSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.IncomingAutomatedShips, incomingAutomatedShips);
			destinationSystem.Refresh(false);
			// The delivery claim is released only if this fleet still holds it, leaving another
			// fleet's claim untouched.
			if (destinationSystem.DeliveringPopulationFleet == fleet.GUID)
				destinationSystem.DeliveringPopulationFleet = GameEntityGUID.Zero;
		}
	}

	/// <summary>
	/// The flag makes this run once per action. A full fit posts a terminate order through the
	/// given controller. Otherwise a partial order may be posted, and listeners are attached so
	/// that later node or system changes retry through ServerDeliverIFN.
	/// </summary>
	protected override void ServerOnDestinationReached(PlayerController playerController)
	{
		if (this.hasReachedDestinationForServer)
		{
			return;
		}
		this.hasReachedDestinationForServer = true;
		if (this.CanDeliver(true))
		{
			this.SetAsWaitingForTerminationSignal();
			this.DestinationSystem.DeliveringPopulationFleet = this.Fleet.GUID;
			Order terminateOrder = new OrderTerminateEntityAction(playerController.Empire.Index, this.Id);
			playerController.PostOrder(terminateOrder);
		}
		else
		{
			if (this.CanDeliver(false))
			{
				this.HasPendingDeliveryOrder = true;
				this.DestinationSystem.DeliveringPopulationFleet = this.Fleet.GUID;
				Ticket ticket;
				Order deliverPopulationOrder = new OrderDeliverPopulation(this.DestinationSystem.Empire.Index, this.Fleet.GUID, this.DestinationSystem.GUID);
				this.Fleet.Empire.PlayerControllers.Server.PostOrder(deliverPopulationOrder, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnDeliverPopulationOrderProcessed));
			}
			this.reachedNode = this.Fleet.GetGameNode();
			Game.AssertNotNull(this.reachedNode);
			this.reachedNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
			Game.AssertNotNull(this.DestinationSystem);
			// Removing before adding keeps a single Refreshed subscription even though Load may
			// already have attached one.
			this.DestinationSystem.Refreshed -= DestinationSystem_Refreshed;
			this.DestinationSystem.Refreshed += DestinationSystem_Refreshed;
		}
	}

	/// <summary>
	/// Returns early while cargo is being transferred or while the last client state is turn end.
	/// Otherwise it tries a full delivery first and then a partial one. The partial attempt is
	/// skipped while an earlier partial order is still pending.
	/// </summary>
	private void ServerDeliverIFN()
	{
		Game.Assert(this.Fleet.Empire.PlayerControllers.Server != null);
		if (this.IsDelivering)
			return;
		IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
		Game.AssertNotNull(endTurnService);
		IEndTurnControl endOfTurnControl = endTurnService as IEndTurnControl;
		Game.AssertNotNull(endOfTurnControl);
		if (endOfTurnControl.LastGameClientState is GameClientState_Turn_End)
			return;
		if (this.CanDeliver(true))
		{
			this.SetAsWaitingForTerminationSignal();
			this.DestinationSystem.DeliveringPopulationFleet = this.Fleet.GUID;
			Order terminateOrder = new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id);
			this.Fleet.Empire.PlayerControllers.Server.PostOrder(terminateOrder);
		}
		else if (!this.HasPendingDeliveryOrder && this.CanDeliver(false))
		{
			this.HasPendingDeliveryOrder = true;
			this.DestinationSystem.DeliveringPopulationFleet = this.Fleet.GUID;
			Ticket ticket;
			Order deliverPopulationOrder = new OrderDeliverPopulation(this.DestinationSystem.Empire.Index, this.Fleet.GUID, this.DestinationSystem.GUID);
			this.Fleet.Empire.PlayerControllers.Server.PostOrder(deliverPopulationOrder, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnDeliverPopulationOrderProcessed));
		}
	}

	/// <summary>
	/// This handler, like the docking and refresh handlers, ignores events once the action is past
	/// Main.
	/// </summary>
	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		if (this.State > EntityActionState.Main)
		{
			return;
		}
		this.ServerDeliverIFN();
	}

	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (this.State > EntityActionState.Main)
		{
			return;
		}
		this.ServerDeliverIFN();
	}

	/// <summary>
	/// Removal of the destination from the repository cancels the action.
	/// </summary>
	private void RepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action == CollectionChangeAction.Remove && e.Element == this.DestinationSystem)
		{
			this.CancelAction(false);
		}
	}

	/// <summary>
	/// The destination becoming Lost cancels the action as well.
	/// </summary>
	private void DestinationSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		if (e.State == StarSystemState.Lost)
		{
			this.CancelAction(false);
		}
	}

	private void DestinationSystem_Refreshed(object sender)
	{
		if (this.State > EntityActionState.Main)
		{
			return;
		}
		this.ServerDeliverIFN();
	}

	/// <summary>
	/// Any result other than Processed clears the pending flag and releases this fleet's claim, so
	/// a later retry can post again. A Processed result changes nothing here.
	/// </summary>
	private void OnDeliverPopulationOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result != PostOrderResponse.Processed)
		{
			this.HasPendingDeliveryOrder = false;
			if (this.DestinationSystem != null && this.Fleet != null && this.DestinationSystem.DeliveringPopulationFleet == this.Fleet.GUID)
			{
				this.DestinationSystem.DeliveringPopulationFleet = GameEntityGUID.Zero;
			}
		}
	}
}
