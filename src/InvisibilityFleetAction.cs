/*
 * Keeps a fleet invisible while the action runs and suspends that invisibility while the fleet
 * actively takes part in an encounter. Load subscribes to three fleet events and adds the
 * definition's suspendable descriptors, and Release unsubscribes. The encounter handler removes or
 * re-adds the descriptors as participation changes. Composition or ship-design changes recheck
 * whether the action may still run and cancel it if not. Client initialization and finalization
 * mark visibility dirty and notify diplomacy, events and the fleet's game node.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;

public class InvisibilityFleetAction : FleetAction
{
	public static readonly StaticString FlagCheckedOnFleetModification = "CheckedOnFleetModification";

	/// <summary>
	/// True while the descriptors are removed because the fleet is actively in an encounter; it
	/// tells ClientFinalize whether removal is still needed.
	/// </summary>
	private bool IsInvisibilitySuspended
	{
		get;
		set;
	}

	public InvisibilityFleetActionDefinition InvisibilityFleetActionDefinition
	{
		get
		{
			return this.Definition as InvisibilityFleetActionDefinition;
		}
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public InvisibilityFleetAction(ulong entityActionID, InvisibilityFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator, null)
	{
	}

	protected InvisibilityFleetAction()
		: base()
	{
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// Starts unsuspended to match the descriptors added below, so the first encounter change
		// toggles correctly.
		this.IsInvisibilitySuspended = false;
		this.Fleet.EncounterParticipationStateChanged += new Action(this.Fleet_EncounterParticipationStateChanged);
		this.Fleet.CompositionChanged += new EventHandler(this.Fleet_CompositionChanged);
		this.Fleet.OnShipsShipDesignChanged += new EventHandler(this.Fleet_OnShipsShipDesignChanged);
		this.ApplySuspendableDescriptors(true);
		return true;
	}

	public override void Release()
	{
		if (this.Fleet != null)
		{
			this.Fleet.EncounterParticipationStateChanged -= new Action(this.Fleet_EncounterParticipationStateChanged);
			this.Fleet.CompositionChanged -= new EventHandler(this.Fleet_CompositionChanged);
			this.Fleet.OnShipsShipDesignChanged -= new EventHandler(this.Fleet_OnShipsShipDesignChanged);
		}
		base.Release();
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		this.Fleet.VisibilityDirty = true;
		GameNode gameNode = this.Fleet.GetGameNode();
		if (gameNode != null)
		{
			gameNode.NotifyDockedFleetsModified();
		}
		IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(service);
		service.NotifyEntityActionChange(this);
		IEventService service2 = Services.GetService<IEventService>();
		if (service2 != null)
		{
			service2.Notify(new EventFleetInvisibilityChanged(this.Fleet.Empire, this.Fleet));
		}
	}

	protected override void ClientFinalize()
	{
		this.Fleet.VisibilityDirty = true;
		// Skipping removal while suspended avoids removing descriptors that the encounter handler
		// already took off.
		if (!this.IsInvisibilitySuspended)
		{
			this.ApplySuspendableDescriptors(false);
		}
		foreach (Ship ship in this.Fleet.ShipsIncludingHero)
		{
			// Setting spent movement to float.MaxValue uses up the movement of every ship, the
			// hero included, when invisibility ends.
			ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
		}
		this.Fleet.Refresh(false);
		IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(service);
		service.NotifyEntityActionChange(this);
		IEventService service2 = Services.GetService<IEventService>();
		Game.AssertNotNull(service2);
		service2.Notify(new EventFleetInvisibilityChanged(this.Fleet.Empire, this.Fleet));
		// The game node is fetched before base finalization and notified after it.
		GameNode gameNode = this.Fleet.GetGameNode();
		base.ClientFinalize();
		if (gameNode != null)
		{
			gameNode.NotifyDockedFleetsModified();
		}
	}

	private void ApplySuspendableDescriptors(bool add)
	{
		SimulationDescriptor[] suspendableDescriptors = this.InvisibilityFleetActionDefinition.SuspendableDescriptors;
		// A null or empty descriptor array changes nothing and also skips the refresh.
		if (suspendableDescriptors != null)
		{
			if (suspendableDescriptors.Length != 0)
			{
				for (int i = 0; i < suspendableDescriptors.Length; i++)
				{
					if (add)
					{
						this.Fleet.AddDescriptor(suspendableDescriptors[i], false);
					}
					else
					{
						this.Fleet.RemoveDescriptor(suspendableDescriptors[i]);
					}
				}
				this.Fleet.Refresh(false);
				this.Fleet.VisibilityDirty = true;
			}
		}
	}

	private void Fleet_EncounterParticipationStateChanged()
	{
		bool isActivelyParticipatingInEncounter = this.Fleet.IsActivelyParticipatingInEncounter;
		// Acts only on a real change: entering an encounter removes the descriptors, and leaving
		// one adds them back.
		if (isActivelyParticipatingInEncounter != this.IsInvisibilitySuspended)
		{
			this.IsInvisibilitySuspended = isActivelyParticipatingInEncounter;
			this.ApplySuspendableDescriptors(!this.IsInvisibilitySuspended);
		}
	}

	private void Fleet_OnShipsShipDesignChanged(object sender, EventArgs e)
	{
		// Once the action is past its Main state, fleet changes are ignored.
		if (this.State > EntityActionState.Main)
		{
			return;
		}
		this.Fleet.Refresh(true);
		// The fleet is refreshed first so the check sees the new ships; any result other than true
		// cancels the action.
		if (this.Definition.CanBeExecuted(this.Fleet, null, InvisibilityFleetAction.FlagCheckedOnFleetModification) != true)
		{
			this.CancelAction(false);
		}
	}

	private void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		if (this.State > EntityActionState.Main)
		{
			return;
		}
		this.Fleet.Refresh(true);
		if (this.Definition.CanBeExecuted(this.Fleet, null, InvisibilityFleetAction.FlagCheckedOnFleetModification) != true)
		{
			this.CancelAction(false);
		}
	}
}
