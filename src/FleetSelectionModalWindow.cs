using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

/// <summary>
/// Lets the player pick one fleet, among RestrictedFleets when set: the caller says which fleets
/// are valid and what to do with the chosen one. Hero is the hero being assigned, if any.
/// </summary>
public class FleetSelectionModalWindow : GuiModalWindow
{
	public AgeTransform TargetFleetLinesTable;

	public Transform TargetFleetLinePrefab;

	private readonly List<Fleet> fleets = new List<Fleet>();

	public delegate void SelectionDelegate(Fleet fleet);

	public delegate bool ValidityTestDelegate(Fleet fleet, out FailureInfo failureInfo);

	public FleetSelectionModalWindow.SelectionDelegate Select { get; set; }

	public FleetSelectionModalWindow.ValidityTestDelegate CheckValidity { get; set; }

	public ReadOnlyCollection<Fleet> RestrictedFleets { get; set; }

	public Hero Hero { get; set; }

	public bool IsValid(Fleet fleet, out FailureInfo failureInfo)
	{
		failureInfo = null;
		if (fleet == null || (this.RestrictedFleets != null && !this.RestrictedFleets.Contains(fleet)))
		{
			return false;
		}
		return this.CheckValidity == null || this.CheckValidity(fleet, out failureInfo);
	}

	public void SelectFleet(Fleet fleet)
	{
		FailureInfo failureInfo;
		if (!this.IsValid(fleet, out failureInfo))
		{
			return;
		}
		if (this.Select != null)
		{
			this.Select(fleet);
		}
		this.Close();
	}

	public void Close()
	{
		this.Select = null;
		this.CheckValidity = null;
		this.RestrictedFleets = null;
		this.Hero = null;
		Gui.GuiService.HideWindow(this, false, true);
	}

	// The player's fleets, or the restricted ones: an invalid fleet's line is disabled and tells why.
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.fleets.Clear();
		this.fleets.AddRange(this.RestrictedFleets ?? Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets);
		this.TargetFleetLinesTable.ReserveChildren(this.fleets.Count, this.TargetFleetLinePrefab, "TargetFleetLine");
		this.TargetFleetLinesTable.RefreshChildrenIList<Fleet>(this.fleets, this.BindFleetLine);
	}

	private void BindFleetLine(AgeTransform tableItem, Fleet fleet, int index)
	{
		TargetFleetLine line = tableItem.GetComponent<TargetFleetLine>();
		line.Bind(new GuiGarrison(fleet));
		FailureInfo failureInfo;
		tableItem.Enable = this.IsValid(fleet, out failureInfo);
		if (!tableItem.Enable && line.Tooltip != null)
		{
			line.Tooltip.Content = Gui.FormatFailureInfo(fleet.LocalizedName, failureInfo, Gui.Rounding.None);
		}
	}

	private void OnTargetFleetLineCb(GameObject obj)
	{
		this.SelectFleet(obj.GetComponent<TargetFleetLine>().GuiGarrison.Garrison as Fleet);
	}
}
