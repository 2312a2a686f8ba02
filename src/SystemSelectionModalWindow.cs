using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets the player pick one of the empire's star systems for a purpose (hero assignation, fleet
/// creation, spawn point...): the caller says which systems are valid and what to do with the
/// chosen one.
/// </summary>
public class SystemSelectionModalWindow : GuiModalWindow
{
	public AgeTransform SystemSelectionLinesTable;

	public Transform SystemSelectionLinePrefab;

	public delegate bool ValidityCheck(ColonizedStarSystem starSystem, out string failureDescription);

	public event Action OnCanceled;

	public Action<ColonizedStarSystem> SelectDelegate { get; set; }

	public ValidityCheck ValidDelegate { get; set; }

	/// <summary>
	/// Names what the selection is for; the window's title and help are looked up from it.
	/// </summary>
	public string Purpose { get; set; }

	/// <summary>
	/// True when the system may be chosen; the reason it may not otherwise.
	/// </summary>
	public bool IsValid(ColonizedStarSystem starSystem, out string failureDescription)
	{
		failureDescription = string.Empty;
		return starSystem != null && (this.ValidDelegate == null || this.ValidDelegate(starSystem, out failureDescription));
	}

	public void Select(ColonizedStarSystem starSystem)
	{
		string failureDescription;
		if (!this.IsValid(starSystem, out failureDescription))
		{
			return;
		}

		if (this.SelectDelegate != null)
		{
			this.SelectDelegate(starSystem);
		}

		Gui.GuiService.HideWindow(this, false, true);
	}

	public void Cancel()
	{
		if (this.OnCanceled != null)
		{
			this.OnCanceled();
		}

		Gui.GuiService.HideWindow(this, false, true);
	}

	// The player's colonized systems: an invalid system's line is disabled and tells why.
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		List<ColonizedStarSystem> starSystems = new List<ColonizedStarSystem>(Gui.PlayerEmpire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems);
		this.SystemSelectionLinesTable.ReserveChildren(starSystems.Count, this.SystemSelectionLinePrefab, "SystemSelectionLine");
		this.SystemSelectionLinesTable.RefreshChildrenIList<ColonizedStarSystem>(starSystems, this.BindSystemSelectionLine);
	}

	private void BindSystemSelectionLine(AgeTransform tableItem, ColonizedStarSystem starSystem, int index)
	{
		string failureDescription;
		bool valid = this.IsValid(starSystem, out failureDescription);
		tableItem.GetComponent<SystemSelectionLine>().Bind(starSystem, valid, failureDescription);
	}

	private void OnSystemSelectionLineCb(GameObject obj)
	{
		this.Select(obj.GetComponent<SystemSelectionLine>().ColonizedStarSystem);
	}
}
