/*
 * Extends the galaxy garrison cursor for fleets at a dock. Activation reads a docking slot cursor
 * target from the second parameter and the dock from the third. The Dock setter subscribes to the
 * dock's changes so that fleets docking or leaving are added to or removed from GalaxyGarrisons.
 * When a move yields a path, the moving fleet is remembered, and its cursor target is selected
 * once its entity action order is processed or the node's docking controller follows it.
 * Deactivation unselects the docking slot and detaches the dock.
 */
using System;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using UnityEngine;

public class DockingGalaxyGarrisonCursor : GalaxyGarrisonCursor
{
	public DockingSlotCursorTarget DockingSlotCursorTarget { get; private set; }

	public IDock<Fleet> Dock
	{
		get
		{
			return this.privateDock;
		}
		set
		{
			if (this.privateDock != null)
			{
				this.privateDock.OnDockedEntitiesCollectionChanged -= this.Dock_OnDockedEntitiesCollectionChanged;
			}
			this.privateDock = value;
			if (this.privateDock != null)
			{
				this.privateDock.OnDockedEntitiesCollectionChanged += this.Dock_OnDockedEntitiesCollectionChanged;
			}
		}
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			// The parameters at index 1 and 2 are checked by type, so a missing or mistyped one
			// leaves the current value untouched.
			if (parameters.Length > 1 && parameters[1] is DockingSlotCursorTarget)
			{
				this.DockingSlotCursorTarget = (parameters[1] as DockingSlotCursorTarget);
			}
			if (parameters.Length > 2 && parameters[2] is IDock<Fleet>)
			{
				this.Dock = (IDock<Fleet>)parameters[2];
				return;
			}
		}
		else
		{
			if (this.DockingSlotCursorTarget != null && this.DockingSlotCursorTarget.Selected)
			{
				// The slot is unselected only while it is still selected.
				CursorTargetService.UnselectSilent(this.DockingSlotCursorTarget);
			}
			this.Dock = null;
		}
	}

	protected override GalaxyPath TryToMoveFleet(Fleet fleet, Cyrotor.Unity.View.CursorTarget[] cursorTargets)
	{
		GalaxyPath galaxyPath = base.TryToMoveFleet(fleet, cursorTargets);
		if (galaxyPath != null)
		{
			// The loop does not break, so if several entries hold the fleet, the last matching
			// entry becomes the fleet to follow.
			for (int i = 0; i < this.GalaxyGarrisons.Count; i++)
			{
				if (this.GalaxyGarrisons[i].Garrison == fleet)
				{
					this.departingGalaxyFleetToFollow = (this.GalaxyGarrisons[i] as GalaxyFleet);
				}
			}
		}
		return galaxyPath;
	}

	protected override void OnGoToFleetEntityActionOrderComplete(object sender, TicketRaisedEventArgs e)
	{
		base.OnGoToFleetEntityActionOrderComplete(sender, e);
		OrderEntityAction orderEntityAction = e.Order as OrderEntityAction;
		Game.AssertNotNull(orderEntityAction);
		if (e.Result == PostOrderResponse.Processed)
		{
			Fleet fleet = orderEntityAction.EntityAction.Initiator as Fleet;
			Game.AssertNotNull(fleet);
			// Only the remembered fleet is selected. The field is then cleared so a later order
			// for the same fleet does not select it again.
			if (this.departingGalaxyFleetToFollow != null && this.departingGalaxyFleetToFollow.Fleet == fleet)
			{
				CursorTargetService.Select(this.departingGalaxyFleetToFollow.CursorTarget);
				this.departingGalaxyFleetToFollow = null;
			}
		}
	}

	private void Dock_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (this.Dock == null)
		{
			return;
		}
		Fleet fleet = e.Element as Fleet;
		if (fleet == null)
		{
			return;
		}
		GalaxyFleet galaxyFleet = GalaxyEntity.GetGalaxyEntity(fleet) as GalaxyFleet;
		if (galaxyFleet == null)
		{
			return;
		}
		// For a game node, the fleet is selected when the node's docking controller follows it and
		// it is also the fleet this cursor remembered.
		if (this.Dock is GameNode)
		{
			GalaxyNode galaxyNode = GalaxyEntity.GetGalaxyEntity(this.Dock as GameNode) as GalaxyNode;
			if (galaxyNode.FleetDockingController.FollowedGalaxyFleet != null && galaxyNode.FleetDockingController.FollowedGalaxyFleet.Fleet == fleet && galaxyNode.FleetDockingController.FollowedGalaxyFleet == this.departingGalaxyFleetToFollow)
			{
				CursorTargetService.Select(this.departingGalaxyFleetToFollow.CursorTarget);
			}
		}
		if (e.Action == CollectionChangeAction.Add)
		{
			base.GalaxyGarrisons.Add(galaxyFleet);
			return;
		}
		if (e.Action == CollectionChangeAction.Remove)
		{
			base.GalaxyGarrisons.Remove(galaxyFleet);
			return;
		}
		// Collection actions other than Add and Remove, such as Refresh, throw.
		throw new NotImplementedException();
	}

	private IDock<Fleet> privateDock;

	private GalaxyFleet departingGalaxyFleetToFollow;
}
