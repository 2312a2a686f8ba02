/*
 * Keeps a fleet in place while it holds a portal at its node. Load adds the owning empire's index
 * to the node's FleetPortalEmpireIndexes and Release removes it, each followed by a notification.
 * Ships are immobilized at client initialize, at each client turn start and on every composition
 * change. While the action is at or before Main, it is cancelled if a composition or design change
 * makes the definition no longer executable, or if the fleet is removed from the node's docked
 * entities.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class CreatePortalFleetAction : FleetAction
{
	private GameNode node;
	/// <summary>
	/// Cached in Load so that Release removes the same index it added.
	/// </summary>
	private int empireIndex;

	public CreatePortalFleetAction(ulong entityActionID, CreatePortalFleetActionDefinition definition, Fleet initiator) : base(entityActionID, definition, initiator, null)
	{
	}

	protected CreatePortalFleetAction()
	{
	}

	public override bool SkipSerialization
	{
		get { return false; }
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		this.ImmobilizeFleet();
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.AssertNotNull(this.Fleet);
		this.Fleet.CompositionChanged += this.Fleet_CompositionChanged;
		this.Fleet.OnShipsShipDesignChanged += this.Fleet_OnShipsShipDesignChanged;
		this.empireIndex = this.Fleet.Empire.Index;
		this.node = this.Fleet.GetGameNode();
		Game.AssertNotNull(this.node);
		this.node.OnDockedEntitiesCollectionChanged += this.Node_OnDockedEntitiesCollectionChanged;
		// The index is added once per Load; Release removes one entry, which keeps the two
		// balanced.
		this.node.FleetPortalEmpireIndexes.Add(this.empireIndex);
		this.node.NotifyFleetPortalsModified();
		return true;
	}

	public override void Release()
	{
		if (this.Fleet != null)
		{
			this.Fleet.CompositionChanged -= this.Fleet_CompositionChanged;
			this.Fleet.OnShipsShipDesignChanged -= this.Fleet_OnShipsShipDesignChanged;
		}
		if (this.node != null)
		{
			this.node.OnDockedEntitiesCollectionChanged -= this.Node_OnDockedEntitiesCollectionChanged;
			this.node.FleetPortalEmpireIndexes.Remove(this.empireIndex);
			this.node.NotifyFleetPortalsModified();
			this.node = null;
		}
		base.Release();
	}

	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		this.ImmobilizeFleet();
	}

	private void ImmobilizeFleet()
	{
		//this should prevent the fleet from moving after the portal has opened
		foreach (var ship in this.Fleet.ShipsIncludingHero)
		{
			ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, float.MaxValue);
		}
	}

	private void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		this.ImmobilizeFleet();
		// Ships that join the fleet are immobilized too, and the definition is checked again
		// against the new composition.
		if (this.State <= EntityActionState.Main && !Definition.CanBeExecuted(this.Fleet, null, null))
		{
			this.CancelAction(false);
		}
	}

	private void Fleet_OnShipsShipDesignChanged(object sender, EventArgs e)
	{
		if (this.State <= EntityActionState.Main && !Definition.CanBeExecuted(this.Fleet, null, null))
		{
			this.CancelAction(false);
		}
	}

	private void Node_OnDockedEntitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		if (this.State > EntityActionState.Main)
		{
			return;
		}
		if (e.Action == System.ComponentModel.CollectionChangeAction.Remove && this.Fleet == e.Element)
		{
			this.CancelAction(false);
		}
	}
}
