/*
 * Shows a colonized system's resource banner in a table cell and sorts rows by the summed net
 * value of the banner's resources. Refresh shows, rebinds and redraws the banner every time it
 * runs. Unbind drops the Refreshed subscription, then unbinds and hides the banner. SetComparable
 * builds a GuiLocatedResource for each resource whose type the banner lists, lets the banner
 * filter them, and adds up their cached net values.
 */
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class GuiTableCellSystemResources : GuiTableCell
{
	public ResourcesPanel ResourcesBanner;

	private GuiColonizedStarSystem privateGuiColonizedStarSystem;
	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get { return this.privateGuiColonizedStarSystem; }
		private set
		{
			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
			}
			this.privateGuiColonizedStarSystem = value;
			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
			}
		}
	}
	/// <summary>
	/// Scratch lists reused by SetComparable. The filtered list is replaced by the banner's result
	/// on each call.
	/// </summary>
	List<GuiLocatedResource> guiLocatedResources = new List<GuiLocatedResource>();
	List<GuiLocatedResource> filteredGuiLocatedResources = new List<GuiLocatedResource>();
	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);
		if (this.property != null)
		{
			this.GuiColonizedStarSystem = (data as GuiColonizedStarSystem);
		}
	}
	public override void Unbind()
	{
		this.GuiColonizedStarSystem = null;
		this.ResourcesBanner.Unbind();
		this.ResourcesBanner.Hide(true);
		base.Unbind();
	}
	public override void Refresh()
	{
		base.Refresh();
		if (this.GuiColonizedStarSystem != null)
		{
			this.ResourcesBanner.Show();
			this.ResourcesBanner.Bind(this.GuiColonizedStarSystem.ColonizedStarSystem, this.GuiColonizedStarSystem.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>());
			this.ResourcesBanner.RefreshNow();
			
			// Reposition the ResourcesBanner
			this.ResourcesBanner.AgeTransform.PixelOffsetTop = -0.5f * this.ResourcesBanner.AgeTransform.Height;
		}
	}
	public override void SetComparable(object data)
	{
		GuiColonizedStarSystem colony = data as GuiColonizedStarSystem;

		this.guiLocatedResources.Clear();
		// Data that is not a GuiColonizedStarSystem sorts as 0.
		float value = 0f;

		if (colony != null)
		{
			for (int i = 0; i < Gui.GuiWrapperProviderService.GuiResources.Count; i++)
			{
				// Only resources whose type appears in the banner's ResourceTypes are collected.
				bool needToAdd = this.ResourcesBanner.ResourceTypes.Contains(Gui.GuiWrapperProviderService.GuiResources[i].ResourceType);
				if (needToAdd)
				{
					this.guiLocatedResources.Add(new GuiLocatedResource(Gui.GuiWrapperProviderService.GuiResources[i].Name, colony.ColonizedStarSystem, colony.ColonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>()));
				}
			}

			this.filteredGuiLocatedResources.Clear();
			this.filteredGuiLocatedResources = this.ResourcesBanner.GetFilteredResources(this.guiLocatedResources);
			foreach (GuiLocatedResource guiLocatedResource in this.filteredGuiLocatedResources)
			{
				value += guiLocatedResource.GetNetValueFromCache();
			}
		}
		this.Comparable = value;
	}
	/// <summary>
	/// Redraws are skipped while the cell is hidden.
	/// </summary>
	private void ColonizedStarSystem_Refreshed(object sender)
	{
		if (!this.Shown)
		{
			return;
		}
		this.Refresh();
	}
}
