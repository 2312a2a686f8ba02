/*
 * Binds a text table cell to the hangar of a colonized star system and redraws the cell whenever
 * that hangar's composition changes. Bind finds the hangar through the owning empire's
 * DepartmentOfDefense and stores it through the Hangar setter, which moves the event subscription.
 * Unbind clears the hangar so the cell stops listening before it is reused.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiTableCellSystemHangar : GuiTableCellText
{
	public AgeControlButton SelectionButton;
	private GuiColonizedStarSystem guiColonizedStarSystem;
	private Hangar privateHangar;
	/// <summary>
	/// The setter detaches from the previous hangar before attaching to the new one, so a rebind
	/// never leaves two subscriptions. Assigning null only detaches.
	/// </summary>
	public Hangar Hangar
	{
		get { return this.privateHangar; }
		private set
		{
			if (this.privateHangar != null)
			{
				this.privateHangar.CompositionChanged -= Hangar_CompositionChanged;
			}
			this.privateHangar = value;
			if (this.privateHangar != null)
			{
				this.privateHangar.CompositionChanged += Hangar_CompositionChanged;
			}
		}
	}
	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		// Get guiColonizedStarSystem
		this.guiColonizedStarSystem = this.data as GuiColonizedStarSystem;
		// If data is not a GuiColonizedStarSystem, the method returns early and leaves Hangar and
		// the selection button as they were.
		if (this.guiColonizedStarSystem == null)
		{
			Gui.LogWarning("Trying to bind a GuiTableCellSystemHangar without a ColonizedStarSystem.");
			return;
		}

		// Get Hangar
		DepartmentOfDefense departmentOfDefense = this.guiColonizedStarSystem.ColonizedStarSystem.Empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			Gui.LogError("MIssing DepartmentOfDefense on empire '{0}'.", this.guiColonizedStarSystem.ColonizedStarSystem.Empire);
		}
		this.Hangar = departmentOfDefense.GetHangar<ColonizedStarSystem>(this.guiColonizedStarSystem.ColonizedStarSystem);
		
		this.SelectionButton.Visible = interactive;
	}
	public override void Unbind()
	{
		this.Hangar = null;
		this.guiColonizedStarSystem = null;
		base.Unbind();
	}
	/// <summary>
	/// Every composition change triggers a full Refresh, whether or not the cell is shown.
	/// </summary>
	private void Hangar_CompositionChanged(object sender, System.EventArgs e)
	{
		this.Refresh();
	}
}
