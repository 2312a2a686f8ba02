using System.Collections.ObjectModel;

/// <summary>
/// Lets the player pick one fleet, among RestrictedFleets when set: the caller says which fleets
/// are valid and what to do with the chosen one. Hero is the hero being assigned, if any.
/// </summary>
public class FleetSelectionModalWindow : GuiModalWindow
{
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
}
