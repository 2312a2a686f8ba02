/*
 * Drives the attack button for a fleet. Bind watches the fleet's orbit and the ground battle
 * repository and builds the target lists; later events from those sources call RefreshTargets,
 * Refresh or both. RefreshTargets fills potentialTargets from the action definition and keeps in
 * validTargets those the definition accepts; CanBeExecuted, DoRefresh and OnClick all read
 * validTargets. A click attacks a lone target's empire directly, opens a selection window when
 * valid targets belong to several empires, or, with no valid target, posts orders against other
 * empires' probes in the star system. Unbind removes the subscriptions Bind made.
 */
#region

using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

using UnityEngine;

#endregion

public class FleetActionButtonAttack : FleetActionButton
{
	#region Constants

	/// <summary>
	/// Sound ids passed to Gui.PlaySound: the first at the end of a click, the second each time
	/// StartEntityAction posts an attack order.
	/// </summary>
	private const uint UnitActionCombat_AttackButton = 0xF4173A38u;

	private const uint UnitActionCombat_AttackValidatedButton = 0xE617CBF9u;

	#endregion

	#region Fields

	/// <summary>
	/// Not readonly because it is passed by ref to BuildTargetsList, which may fill or replace the
	/// list.
	/// </summary>
	private List<EntityActionContext_Garrison> potentialTargets = new List<EntityActionContext_Garrison>();

	/// <summary>
	/// Subset of potentialTargets that passed the definition's per-target check during the last
	/// RefreshTargets.
	/// </summary>
	private readonly List<EntityActionContext_Garrison> validTargets = new List<EntityActionContext_Garrison>();

	/// <summary>
	/// Orbit whose events are currently subscribed; only SetWatchedOrbit changes it, so handlers
	/// are always removed from the previous orbit first.
	/// </summary>
	private GameNode watchedOrbit;

	/// <summary>
	/// Filled lazily by the TargetSelectionWindow property and reused afterwards.
	/// </summary>
	private TargetSelectionModalWindow privateTargetSelectionWindow;

	/// <summary>
	/// Set in Bind; selects the extended icon size and adds the metaplot rules line to the tooltip.
	/// </summary>
	private bool isMetaplotBattle;

	#endregion

	#region Constructors and Destructors

	public FleetActionButtonAttack()
	{
	}

	#endregion

	#region Properties

	public AttackFleetActionDefinition AttackFleetActionDefinition
	{
		get
		{
			return this.EntityActionDefinition as AttackFleetActionDefinition;
		}
	}

	public TargetSelectionModalWindow TargetSelectionWindow
	{
		get
		{
			if (null == this.privateTargetSelectionWindow)
			{
				this.privateTargetSelectionWindow = Gui.GuiService.GetWindow<TargetSelectionModalWindow>(true);
			}

			return this.privateTargetSelectionWindow;
		}
	}

	#endregion

	#region Public Methods and Operators

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);

		// Register events.
		GameNode orbit = this.Fleet.Position.GetOrbit();
		// The orbit may be null; SetWatchedOrbit then only drops any earlier subscriptions.
		this.SetWatchedOrbit(orbit);

		// Subscribe to the change event of the ground battle repository, to know when a battle start or stop.
		var groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		groundBattleRepositoryService.GroundBattleRepositoryChange += this.GroundBattleRepository_Changed;

		// Targets are built once here; later rebuilds come from the orbit's docked-entity events.
		this.RefreshTargets();
		// Example: an orbit holding a KingOfTheHill or Exploration objective gives true and the
		// SmallExtended icon; a null orbit gives false and the Small icon.
		this.isMetaplotBattle = orbit != null && (orbit.ContainsMinigameObjectiveType<KingOfTheHillMinigameObjective>() || orbit.ContainsMinigameObjectiveType<ExplorationMinigameObjective>());
		this.fleetActionItem.IconImage.Image = Gui.GetTexture(this.EntityActionDefinition.Name,
			isMetaplotBattle ? Gui.ImageSize.SmallExtended : Gui.ImageSize.Small);
	}

	public override void Unbind()
	{
		// Unregister events.
		var groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
		// Removes the handler added in Bind; without this the service keeps a reference to this
		// control and keeps calling Refresh after it is unbound.
		groundBattleRepositoryService.GroundBattleRepositoryChange -= this.GroundBattleRepository_Changed;

		// Passing null unsubscribes from the current orbit and clears watchedOrbit.
		this.SetWatchedOrbit(null);

		base.Unbind();
	}

	#endregion

	#region Methods

	/// <summary>
	/// Returns true at the first valid target the definition accepts and clears failureInfos.
	/// Otherwise the failures from every rejected target stay in failureInfos, sorted descending,
	/// with NoAttackableFleet added last. Example: with three valid targets where the second
	/// passes, the loop stops at i = 1 and returns true with an empty failure list. With no valid
	/// targets, only NoAttackableFleet is added.
	/// </summary>
	protected override bool CanBeExecuted()
	{
		if (!base.CanBeExecuted())
		{
			return false;
		}

		if (this.validTargets.Count <= 0)
		{
			FailureInfo.Add(FailureFlags.NoAttackableFleet, this.failureInfos);
			return false;
		}

		for (int i = 0; i < this.validTargets.Count; i++)
		{
			if (this.AttackFleetActionDefinition.CanBeExecuted(this.Fleet, this.validTargets[i], this.failureInfos))
			{
				FailureInfo.Clear(this.failureInfos);
				return true;
			}
		}

		FailureInfo.SortDescending(this.failureInfos);
		FailureInfo.Add(FailureFlags.NoAttackableFleet, this.failureInfos);

		return false;
	}

	/// <summary>
	/// After the base refresh, a disabled button is re-enabled with a probe-specific tooltip when
	/// probes can still be attacked. When no target is valid and a probe was refused for a
	/// diplomatic reason, the tooltip shows that reason instead. The description key switches to
	/// the mining-and-detection variant when the downloadable content service reports that content
	/// as shared.
	/// </summary>
	protected override void DoRefresh()
	{
		base.DoRefresh();

		// Do we have missing eligible target but that can be used with a mining probe ?
		string descKey = "%FleetActionAttackMiningProbeDescription";

		IDownloadableContentService downloadableContentService = Services.GetService<IDownloadableContentService>();

		if (downloadableContentService.IsShared(DownloadableContent18.ReadOnlyName))
		{
			descKey = "%FleetActionAttackMiningAndDetectionProbeDescription";
		}

		// IsEnabled reflects the state base.DoRefresh just computed.
		if (!this.fleetActionItem.IsEnabled)
		{
			FailureInfo canAttackProbesFailureInfo;
			// canAttackProbesFailureInfo stays null unless a probe from another empire was refused
			// for a diplomatic reason, so the second branch runs only in that case.
			if (this.CanAttackProbes(out canAttackProbesFailureInfo))
			{
				// We can still engage mining probe with this fleet -> tooltip to let the player knows what that mean
				this.fleetActionItem.SetEnable(true);

				var guiEntityAction = new GuiEntityAction(this.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction);

				this.AgeTransform.AgeTooltip.Target = guiEntityAction;
				this.AgeTransform.AgeTooltip.Context = this.Entity;
				this.AgeTransform.AgeTooltip.Content = descKey;
			}
			else if (this.validTargets.Count <= 0 && canAttackProbesFailureInfo != null)
			{
				// Fleet not enabled because it cannot attack any probe and there is no other valid target
				// Let us display why with the failure info
				var guiEntityAction = new GuiEntityAction(this.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction);

				this.AgeTransform.AgeTooltip.Target = guiEntityAction;
				this.AgeTransform.AgeTooltip.Context = this.Entity;
				this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(descKey, canAttackProbesFailureInfo, Gui.Rounding.None);
			}
		}
	}

	/// <summary>
	/// Replaces the base tooltip: the target carries the metaplot flag, the text is the localized
	/// description plus the rules line for metaplot battles, and failure values are rounded up.
	/// </summary>
	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}

		var guiEntityAction = new GuiEntityAction(this.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, this.isMetaplotBattle);
		this.AgeTransform.AgeTooltip.Target = guiEntityAction;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		string text = Gui.GetLocalizedDescription(this.EntityActionDefinition.Name);
		if (this.isMetaplotBattle)
		{
			text += "\n" + Gui.Localize("%StarSystemLabelMetaplotBattleRulesDescription");
		}
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos, Gui.Rounding.Ceil);
	}

	/// <summary>
	/// Returns a context only when the definition's fleet-level check passes, otherwise null;
	/// reasons go into failureInfos when a list is passed.
	/// </summary>
	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		if (this.AttackFleetActionDefinition.CanBeExecuted(this.Fleet, failureInfos))
		{
			return this.AttackFleetActionDefinition.GetAvailableContext(this.Fleet, failureInfos);
		}

		return null;
	}

	// Try to attack directly
	protected override void OnClick()
	{
		var gameNode = this.Fleet.Position.GetOrbit();
		Game.AssertNotNull(gameNode);
		// When the fleet is not a valid initiator, nothing is posted and only the click sound
		// plays.
		if (this.AttackFleetActionDefinition.IsInitiatorValid(this.Fleet))
		{
			// Eligible targets to attack
			if (this.validTargets.Count > 0)
			{
				// If there is more than one from different empire
				if (this.HasMultipleValidTargets())
				{
					// The window lists validTargets; OnFleetSelected or a cancel removes the
					// handlers that ShowSelectionWindow adds.
					this.ShowSelectionWindow(this.validTargets, gameNode);
				}
				else
				{
					// Otherwise just attack
					this.StartEntityAction(this.validTargets[0]);
				}
			}
			else
			{
				FailureInfo failureInfo;
				// With no valid target, collect the GUIDs of probes owned by empires this fleet
				// may attack; mining and detection probes go into separate orders, and each order
				// is posted only if its list is non-empty.
				if (this.CanAttackProbes(out failureInfo))
				{
					// This fleet can attack some probes instead
					var starSystemNode = this.Fleet.GetGameNode() as StarSystemNode;
					if (starSystemNode == null)
					{
						// Returning here also skips the click sound at the end of the method.
						return;
					}

					var departmentOfForeignAffairs = this.Fleet.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();

					var miningProbesId = new List<GameEntityGUID>();
					var planets = starSystemNode.Planets;
					for (int i = 0; i < planets.Count; i++)
					{
						var probe = planets[i].MiningProbe;
						if (probe == null)
						{
							continue;
						}

						var probeEmpire = probe.Empire;

						if (this.CanAttackProbeEmpire(departmentOfForeignAffairs, probeEmpire, ref failureInfo))
						{
							// This empire's mining probe is a valid target
							miningProbesId.Add(probe.GUID);
						}
					}

					var detectionProbesId = new List<GameEntityGUID>();
					foreach (var keyValPair in starSystemNode.DetectionProbes)
					{
						var probe = keyValPair.Value;

						var probeEmpire = probe.Empire;

						if (this.CanAttackProbeEmpire(departmentOfForeignAffairs, probeEmpire, ref failureInfo))
						{
							// This empire's detection probe is a valid target
							detectionProbesId.Add(probe.GUID);
						}
					}

					if (miningProbesId.Count > 0)
					{
						// Post mining probe attack order
						var orderAttackMining = new OrderAttackMiningProbes(
							this.Fleet.DisplayedEmpire.Index,
							this.Fleet.GUID,
							miningProbesId.ToArray());

						this.Fleet.Empire.PlayerControllers.Client.PostOrder(orderAttackMining);
					}

					if (detectionProbesId.Count > 0)
					{
						// Post detection probe attack order
						var orderAttackDetection = new OrderAttackDetectionProbes(
							this.Fleet.DisplayedEmpire.Index,
							this.Fleet.GUID,
							detectionProbesId.ToArray());

						// Refresh GUI when order processed (it won't trigger event automatically until next turn)
						this.Fleet.Empire.PlayerControllers.Client.PostOrder(
							orderAttackDetection,
							this.OnOrderProcessed);
					}
				}
			}
		}
		// Plays on every path except the early return for a missing star system.
		Gui.PlaySound(UnitActionCombat_AttackButton);
	}

	/// <summary>
	/// Compares each target's displayed empire with the first one seen, with -1 meaning none seen
	/// yet. Example: empires 2, 2, 5 set the first to 2, match at i = 1 and differ at i = 2, so the
	/// result is true. Empires 2, 2, or a single target, give false.
	/// </summary>
	private bool HasMultipleValidTargets()
	{
		if (this.validTargets.Count > 1)
		{
			// Found at least 2 in the list, be sure not every one is from the same empire
			int lastEmpireIndex = -1;
			for (int i = 0; i < this.validTargets.Count; i++)
			{
				Garrison garrison = this.validTargets[i].Garrison;

				if (lastEmpireIndex != garrison.DisplayedEmpire.Index)
				{
					// Different
					if (lastEmpireIndex == -1)
					{
						lastEmpireIndex = garrison.DisplayedEmpire.Index;
					}
					else
					{
						// Found more than 1 empire
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// BuildTargetsList gets the list by ref. Targets the definition rejects add their reasons to
	/// failureInfos, which is sorted descending at the end.
	/// </summary>
	private void RefreshTargets()
	{
		this.AttackFleetActionDefinition.BuildTargetsList(this.Fleet, ref this.potentialTargets);

		// Empty list with valid targets
		this.validTargets.Clear();

		for (int i = 0; i < this.potentialTargets.Count; i++)
		{
			if (this.AttackFleetActionDefinition.CanBeExecuted(this.Fleet, this.potentialTargets[i], this.failureInfos))
			{
				this.validTargets.Add(this.potentialTargets[i]);
			}
		}

		FailureInfo.SortDescending(this.failureInfos);
	}

	/// <summary>
	/// The mining probe event exists only on StarSystemNode, so it is added or removed only when
	/// the orbit is one.
	/// </summary>
	private void SetWatchedOrbit(GameNode orbit)
	{
		if (this.watchedOrbit != null)
		{
			this.watchedOrbit.OnDockedEntitiesCollectionChanged -= this.WatchedOrbit_OnDockedEntitiesCollectionChanged;
			this.watchedOrbit.DockedFleetsModified -= this.WatchedOrbit_DockedFleetsModified;

			var watchedOrbitStarSystemNode = this.watchedOrbit as StarSystemNode;
			if (watchedOrbitStarSystemNode != null)
			{
				watchedOrbitStarSystemNode.OnMiningProbesCollectionChanged -= this.WatchedOrbit_OnMiningProbesCollectionChanged;
			}
		}

		this.watchedOrbit = orbit;

		if (this.watchedOrbit != null)
		{
			this.watchedOrbit.OnDockedEntitiesCollectionChanged += this.WatchedOrbit_OnDockedEntitiesCollectionChanged;
			this.watchedOrbit.DockedFleetsModified += this.WatchedOrbit_DockedFleetsModified;

			var watchedOrbitStarSystemNode = this.watchedOrbit as StarSystemNode;
			if (watchedOrbitStarSystemNode != null)
			{
				watchedOrbitStarSystemNode.OnMiningProbesCollectionChanged += this.WatchedOrbit_OnMiningProbesCollectionChanged;
			}
		}
	}

	/// <summary>
	/// Both handlers are added on every call; OnSelectionWindowClosed removes them on either
	/// outcome so they do not stack across clicks.
	/// </summary>
	private void ShowSelectionWindow(List<EntityActionContext_Garrison> targets, GameNode orbit)
	{
		this.TargetSelectionWindow.TargetSelected += this.OnFleetSelected;
		this.TargetSelectionWindow.SelectionCanceled += this.OnSelectionWindowClosed;
		this.TargetSelectionWindow.ShowTargets(this.validTargets, orbit);
	}

	/// <summary>
	/// Posts the attack as an OrderEntityAction from the player empire through the active player
	/// controller, with the chosen garrison as context.
	/// </summary>
	private void StartEntityAction(EntityActionContext_Garrison context)
	{
		var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		Game.AssertNotNull(playerControllerRepositoryService);

		var orderEntityAction = new OrderEntityAction(this.PlayerEmpire.Index, this.EntityActionDefinition, this.Fleet, context);
		playerControllerRepositoryService.ActivePlayerController.PostOrder(orderEntityAction);

		// Play UI confirm SFX
		Gui.PlaySound(UnitActionCombat_AttackValidatedButton);
	}

	// Check if the fleet can attack probes (check if distance is enough for each empire that has at least one probe)
	private bool CanAttackProbes(out FailureInfo failureInfo)
	{
		// Only CanAttackProbeEmpire can set failureInfo, so the early returns below leave it null.
		// Mining probes are checked before detection probes, and the first attackable probe ends
		// the search.
		failureInfo = null;

		// Should only be called when we didn't find eligible valid targets
		if (this.validTargets.Count > 0)
		{
			return false;
		}

		if (!this.AttackFleetActionDefinition.IsInitiatorValid(this.Fleet))
		{
			return false;
		}

		var starSystemNode = this.Fleet.GetGameNode() as StarSystemNode;
		if (starSystemNode == null)
		{
			return false;
		}

		var departmentOfForeignAffairs = this.Fleet.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
		Gui.AssertNotNull(departmentOfForeignAffairs);

		var planets = starSystemNode.Planets;
		for (int i = 0; i < planets.Count; i++)
		{
			var probe = planets[i].MiningProbe;
			if (probe == null)
			{
				continue;
			}

			var probeEmpire = probe.Empire;

			if (this.CanAttackProbeEmpire(departmentOfForeignAffairs, probeEmpire, ref failureInfo))
			{
				// This empire's mining probe is a valid target
				return true;
			}
		}

		foreach (var keyValPair in starSystemNode.DetectionProbes)
		{
			var probe = keyValPair.Value;

			var probeEmpire = probe.Empire;

			if (this.CanAttackProbeEmpire(departmentOfForeignAffairs, probeEmpire, ref failureInfo))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Probes owned by the fleet's empire or displayed empire are refused without a failure reason.
	/// An empire lacking the AttackOwnedFleets ability is refused for diplomacy. A positive
	/// TurnsBeforeAttackIsAllowed is also refused and carries that count; for example 3 yields a
	/// failure with 3, and 0 allows the attack. Without a diplomatic relation object the turn check
	/// is skipped.
	/// </summary>
	private bool CanAttackProbeEmpire(DepartmentOfForeignAffairs attackerDepartmentOfForeignAffairs, Empire probeEmpire, ref FailureInfo failureInfo)
	{
		if (probeEmpire == this.Fleet.Empire || probeEmpire == this.Fleet.DisplayedEmpire)
		{
			return false;
		}

		if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(this.Fleet.DisplayedEmpire, probeEmpire, DiplomaticAbilityDefinition.Names.AttackOwnedFleets))
		{
			failureInfo = new FailureInfo(FailureFlags.CannotAttackForDiplomaticReason);
			return false;
		}

		// Check also a potential diplomatic treaty that force a truce between factions even if there is no alliance treaty
		var diplomacyRelationToEmpire = attackerDepartmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(probeEmpire.Index);
		if (diplomacyRelationToEmpire != null)
		{
			float turnsBeforeAttack = diplomacyRelationToEmpire.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed);
			if (turnsBeforeAttack > 0)
			{
				failureInfo = new FailureInfo(FailureFlags.CannotAttackForDiplomaticReason, turnsBeforeAttack);
				return false;
			}
		}

		return true;
	}

	private void OnFleetSelected(EntityActionContext_Garrison target)
	{
		// Handlers are removed before the order is posted, so a second selection cannot post a
		// second order.
		this.OnSelectionWindowClosed();
		this.StartEntityAction(target);
	}

	private void OnSelectionWindowClosed()
	{
		this.TargetSelectionWindow.TargetSelected -= this.OnFleetSelected;
		this.TargetSelectionWindow.SelectionCanceled -= this.OnSelectionWindowClosed;
	}

	/// <summary>
	/// Docked fleet changes rebuild the target lists and refresh the button.
	/// </summary>
	private void WatchedOrbit_OnDockedEntitiesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.RefreshTargets();
		this.Refresh();
	}

	/// <summary>
	/// Probes are not part of validTargets, so only the display is refreshed; CanAttackProbes reads
	/// the star system directly during the refresh.
	/// </summary>
	private void WatchedOrbit_OnMiningProbesCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Refresh();
	}

	/// <summary>
	/// Rebuilds targets without refreshing; the display picks them up on its next refresh.
	/// </summary>
	private void WatchedOrbit_DockedFleetsModified(object sender, EventArgs e)
	{
		this.RefreshTargets();
	}

	/// <summary>
	/// A ground battle starting or stopping can change whether the action is allowed, so the button
	/// is re-evaluated.
	/// </summary>
	private void GroundBattleRepository_Changed(object sender, GroundBattleRepositoryChangeEventArgs e)
	{
		this.Refresh();
	}

	/// <summary>
	/// Passed as the callback of the detection probe order, because processing that order does not
	/// raise an event before the next turn.
	/// </summary>
	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		this.Refresh();
	}

	#endregion
}
