/*
 * Shows a colonized system's happiness icon, value, status title and tooltip in a table cell. Bind
 * stores the system through a setter that subscribes to its Refreshed event. Refresh chooses the
 * happiness source and fills the widgets, and the event handler re-runs Refresh only while the
 * cell is shown. If the empire can use honor, the empire itself supplies the value and the
 * obedience icon is used; otherwise the system supplies the value and the happiness icon is used.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiTableCellSystemHappiness : GuiTableCell
{
	public AgePrimitiveImage HappinessIcon;
	public AgePrimitiveLabel HappinessValueLabel;
	public AgePrimitiveLabel HappinessStatusLabel;
	public AgeTooltip HappinessTooltip;

	private GuiColonizedStarSystem privateGuiColonizedStarSystem;
	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get { return this.privateGuiColonizedStarSystem; }
		// Moves the Refreshed subscription from the old system to the new one. Assigning null only
		// detaches.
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
	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);
		// The system is bound only when the base Bind left a non-null column property. Otherwise
		// GuiColonizedStarSystem stays unset and Refresh draws nothing beyond the base.
		if (this.property != null)
		{
			this.GuiColonizedStarSystem = (data as GuiColonizedStarSystem);
		}
	}
	public override void Refresh()
	{
		base.Refresh();
		if (this.GuiColonizedStarSystem != null)
		{
			IHappinessProvider happinessProvider = null;
			GuiHappiness guiHappiness = null;
			ExtendedGuiElement extendedGuiElement;
			if (this.GuiColonizedStarSystem.Empire.CanUseHonor)
			{
				happinessProvider = (this.GuiColonizedStarSystem.ColonizedStarSystem.Empire as IHappinessProvider);
				guiHappiness = GuiHappiness.Create<MajorEmpire>(this.GuiColonizedStarSystem.ColonizedStarSystem.Empire as MajorEmpire);
				extendedGuiElement = Gui.GetExtendedGuiElement(SimulationProperties.Empire.Obedience);
			}
			else
			{
				happinessProvider = this.GuiColonizedStarSystem.ColonizedStarSystem;
				guiHappiness = GuiHappiness.Create<ColonizedStarSystem>(this.GuiColonizedStarSystem.ColonizedStarSystem);
				extendedGuiElement = Gui.GetExtendedGuiElement(SimulationProperties.Empire.Happiness);
			}
			this.HappinessIcon.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
			this.HappinessIcon.TintColor = extendedGuiElement.Color;
			// This second element is looked up by the current status name and supplies both the
			// value label's tint and the status title.
			ExtendedGuiElement extendedGuiElement2 = Gui.GetExtendedGuiElement(happinessProvider.CurrentHappinessStatus.Name);
			// HappinessValue is scaled by 0.01 before formatting, so a value of 75 becomes 0.75.
			float value = happinessProvider.HappinessValue * 0.01f;
			this.HappinessValueLabel.Text = value.ToString(0, true, false);
			this.HappinessValueLabel.TintColor = extendedGuiElement2.Color;
			this.HappinessStatusLabel.Text = extendedGuiElement2.Title;
			// The tooltip class, content tag and target all come from the GuiHappiness wrapper,
			// which is built for the same source as the displayed value.
			this.HappinessTooltip.Class = guiHappiness.TooltipClass;
			this.HappinessTooltip.Content = guiHappiness.HappinessTag;
			this.HappinessTooltip.Target = guiHappiness;
		}
	}
	public override void Unbind()
	{
		this.GuiColonizedStarSystem = null;
		base.Unbind();
	}
	/// <summary>
	/// Hidden cells are skipped here, so they are not redrawn until something else calls Refresh.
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
