using System.Collections.Generic;

/// <summary>
/// The fleets screen's list of fleet lines, which ships dragged from the ships panel can be
/// dropped on.
/// </summary>
public class FleetsManagementPanel : GuiPanel
{
	public AgeControlScrollView FleetLinesScrollView;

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
	/// The garrison under the cursor when ships are dropped, or null for none.
	/// </summary>
	public Garrison GetDragDestinationGarrison()
	{
		return this.HoveredGarrison;
	}
}
