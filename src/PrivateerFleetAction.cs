/*
 * Makes a fleet appear to belong to a pirate empire while this action is loaded. Load sets the
 * fleet's DisplayedEmpire to the first pirate empire the game lists, and Release clears it again,
 * notifying the empire change only while the fleet is not destroyed. Client initialize and
 * finalize refresh the owning empire and the fleet's visuals and tell the fleet's node that its
 * docked fleets changed. CanBeStopped reports in a failure list why the action cannot end yet.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;

public class PrivateerFleetAction : FleetAction {
	public static readonly StaticString FleetCreationFlag = (StaticString) "CheckOnFleetCreation";
	public override bool SkipSerialization => false;

	public PrivateerFleetAction(
			ulong entityActionID,
			PrivateerFleetActionDefinition definition,
			Fleet initiator) :
			base(entityActionID, (FleetActionDefinition)definition, initiator, (EntityActionContext) null) {}
	protected PrivateerFleetAction() {}

	public override bool Load() {
		if (!base.Load()) {
			return false;
		}

		Diagnostics.Assert(this.Fleet != null);
		this.Fleet.VisibilityDirty = true;
		var service = Services.GetService<IGameService>();
		Diagnostics.Assert(service != null);
		var game = service.Game as Game;
		Diagnostics.Assert(game != null);
		// Only the first pirate empire is used; with none, DisplayedEmpire is left unchanged and
		// Load still returns true.
		var enumerator = game.EnumerablePirateEmpires.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				var pirateEmpire = enumerator.Current;
				this.Fleet.DisplayedEmpire = pirateEmpire;
				this.Fleet.OnEmpireChanged();
				break;
			}
		}
		finally
		{
			if (enumerator != null)
			{
				((IDisposable)enumerator).Dispose();
			}
		}
		return true;
	}

	public override void Release() {
		if (this.Fleet != null) {
			this.Fleet.VisibilityDirty = true;
			this.Fleet.DisplayedEmpire = null;
			if (this.Fleet.IsDestroyed == false) {
				this.Fleet.OnEmpireChanged();
			}
		}
		base.Release();
	}

	/// <summary>
	/// Checks run in order and stop at the first failure, so each call adds at most one flag: not
	/// in orbit, then busy in an encounter or ground battle.
	/// </summary>
	public bool CanBeStopped(List<FailureInfo> failureInfos) {
		if (this.Fleet.Position.IsInOrbit == false) {
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		if ((this.Fleet.IsInEncounter == true) || (this.Fleet.IsInGroundBattle == true)) {
			FailureInfo.Add(FailureFlags.FleetIsBusy, failureInfos);
			return false;
		}
		return true;
	}

	protected override void ClientInitialize() {
		base.ClientInitialize();
		this.Fleet.Empire.Refresh();
		this.Fleet.OnVisualChanged();
		var gameNode = this.Fleet.GetGameNode();
		if (gameNode != null) {
			gameNode.NotifyDockedFleetsModified();
		}
	}

	protected override void ClientFinalize() {
		// The fleet is read before base.ClientFinalize, and every step after it works on that
		// captured reference.
		Fleet fleet = this.Fleet;
		base.ClientFinalize();
		if (fleet.Empire != null) {
			fleet.Empire.Refresh();
		}
		fleet.OnVisualChanged();
		var gameNode = fleet.GetGameNode();
		if (gameNode != null) {
			gameNode.NotifyDockedFleetsModified();
		}
	}
}
