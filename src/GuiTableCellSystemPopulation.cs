/*
 * Shows a colonized system's population, the direction and timing of its next population change,
 * and siege and spaceport indicators in a table cell. Bind stores the system through a setter that
 * moves a Refreshed subscription. Refresh rebuilds everything from a new GuiSystemGrowth each
 * time. The spaceport, transit and siege icons are hidden first and shown again only when their
 * condition holds, so a redraw never leaves a stale indicator.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

using UnityEngine;

public class GuiTableCellSystemPopulation : GuiTableCell
{
	public AgePrimitiveLabel PopulationValue;
	public AgeTransform GrowthPositiveGroup;
	public AgeTransform GrowthNegativeGroup;
	public AgeTransform GrowthStableGroup;
	public AgePrimitiveLabel TurnsValue;
	public AgePrimitiveImage NextPopulationIcon;

	public AgeTransform SpaceportIcon;
	public AgeTransform SpaceportTransitIcon;
	public AgeTransform SiegeIcon;

	public AgeControlButton SelectionButton;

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
	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		// Refresh reads the population through the column property, so the system is bound only
		// when the base Bind produced one.
		if (this.property != null)
		{
			this.GuiColonizedStarSystem = (data as GuiColonizedStarSystem);
		}

		this.SelectionButton.Visible = interactive;
	}
	public override void Refresh()
	{
		base.Refresh();

		// Icons
		this.SpaceportIcon.Visible = false;
		this.SpaceportTransitIcon.Visible = false;

		this.SiegeIcon.Visible = false;

		if (this.GuiColonizedStarSystem != null)
		{
			// The column property is read from the bound data and cast to float, so this cell
			// expects a float-valued column.
			float population = (float)this.property.GetValue(this.data, null);
			this.PopulationValue.Text = population.ToString();

			GuiSystemGrowth guiSystemGrowth = new GuiSystemGrowth(this.GuiColonizedStarSystem.ColonizedStarSystem);
			PopulationChange nextChange = guiSystemGrowth.NextChange;
			// For each of Gain, Loss and None, exactly one growth group is left visible. The None
			// case also hides the turn count and the next-population icon.
			switch (nextChange)
			{
				case PopulationChange.Gain:
					this.GrowthPositiveGroup.Visible = true;
					this.GrowthNegativeGroup.Visible = false;
					this.GrowthStableGroup.Visible = false;
					break;
				case PopulationChange.Loss:
					this.GrowthPositiveGroup.Visible = false;
					this.GrowthNegativeGroup.Visible = true;
					this.GrowthStableGroup.Visible = false;
					break;
				case PopulationChange.None:
					this.GrowthPositiveGroup.Visible = false;
					this.GrowthNegativeGroup.Visible = false;
					this.GrowthStableGroup.Visible = true;

					this.TurnsValue.Visible = false;
					this.NextPopulationIcon.Visible = false;
					break;
			}

			if (nextChange != PopulationChange.None)
			{
				Population nextChangingPopulation = guiSystemGrowth.NextChangingPopulation;
				int turnsBeforeChange = guiSystemGrowth.TurnsBeforeChange;
				this.TurnsValue.Visible = true;
				// Counts above 99 are capped in the text: 120 turns shows "99+" and 7 shows "7",
				// each followed by the "[turn]" tag.
				this.TurnsValue.Text = ((turnsBeforeChange <= 99) ? turnsBeforeChange.ToString() : "99+") + "[turn]";
				this.NextPopulationIcon.Visible = true;
				DepartmentOfTheInterior agency = this.GuiColonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
				Gui.AssertNotNull(agency);
				// The empire-wide population for the changing population's affinity is fetched so
				// that the GuiPopulation wrapper can supply the icon and title.
				PopulationEmpire populationEmpire = agency.GetPopulationByAffinity(nextChangingPopulation.Affinity) as PopulationEmpire;
				Gui.AssertNotNull(populationEmpire);
				GuiPopulation guiPopulation = new GuiPopulation(nextChangingPopulation, populationEmpire, this.GuiColonizedStarSystem.Empire);
				this.NextPopulationIcon.Image = guiPopulation.GetImage(Gui.ImageSize.Small);
				string message = string.Empty;
				// Gain and Loss use different localization keys, and both are formatted with the
				// population's title.
				if (nextChange == PopulationChange.Gain)
				{
					message = "%StarSystemSideNextPopulationGainDescription";
				}
				else
				{
					message = "%StarSystemSideNextPopulationLossDescription";
				}
				this.NextPopulationIcon.AgeTransform.AgeTooltip.Content = Gui.Localize(message, guiPopulation.Title);						
			}				
			this.SiegeIcon.Visible = this.GuiColonizedStarSystem.ColonizedStarSystem.IsUnderSiege;

			Spaceport spaceport = this.GuiColonizedStarSystem.ColonizedStarSystem.Spaceport;
			// The spaceport icon appears only for a non-null spaceport that reports itself
			// available.
			if (spaceport != null && spaceport.IsAvailable())
			{
				this.SpaceportIcon.Visible = true;

				// The transit icon appears only when the spaceport holds population and the system
				// is not under siege. Otherwise it stays hidden because of the reset at the top.
				if (spaceport.PopulationCount > 0 && !this.GuiColonizedStarSystem.ColonizedStarSystem.IsUnderSiege)
				{
					StaticString staticString;
					this.SpaceportTransitIcon.Visible = true;
					// The icon is enabled with a destination tooltip only when an automated ship
					// can be created and a destination exists. Otherwise it is disabled, and
					// FormatFailure builds the tooltip from the reason string returned by
					// CanCreateAutomatedShip.
					if (spaceport.CanCreateAutomatedShip(out staticString) && spaceport.CurrentDestination != null)
					{
						this.SpaceportTransitIcon.Enable = true;
						this.SpaceportTransitIcon.AgeTooltip.Content = Gui.Localize("%SystemListTablePopulationSpaceportTransitDescription", Gui.HighlightText(spaceport.PopulationCount.ToString()), Gui.HighlightText(spaceport.CurrentDestination.LocalizedName));
					}
					else
					{
						this.SpaceportTransitIcon.Enable = false;
						this.SpaceportTransitIcon.AgeTooltip.Content = Gui.FormatFailure(Gui.Localize("%SystemListTablePopulationSpaceportTransitFailureDescription", Gui.HighlightText(spaceport.PopulationCount.ToString())), staticString, null, null, null, Gui.Rounding.None);
					}						
				}
			}
		}
	}
	public override void Unbind()
	{
		this.GuiColonizedStarSystem = null;
		base.Unbind();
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
