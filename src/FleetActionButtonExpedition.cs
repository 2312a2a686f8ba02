/*
 * Expedition button. Bind builds an expedition GUI model from the fleet and shows its probe stock
 * in place of action points. The action is blocked while a star system is focused. A click selects
 * the fleet's star system in the galaxy view and then refreshes. The tooltip's class and target
 * come from the model.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

using UnityEngine;

#endregion

public class FleetActionButtonExpedition : FleetActionButton
{
	#region Fields

	private GuiProbeBasedFleetAction guiEntityAction;

	/// <summary>
	/// Fetched lazily by GameWindowService; a null Target counts as no focused star system.
	/// </summary>
	private WeakReference<IGuiGameWindowService> gameWindowService;

	#endregion

	#region Constructors and Destructors

	public FleetActionButtonExpedition()
	{
	}

	#endregion

	#region Properties

	private IGuiGameWindowService GameWindowService
	{
		get
		{
			if (this.gameWindowService == null)
			{
				this.gameWindowService = Services.GetServiceWeakRef<IGuiGameWindowService>();
			}
			return this.gameWindowService != null ? this.gameWindowService.Target : null;
		}
	}

	#endregion

	#region Public Methods and Operators

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		this.guiEntityAction = new GuiExpeditionFleetAction((ExpeditionFleetActionDefinition)this.EntityActionDefinition);
		this.guiEntityAction.RefreshFromFleet(this.Fleet);

		this.fleetActionItem.ActionPointGroup.Visible = false;
		this.fleetActionItem.ExecutionStockGroup.Visible = true;
		// The localized format receives ProbeStock then MaxProbeStock as its two arguments; the
		// label is set only at Bind.
		this.fleetActionItem.SetExecutionLabel(string.Format(Gui.Localize("%ExecutionStockFormat"), this.guiEntityAction.ProbeStock, this.guiEntityAction.MaxProbeStock));
	}

	#endregion

	#region Methods

	protected override bool CanBeExecuted()
	{
		if (!base.CanBeExecuted())
		{
			return false;
		}

		if (GameWindowService != null && this.GameWindowService.FocusedStarSystemNode != null)
		{
			return false;
		}

		return true;
	}

	protected override void OnClick()
	{
		var starSystemNode = (Gui.Game.Galaxy.GameNodes[(int)this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode);
		Game.AssertNotNull(starSystemNode);

		var viewService = Services.GetService<IViewService>();
		var galaxyView = viewService.CurrentView as GalaxyView;
		Gui.AssertNotNull(galaxyView);
		Gui.AssertNotNull(viewService);
		Gui.AssertNotNull(viewService.CurrentView);

		Gui.PlaySound(0x943E7D43u);

		galaxyView.SelectGameNode(starSystemNode);

		// Refresh re-runs the checks, including the focused-system test, right after the
		// selection.
		this.Refresh();
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		this.AgeTransform.AgeTooltip.Class = this.guiEntityAction.TooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.guiEntityAction;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos, Gui.Rounding.None);
	}

	#endregion
}
