/*
 * Shows the first pending construction of a colonized system and its estimated turns in a table
 * cell, or a label saying why nothing is shown. The GuiColonizedStarSystem setter ties two
 * subscriptions to the bound system: its Refreshed event, and the CollectionChanged event of the
 * construction queue taken from the empire's DepartmentOfIndustry. Both events lead to Refresh.
 * Refresh picks one of three layouts: outpost or ghost systems, an empty queue, or the head of the
 * queue with its remaining turns.
 */
using System.Collections.Generic;
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiTableCellSystemQueue : GuiTableCell
{
	public AgePrimitiveImage ConstructionImage;
	public AgePrimitiveLabel ConstructionTitle;
	public AgePrimitiveImage TurnsIcon;
	public AgePrimitiveLabel TurnsValue;
	public AgePrimitiveLabel NoConstructionLabel;
	public AgeControlButton SelectionButton;

	private GuiColonizedStarSystem privateGuiColonizedStarSystem;
	/// <summary>
	/// This field is set and cleared only inside the GuiColonizedStarSystem setter, so it always
	/// belongs to the currently bound system.
	/// </summary>
	private ConstructionQueue privateConstructionQueue;
	public GuiColonizedStarSystem GuiColonizedStarSystem
	{
		get { return this.privateGuiColonizedStarSystem; }
		private set
		{
			// The queue is unsubscribed before the system field changes, while the old queue
			// reference is still held.
			if (this.privateGuiColonizedStarSystem != null)
			{
				if (this.privateConstructionQueue != null)
				{
					this.privateConstructionQueue.CollectionChanged -= this.ConstructionQueue_CollectionChanged;
					this.privateConstructionQueue = null;
				}
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed -= new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
			}
			this.privateGuiColonizedStarSystem = value;
			if (this.privateGuiColonizedStarSystem != null)
			{
				this.privateGuiColonizedStarSystem.ColonizedStarSystem.Refreshed += new SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.ColonizedStarSystem_Refreshed);
				ColonizedStarSystem colonizedStarSystem = this.privateGuiColonizedStarSystem.ColonizedStarSystem;
				// The queue is fetched once per bind, and Refresh uses this stored reference
				// instead of looking it up again.
				this.privateConstructionQueue = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>().GetConstructionQueue(colonizedStarSystem);
				this.privateConstructionQueue.CollectionChanged += this.ConstructionQueue_CollectionChanged;
			}
		}
	}
	/// <summary>
	/// A reused buffer passed to GetRemainingTurns and cleared before each call.
	/// </summary>
	private List<IStock> stocks = new List<IStock>();
	public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		base.Bind(columnInfo, data, false);

		if (this.property != null)
		{
			this.GuiColonizedStarSystem = (data as GuiColonizedStarSystem);
		}

		this.SelectionButton.Visible = interactive;
	}
	public override void Refresh()
	{
		base.Refresh();
		// Refresh draws nothing until both the system and its queue are set.
		if (this.GuiColonizedStarSystem != null && this.privateConstructionQueue != null)
		{
			if (this.GuiColonizedStarSystem.ColonizedStarSystem.State == StarSystemState.Outpost
				|| this.GuiColonizedStarSystem.ColonizedStarSystem.State == StarSystemState.Ghost)
			{
				this.ConstructionImage.Visible = false;
				this.ConstructionTitle.Visible = false;
				this.TurnsIcon.Visible = false;
				this.TurnsValue.Visible = false;

				// Selection is disabled for outposts and ghosts but stays enabled for a colony
				// with an empty queue.
				this.SelectionButton.Enable = false;

				this.NoConstructionLabel.Visible = true;
				// The state name becomes part of the localization key, so an outpost reads
				// "%SystemListTableConstructionOutpostTitle".
				this.NoConstructionLabel.Text = string.Format("%SystemListTableConstruction{0}Title", this.GuiColonizedStarSystem.ColonizedStarSystem.State);
				this.NoConstructionLabel.AgeTransform.AgeTooltip.Content = string.Format("%SystemListTableConstruction{0}Description", this.GuiColonizedStarSystem.ColonizedStarSystem.State);
			}
			else
			{
				if (this.privateConstructionQueue.PendingConstructions.Count == 0)
				{								
					this.ConstructionImage.Visible = false;
					this.ConstructionTitle.Visible = false;
					this.TurnsIcon.Visible = false;
					this.TurnsValue.Visible = false;
					this.SelectionButton.Enable = true;

					this.NoConstructionLabel.Visible = true;
					this.NoConstructionLabel.Text = "%SystemListTableConstructionNoneTitle";
					this.NoConstructionLabel.AgeTransform.AgeTooltip.Content = "%SystemListTableConstructionNoneDescription";
				}
				else
				{
					// Enable controls
					this.ConstructionImage.Visible = true;
					this.ConstructionTitle.Visible = true;
					this.TurnsIcon.Visible = true;
					this.TurnsValue.Visible = true;
					this.SelectionButton.Enable = true;

					this.NoConstructionLabel.Visible = false;

					// Update Construction icon and title
					Construction construction = this.privateConstructionQueue.PendingConstructions[0];
					IGuiConstructible construct = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(construction.ConstructibleElement);

					this.ConstructionTitle.Text = construct.Title;
					this.ConstructionImage.Image = construct.GetImage(Gui.ImageSize.Small);
					this.ConstructionImage.AgeTransform.AgeTooltip.Class = construct.TooltipClass;
					this.ConstructionImage.AgeTransform.AgeTooltip.Target = construct;
					this.ConstructionImage.AgeTransform.AgeTooltip.Context = this.GuiColonizedStarSystem.ColonizedStarSystem;
					
					// Get pending construction turns cost
					int turns;
					float costPerTurn, remainingCost;
					bool isFixedCost;
					int totalPendingTurns = 0;
					this.stocks.Clear();
					// Returns the turn count, remaining cost, cost per turn and fixed-cost flag
					// for this one construction. Only turns and costPerTurn are used below.
					DepartmentOfTheTreasury.GetRemainingTurns(this.GuiColonizedStarSystem.ColonizedStarSystem.Empire, construction.ConstructionContext, construction.ConstructibleElement, construction.ConstructibleElement, construction, this.stocks, out turns, out remainingCost, out costPerTurn, out isFixedCost, ConstructionFlags.PrerequisiteAsArray);

					// A negative cost per turn leaves totalPendingTurns at 0, which the Max below
					// then shows as 1.
					if (costPerTurn >= 0f && turns != int.MaxValue)
					{
						totalPendingTurns += turns;
					}

					//pending turns cost
					if (turns == int.MaxValue)
					{
						this.TurnsValue.Text = ConstructionLine.FormatNumberOfTurns(turns);
					}
					else
					{
						int displayedTurns = Mathf.Max(1, totalPendingTurns);
						this.TurnsValue.Text = ConstructionLine.FormatNumberOfTurns(displayedTurns);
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
	private void ConstructionQueue_CollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
	{
		this.Refresh();
	}
	/// <summary>
	/// This handler, like the queue handler, refreshes whether or not the cell is shown.
	/// </summary>
	private void ColonizedStarSystem_Refreshed(object sender)
	{
		this.Refresh();
	}
}
