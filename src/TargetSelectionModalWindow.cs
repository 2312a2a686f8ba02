/*
 * Shows a list of garrison targets for one orbit and reports the player's choice through events.
 * ShowTargets fills the private list and binds one table line per target, each wrapping its
 * garrison in a new GuiGarrison. A line callback maps the clicked line back to its entry by
 * garrison, then SelectTarget or Cancel raises its event and hides the window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets the player pick which garrison of an orbit to attack: a TargetFleetLine a target.
/// </summary>
public class TargetSelectionModalWindow : GuiModalWindow
{
	public AgeTransform TargetFleetLinesTable;

	public Transform TargetFleetLinePrefab;

	private readonly List<EntityActionContext_Garrison> targets = new List<EntityActionContext_Garrison>();

	public event Action<EntityActionContext_Garrison> TargetSelected;

	public event Action SelectionCanceled;

	public GameNode Orbit { get; private set; }

	public IList<EntityActionContext_Garrison> Targets
	{
		get
		{
			return this.targets;
		}
	}

	public void ShowTargets(IEnumerable<EntityActionContext_Garrison> targets, GameNode orbit)
	{
		this.targets.Clear();
		this.targets.AddRange(targets);
		this.Orbit = orbit;
		this.TargetFleetLinesTable.ReserveChildren(this.targets.Count, this.TargetFleetLinePrefab, "TargetFleetLine");
		this.TargetFleetLinesTable.RefreshChildrenIList<EntityActionContext_Garrison>(this.targets, (tableItem, target, index) => tableItem.GetComponent<TargetFleetLine>().Bind(new GuiGarrison(target.Garrison)));
		Gui.GuiService.ShowWindow(this, false);
	}

	public void SelectTarget(EntityActionContext_Garrison target)
	{
		// Handlers run while the window is still shown, since it is hidden only afterwards.
		if (this.TargetSelected != null)
		{
			this.TargetSelected(target);
		}

		Gui.GuiService.HideWindow(this, false, true);
	}

	private void OnTargetFleetLineCb(GameObject obj)
	{
		TargetFleetLine line = obj.GetComponent<TargetFleetLine>();
		// When no entry's garrison matches the line's, Find yields null and that null is passed on
		// as the selection.
		this.SelectTarget(this.targets.Find(target => target.Garrison == line.GuiGarrison.Garrison));
	}

	public void Cancel()
	{
		if (this.SelectionCanceled != null)
		{
			this.SelectionCanceled();
		}

		Gui.GuiService.HideWindow(this, false, true);
	}
}
