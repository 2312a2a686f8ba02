using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The fleets screen's list of fleet lines, a FleetLine a listed garrison, which ships dragged
/// from the ships panel can be dropped on.
/// </summary>
public class FleetsManagementPanel : GuiPanel
{
	public AgeControlScrollView FleetLinesScrollView;

	public AgeTransform FleetLinesTable;

	public Transform FleetLinePrefab;

	public List<Ship> DraggedShips { get; private set; }

	public Hero DraggedHero { get; private set; }

	public Garrison HoveredGarrison { get; set; }

	public void OnShipsDragStarted(List<Ship> ships, Hero hero)
	{
		this.DraggedShips = ships;
		this.DraggedHero = hero;
	}

	public void OnShipsDragCompleted()
	{
		this.DraggedShips = null;
		this.DraggedHero = null;
		this.HoveredGarrison = null;
	}

	/// <summary>
	/// The garrison of the line under the cursor when ships are dropped, or null for none.
	/// </summary>
	public Garrison GetDragDestinationGarrison()
	{
		this.HoveredGarrison = null;
		foreach (FleetLine line in this.FleetLinesTable.GetChildren<FleetLine>(false))
		{
			if (line.GuiGarrison != null && line.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor))
			{
				this.HoveredGarrison = line.GuiGarrison.Garrison;
			}
		}

		return this.HoveredGarrison;
	}

	protected override void Refresh()
	{
		base.Refresh();
		FleetsScreen screen = base.GetComponentInParent<FleetsScreen>();
		List<Garrison> garrisons = screen.Garrisons.FindAll(garrison => !(garrison is Fleet) || !((Fleet)garrison).IsDestroyed);
		this.UnbindLines();
		this.FleetLinesTable.ReserveChildren(garrisons.Count, this.FleetLinePrefab, "FleetLine");
		this.FleetLinesTable.RefreshChildrenIList<Garrison>(garrisons, (tableItem, garrison, index) =>
		{
			FleetLine line = tableItem.GetComponent<FleetLine>();
			line.Bind(garrison, base.gameObject, false);
			line.SelectionToggle.State = screen.SelectedGarrisons.Contains(garrison);
		});
		this.FleetLinesTable.ArrangeChildren(false);
	}

	protected override void OnBeginHide(bool instant)
	{
		this.UnbindLines();
		base.OnBeginHide(instant);
	}

	private void UnbindLines()
	{
		foreach (FleetLine line in this.FleetLinesTable.GetChildren<FleetLine>(true))
		{
			if (line.GuiGarrison != null)
			{
				line.Unbind(false);
			}
		}
	}

	/// <summary>
	/// A line's click selects its garrison alone, or adds it to the selection (removes it) with Ctrl.
	/// </summary>
	private void OnToggleFleetLine(FleetLine line)
	{
		FleetsScreen screen = base.GetComponentInParent<FleetsScreen>();
		Garrison garrison = line.GuiGarrison.Garrison;
		if (Input.IsControlKeyDown())
		{
			if (screen.SelectedGarrisons.Contains(garrison))
			{
				screen.UnselectGarrison(garrison);
			}
			else
			{
				screen.SelectGarrison(garrison);
			}
		}
		else
		{
			screen.SelectGarrisonRadioMode(garrison);
		}
	}
}
