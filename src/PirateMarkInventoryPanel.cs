/*
 * Shows the inspected empire's pirate mark in one of three states, chosen on each Refresh. If the
 * pirates service reports a mark in the Main state, the panel shows the targeted star system, its
 * remaining turns, a show-location button and a running animation, and disables the item. If there
 * is no such mark and the current cursor is a PirateMarkCursor, it shows the animated targeting
 * label. Otherwise the item is enabled and prompts the player to pick a target. Clicking the item
 * switches the cursor to PirateMarkCursor, so the next Refresh enters the targeting state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using UnityEngine;

public class PirateMarkInventoryPanel : GuiPanel
{
	public static readonly StaticString PirateMarksStockPropertyName = "PirateMarksStock";

	public static readonly StaticString ActivePirateMarksPropertyName = "ActivePirateMarks";

	public AgeTransform PirateMarkItem;

	public AgePrimitiveLabel TargetSystemLabel;

	public AgeTransform TargetedSystemLabelGroup;

	public AgePrimitiveLabel TargetedSystemLabel;

	public AgePrimitiveLabel TargetedSystemRemainingTurnsLabel;

	public AgeModifierSet AnimatedTargetingSystemLabel;

	public AgeTransform ShowLocationButton;

	public AgeTransform ActiveMarkAnimation;

	/// <summary>
	/// Set in Load and cleared in Unload; Refresh and the click callback use it without a null
	/// check, so they must run between those two calls.
	/// </summary>
	private ICursorService cursorService;

	public Empire InspectedEmpire
	{
		get;
		private set;
	}

	public AttackSystemPirateDiplomaticAction ActivePirateMark
	{
		get;
		private set;
	}

	public PirateMarkInventoryPanel()
	{
	}

	/// <summary>
	/// Refresh does nothing until an empire is bound here.
	/// </summary>
	public void Bind(Empire inspectedEmpire)
	{
		this.InspectedEmpire = inspectedEmpire;
	}

	public override void Load()
	{
		base.Load();
		this.cursorService = Services.GetService<ICursorService>();
		Gui.ConfigureLabelAnimatedDots(this.AnimatedTargetingSystemLabel, "%PirateMarkPanelTargetingSystemTitle", true);
	}

	protected override void Refresh()
	{
		base.Refresh();
		IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
		// Returning early leaves every widget as the previous Refresh left it.
		if (this.InspectedEmpire == null || service == null)
		{
			return;
		}
		this.ActivePirateMark = service.GetActivePirateMark(this.InspectedEmpire.Index);
		// Only a mark in the Main state counts as active; a mark in any other state falls through
		// to the targeting or idle branch.
		if (this.ActivePirateMark != null && this.ActivePirateMark.State == EntityActionState.Main)
		{
			this.TargetSystemLabel.Visible = false;
			this.TargetedSystemLabelGroup.Visible = true;
			this.AnimatedTargetingSystemLabel.AgeTransform.Visible = false;
			this.PirateMarkItem.FadeOnDisable = false;
			this.PirateMarkItem.Enable = false;
			this.ShowLocationButton.Visible = true;
			this.ActiveMarkAnimation.Visible = true;
			// The check keeps repeated refreshes from restarting an animation that is already
			// playing.
			if (!this.ActiveMarkAnimation.ModifiersRunning)
			{
				this.ActiveMarkAnimation.StartAllModifiers(true, false);
			}
			// The active mark's context is expected to be a star system node; the assert flags any
			// other context type.
			EntityActionContext_StarSystemNode entityActionContext_StarSystemNode = this.ActivePirateMark.Context as EntityActionContext_StarSystemNode;
			Gui.AssertNotNull(entityActionContext_StarSystemNode);
			this.TargetedSystemLabel.Text = Gui.Localize("%PirateMarkPanelTargetedSystemTitle", new object[] { Gui.HighlightText(entityActionContext_StarSystemNode.StarSystemNode.LocalizedName) });
			// For example, RemainingTurns 3 becomes the highlighted "3" followed by the "[turn]"
			// tag.
			this.TargetedSystemRemainingTurnsLabel.Text = string.Format("{0}[turn]", Gui.HighlightText(this.ActivePirateMark.RemainingTurns.ToString()));
			// The labels' widths change with their text, so the group is laid out again after they
			// are set.
			this.TargetedSystemLabelGroup.ArrangeChildren(false);
			this.PirateMarkItem.AgeTooltip.Content = Gui.Localize("%PirateMarkPanelTargetedSystemDescription", new object[] { Gui.HighlightText(entityActionContext_StarSystemNode.StarSystemNode.LocalizedName) });
			return;
		}
		this.TargetedSystemLabelGroup.Visible = false;
		this.ShowLocationButton.Visible = false;
		// FadeOnDisable is turned back on here after the active branch turned it off.
		this.PirateMarkItem.FadeOnDisable = true;
		this.ActiveMarkAnimation.Visible = false;
		// Modifiers are reset only when running, which mirrors the start check in the active
		// branch.
		if (this.ActiveMarkAnimation.ModifiersRunning)
		{
			this.ActiveMarkAnimation.ResetAllModifiers(true, false, true);
		}
		// After OnClickPirateMarkCb changes the cursor, this branch keeps the item disabled while
		// the player picks a system.
		if (this.cursorService.CurrentCursor is PirateMarkCursor)
		{
			this.PirateMarkItem.Enable = false;
			this.TargetSystemLabel.Visible = false;
			this.AnimatedTargetingSystemLabel.AgeTransform.Visible = true;
			this.PirateMarkItem.AgeTooltip.Content = Gui.Localize("%PirateMarkPanelTargetingSystemDescription");
			return;
		}
		this.PirateMarkItem.Enable = true;
		this.TargetSystemLabel.Visible = true;
		this.AnimatedTargetingSystemLabel.AgeTransform.Visible = false;
		this.PirateMarkItem.AgeTooltip.Content = Gui.Localize("%PirateMarkPanelTargetSystemDescription");
	}

	private void OnClickPirateMarkCb(GameObject sender = null)
	{
		this.cursorService.ChangeCursor(typeof(PirateMarkCursor), new object[0]);
	}

	private void OnShowLocationCb(GameObject sender = null)
	{
		// Uses the mark stored by the last Refresh; the button that raises this callback is
		// visible only in Refresh's active-mark branch.
		EntityActionContext_StarSystemNode entityActionContext_StarSystemNode = this.ActivePirateMark.Context as EntityActionContext_StarSystemNode;
		Gui.AssertNotNull(entityActionContext_StarSystemNode);
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(entityActionContext_StarSystemNode.StarSystemNode);
		Gui.PlaySound(4244732026u);
	}

	public void Unbind()
	{
		this.InspectedEmpire = null;
	}

	public override void Unload()
	{
		this.cursorService = null;
		base.Unload();
	}
}
