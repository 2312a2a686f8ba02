/*
 * Offers a ground-battle action to a fleet orbiting a besieged colonized star system. The order is
 * either posted directly or sent to a target chosen by the player. Bind gathers the suitable
 * systems and subscribes to their siege-state and refresh events, so any change re-runs Refresh,
 * and Unbind removes the same subscriptions. CanBeExecuted fills the shared failureInfos list,
 * which the preview list, the tooltip and OnClick rely on. When more than one valid battle exists,
 * the click opens a modal selection window whose handlers stay attached only until selection or
 * cancel.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using UnityEngine;
public class FleetActionButtonGroundBattle : FleetActionButton
{
	public static readonly StaticString ReadOnlyTooltipClass = new StaticString("GroundBattleStarSystemAction");

	private ColonizedStarSystem colonizedStarSystem;

	private GroundBattleTargetSelectionModalWindow privateTargetSelectionWindow;

	/// <summary>
	/// Filled in Bind. Each entry holds a siege-state subscription and a refresh subscription until
	/// Unbind.
	/// </summary>
	private List<ColonizedStarSystem> suitableSystems = new List<ColonizedStarSystem>();

	/// <summary>
	/// Rebuilt by RefreshValidGuiGroundBattles on each call, and holds only previews whose IsValid
	/// is true.
	/// </summary>
	private List<GuiGroundBattle> validGuiGroundBattles = new List<GuiGroundBattle>();

	public GroundBattleTargetSelectionModalWindow TargetSelectionWindow
	{
		get
		{
			if (null == privateTargetSelectionWindow)
			{
				privateTargetSelectionWindow = ((IGuiService)Gui.GuiService).GetWindow<GroundBattleTargetSelectionModalWindow>(true);
			}
			return privateTargetSelectionWindow;
		}
	}

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		base.fleetActionItem.ActionPointGroup.Visible = false;
		GroundBattleStarSystemActionDefinition groundBattleStarSystemActionDefinition = base.EntityActionDefinition as GroundBattleStarSystemActionDefinition;
		// Kept separately because OnClick posts the direct order against this system. If it also
		// appears in suitableSystems it holds two subscriptions, and Unbind removes both.
		colonizedStarSystem = groundBattleStarSystemActionDefinition.GetFirstSuitableSystem(base.Fleet);
		if (colonizedStarSystem != null)
		{
			colonizedStarSystem.OnSiegeStateChanged += ColonizedStarSystem_OnSiegeStateChanged;
			colonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
		}
		suitableSystems.Clear();
		groundBattleStarSystemActionDefinition.FillSuitableSystems(suitableSystems, base.Fleet, failureInfos);
		for (int i = 0; i < suitableSystems.Count; i++)
		{
			suitableSystems[i].OnSiegeStateChanged += ColonizedStarSystem_OnSiegeStateChanged;
			suitableSystems[i].Refreshed += ColonizedStarSystem_Refreshed;
		}
	}

	public override void Unbind()
	{
		if (colonizedStarSystem != null)
		{
			colonizedStarSystem.OnSiegeStateChanged -= ColonizedStarSystem_OnSiegeStateChanged;
			colonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
		}
		for (int i = 0; i < suitableSystems.Count; i++)
		{
			suitableSystems[i].OnSiegeStateChanged -= ColonizedStarSystem_OnSiegeStateChanged;
			suitableSystems[i].Refreshed -= ColonizedStarSystem_Refreshed;
		}
		suitableSystems.Clear();
		base.Unbind();
	}

	protected override bool CanBeExecuted()
	{
		// The checks run in a fixed order and return at the first failure. For example, a fleet
		// outside orbit reports FleetNotInOrbit and is never tested for siege. This override does
		// not call base.CanBeExecuted.
		failureInfos.Clear();
		Gui.AssertNotNull(base.Fleet);
		GroundBattleStarSystemActionDefinition groundBattleStarSystemActionDefinition = base.EntityActionDefinition as GroundBattleStarSystemActionDefinition;
		if (!groundBattleStarSystemActionDefinition.CheckPrerequisitesOnFleet(base.Fleet, failureInfos))
		{
			return false;
		}
		if (!base.Fleet.Position.IsInOrbit)
		{
			FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
			return false;
		}
		// Recomputed here rather than read from the field, so the result follows the fleet's
		// current state.
		ColonizedStarSystem firstSuitableSystem = groundBattleStarSystemActionDefinition.GetFirstSuitableSystem(base.Fleet, failureInfos);
		if (firstSuitableSystem == null)
		{
			FailureInfo.Add(FailureFlags.NoSuitableSystemFound, failureInfos);
			return false;
		}
		if (!firstSuitableSystem.IsUnderSiege)
		{
			FailureInfo.Add(FailureFlags.NotUnderSiege, failureInfos);
			return false;
		}
		EntityActionContext entityActionContext = base.EntityActionDefinition.BuildEntityActionContext(firstSuitableSystem, base.Fleet);
		if (entityActionContext == null)
		{
			FailureInfo.Add(FailureFlags.NoSuitableSystemFound, failureInfos);
			return false;
		}
		if (!base.EntityActionDefinition.CanBeExecuted(firstSuitableSystem, entityActionContext, failureInfos))
		{
			return false;
		}
		return true;
	}

	protected override void OnClick()
	{
		// CanBeExecuted runs first, and RefreshValidGuiGroundBattles runs it again while building
		// the previews.
		if (CanBeExecuted())
		{
			RefreshValidGuiGroundBattles();
			// With two or more valid battles the player picks one in the window. With zero or one,
			// the order goes straight to the system found in Bind.
			if (validGuiGroundBattles.Count > 1)
			{
				GroundBattleTargetSelectionModalWindow window = ((IGuiService)Gui.GuiService).GetWindow<GroundBattleTargetSelectionModalWindow>(true);
				// Both handlers are removed in OnSelectionWindowClosed when the player selects or
				// cancels.
				TargetSelectionWindow.TargetSelected += OnTargetSelected;
				TargetSelectionWindow.SelectionCanceled += OnSelectionWindowClosed;
				TargetSelectionWindow.ShowTargets(validGuiGroundBattles, colonizedStarSystem.Node, base.Fleet);
			}
			else
			{
				EntityActionContext entityActionContext = base.EntityActionDefinition.BuildEntityActionContext(colonizedStarSystem, base.Fleet);
				// The order is issued under the target system's empire index, as in
				// OnTargetSelected.
				Order order = new OrderEntityAction(colonizedStarSystem.Empire.Index, base.EntityActionDefinition, colonizedStarSystem, entityActionContext);
				Gui.GetActivePlayerController().PostOrder(order);
				Gui.PlaySound(4095162936u);
			}
		}
	}

	protected override void RefreshTooltip()
	{
		if (!(base.AgeTransform.AgeTooltip == null))
		{
			// Recomputes failureInfos and the previews so the tooltip reflects every suitable
			// system.
			RefreshValidGuiGroundBattles();
			GuiEntityAction target = new GuiGroundBattleStarSystemAction(base.EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, validGuiGroundBattles);
			base.AgeTransform.AgeTooltip.Class = ReadOnlyTooltipClass;
			base.AgeTransform.AgeTooltip.Target = target;
			base.AgeTransform.AgeTooltip.Context = base.Entity;
			string description = Gui.GetDescription(base.EntityActionDefinition.Name);
			// For an ExploitedStarSystem, the literal suffix is appended to the description before
			// the failure infos are formatted into it.
			if (colonizedStarSystem is ExploitedStarSystem)
			{
				description += "ExploitedStarSystem";
			}
			base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(description, failureInfos);
		}
	}

	private void RefreshValidGuiGroundBattles()
	{
		validGuiGroundBattles.Clear();
		// Computed once for the whole loop. Spawn reports are built only when the action can run;
		// otherwise each preview gets a null report.
		bool canBeExecuted = CanBeExecuted();
		for (int i = 0; i < suitableSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = suitableSystems[i];
			GroundBattleSpawnReport groundBattleSpawnReport = null;
			if (canBeExecuted)
			{
				groundBattleSpawnReport = GroundBattleSpawnReport.Instantiate(base.Fleet.Empire, base.Fleet.DisplayedEmpire, colonizedStarSystem, null, null, null, null, null);
			}
			GuiGroundBattle guiGroundBattle = new GuiGroundBattle(base.Fleet, colonizedStarSystem, groundBattleSpawnReport, null, preview: true);
			// Invalid previews are left out, so the count decides between the window and a direct
			// order.
			if (guiGroundBattle.IsValid)
			{
				validGuiGroundBattles.Add(guiGroundBattle);
			}
		}
	}

	/// <summary>
	/// Handlers are removed on cancel or selection, and this method is the only place that removes them.
	/// </summary>
	private void OnSelectionWindowClosed()
	{
		TargetSelectionWindow.TargetSelected -= OnTargetSelected;
		TargetSelectionWindow.SelectionCanceled -= OnSelectionWindowClosed;
	}

	private void OnTargetSelected(ColonizedStarSystem selectedSystem)
	{
		// Handlers are detached before the order is posted, so the window cannot post again until
		// OnClick reopens it.
		OnSelectionWindowClosed();
		EntityActionContext entityActionContext = base.EntityActionDefinition.BuildEntityActionContext(selectedSystem, base.Fleet);
		Order order = new OrderEntityAction(selectedSystem.Empire.Index, base.EntityActionDefinition, selectedSystem, entityActionContext);
		Gui.GetActivePlayerController().PostOrder(order);
		Gui.PlaySound(4095162936u);
	}

	private void ColonizedStarSystem_OnSiegeStateChanged(object sender, EventArgs e)
	{
		Refresh();
	}

	private void ColonizedStarSystem_Refreshed(object sender)
	{
		Refresh();
	}
}
