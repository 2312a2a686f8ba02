/*
 * Shows, next to a scanned game node, a polar table of the hacking programs that the player empire
 * started on that node and whose definition matches a given type, and opens or closes that table
 * as the pointer enters and leaves. Bind stores the node and type, rebuilds the items through
 * Refresh, then applies visibility at once without animation. The hover callbacks move a hover
 * counter and set a dirty flag, and Update turns that flag into one animated visibility change per
 * frame. Unbind releases every item and clears the stored state, so Refresh needs a new Bind
 * before it can run again.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using UnityEngine;

public class ScanNodeLabelHackingProgramPanel : GuiBehaviour
{
	/// <summary>
	/// When set, hovering enables only the item whose program GUID matches this one and simulates
	/// hover on its button; every other item is disabled until the pointer leaves.
	/// </summary>
	public HackingProgram FocusedProgram
	{
		get;
		set;
	}

	private GameNode GameNode
	{
		get;
		set;
	}

	private Type ProgramType
	{
		get;
		set;
	}

	/// <summary>
	/// Refresh must run before UpdateVisiblity, because UpdateVisiblity reads the
	/// AgeTransform.Visible flag that Refresh sets. The hover count is reset so that hover left
	/// over from an earlier binding does not keep the table open.
	/// </summary>
	public void Bind(GameNode gameNode, Type programType)
	{
		this.GameNode = gameNode;
		this.ProgramType = programType;
		this.hoverCount = 0;
		this.Refresh();
		this.UpdateVisiblity(true);
	}

	public void Unbind()
	{
		foreach (HackingProgramItem hackingProgramItem in this.ProgramsTable.GetChildren<HackingProgramItem>(true))
		{
			hackingProgramItem.Unbind();
		}
		this.GameNode = null;
		this.ProgramType = null;
		this.FocusedProgram = null;
	}

	public void Refresh()
	{
		this.filteredGuiPrograms.Clear();
		for (int i = 0; i < this.GameNode.HackingPrograms.Count; i++)
		{
			// StartAngles holds one angle per item count, so the list is capped at its length. For
			// example, with three angles and five matching programs only the first three programs
			// are kept.
			if (this.filteredGuiPrograms.Count >= this.StartAngles.Length)
			{
				break;
			}
			HackingProgram hackingProgram = this.GameNode.HackingPrograms[i];
			// Keeps only non-null programs whose initiator matches the player empire by Index and
			// whose definition type is ProgramType or a type derived from it.
			if (hackingProgram != null && hackingProgram.Initiator != null && hackingProgram.Initiator.Index == Gui.PlayerEmpire.Index && this.ProgramType.IsAssignableFrom(hackingProgram.Definition.GetType()))
			{
				this.filteredGuiPrograms.Add(new GuiHackingProgram(hackingProgram));
			}
		}
		if (this.filteredGuiPrograms.Count > 0)
		{
			base.AgeTransform.Visible = true;
			this.ProgramsTable.ReserveChildren(this.filteredGuiPrograms.Count, this.ProgramItemPrefab, "ProgramItem");
			this.ProgramsTable.RefreshChildrenIList<GuiHackingProgram>(this.filteredGuiPrograms, new AgeTransform.RefreshTableItem<GuiHackingProgram>(this.RefreshProgramItem));
			// The start angle is chosen by item count: with two programs StartAngles[1] is used.
			this.ProgramsTable.PolarStartAngle = this.StartAngles[this.filteredGuiPrograms.Count - 1];
			this.ProgramsTable.ArrangeChildren(false);
			return;
		}
		// With no matching program the whole panel is hidden, and UpdateVisiblity then closes the
		// items instantly.
		base.AgeTransform.Visible = false;
	}

	public void UpdateVisiblity(bool instant = false)
	{
		bool shouldShow;
		// A hidden panel forces the items closed with no animation, whatever the hover count is.
		if (!base.AgeTransform.Visible)
		{
			shouldShow = false;
			instant = true;
		}
		else
		{
			shouldShow = (this.hoverCount > 0);
		}
		// Nothing happens unless the state changed or an instant update is forced. lastVisibility
		// also passes the current state to newly bound items in RefreshProgramItem.
		if (shouldShow != this.lastVisibility || instant)
		{
			this.lastVisibility = shouldShow;
			this.ProgramsTable.Enable = shouldShow;
			int animatedItemCount = 0;
			foreach (HackingProgramItem hackingProgramItem in this.ProgramsTable.GetChildren<HackingProgramItem>(true))
			{
				hackingProgramItem.Animate(shouldShow, instant, this.noDelay);
				animatedItemCount++;
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.ProgramsTable.StrictVisibility = true;
	}

	/// <summary>
	/// Collects the hover changes of a frame into one visibility update. noDelay is cleared after
	/// that update, so it affects only the first animation after a hover.
	/// </summary>
	protected virtual void Update()
	{
		if (this.dirtyVisibility)
		{
			this.dirtyVisibility = false;
			this.UpdateVisiblity(false);
			this.noDelay = false;
		}
	}

	/// <summary>
	/// Per-row callback for RefreshChildrenIList; a row without a HackingProgramItem component is
	/// left unbound.
	/// </summary>
	private void RefreshProgramItem(AgeTransform tableItem, GuiHackingProgram guiProgram, int index)
	{
		HackingProgramItem component = tableItem.GetComponent<HackingProgramItem>();
		if (component != null)
		{
			component.Bind(guiProgram, base.gameObject, this.lastVisibility, index);
		}
	}

	private void OnMouseEnterCb(GameObject obj = null)
	{
		// The count is capped at 2 plus the number of programs, for example 5 with three programs;
		// leaving clamps it at 0, so unmatched enter and leave events stay within that range.
		this.hoverCount = Mathf.Min(this.hoverCount + 1, 2 + this.filteredGuiPrograms.Count);
		this.dirtyVisibility = true;
		this.IconGroupHoverArea.SimulateHover(true);
		foreach (HackingProgramItem hackingProgramItem in this.ProgramsTable.GetChildren<HackingProgramItem>(true))
		{
			if (this.FocusedProgram != null && hackingProgramItem.GuiProgram.Program.GUID == this.FocusedProgram.GUID)
			{
				hackingProgramItem.Button.SimulateHover(true);
			}
			hackingProgramItem.AgeTransform.Enable = (this.FocusedProgram == null || hackingProgramItem.GuiProgram.Program.GUID == this.FocusedProgram.GUID);
		}
		// Hover that comes from an allocated processing-power cell makes the next Animate call run
		// with noDelay.
		if (obj != null && obj.GetComponent<AllocatedProcessingPowerCell>() != null)
		{
			this.noDelay = true;
		}
		if (obj != null)
		{
			HackingProgramItem component = obj.GetComponent<HackingProgramItem>();
			if (component != null)
			{
				// Hovering a program item highlights its cell in the hacking banner of the scan
				// overlay window; the leave callback removes that highlight.
				ScanOverlayWindow window = ((IGuiService)Gui.GuiService).GetWindow<ScanOverlayWindow>(true);
				window.HackingBanner.HighlightCell(component.GuiProgram.Program, true);
			}
		}
	}

	private void OnMouseLeaveCb(GameObject obj = null)
	{
		this.hoverCount = Mathf.Max(this.hoverCount - 1, 0);
		this.dirtyVisibility = true;
		// The icon group keeps its simulated hover while any hover is still counted.
		this.IconGroupHoverArea.SimulateHover(this.hoverCount > 0);
		foreach (HackingProgramItem hackingProgramItem in this.ProgramsTable.GetChildren<HackingProgramItem>(true))
		{
			hackingProgramItem.AgeTransform.Enable = true;
			hackingProgramItem.Button.SimulateHover(false);
		}
		this.noDelay = false;
		if (obj != null)
		{
			HackingProgramItem component = obj.GetComponent<HackingProgramItem>();
			if (component != null)
			{
				ScanOverlayWindow window = ((IGuiService)Gui.GuiService).GetWindow<ScanOverlayWindow>(true);
				window.HackingBanner.HighlightCell(component.GuiProgram.Program, false);
			}
		}
	}

	public AgeControlHoverArea IconGroupHoverArea;

	public AgeControlHoverArea FirstRowTableHoverArea;

	public Transform ProgramItemPrefab;

	public AgeTransform ProgramsTable;

	public float[] StartAngles;

	/// <summary>
	/// Number of hover enters not yet matched by a leave; the table is shown while it is above
	/// zero.
	/// </summary>
	private int hoverCount;

	private bool lastVisibility;

	private bool dirtyVisibility;

	private bool noDelay;

	private List<GuiHackingProgram> filteredGuiPrograms = new List<GuiHackingProgram>();
}
