/*
 * Destroy-planet button. Bind creates a GUI action model from the definition and the fleet, and
 * the tooltip uses that model as its target. The button blinks whenever the action can execute. A
 * click posts no order; it resets the toggle and zooms the galaxy view onto the fleet's star
 * system.
 */
#region

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

using UnityEngine;

#endregion

public class FleetActionButtonDestroyPlanet : FleetActionButton
{
	#region Constants

	public static readonly StaticString ReadOnlyTooltipClass = new StaticString("DestroyPlanetFleetAction");

	#endregion

	#region Fields

	private GuiDestroyPlanetFleetAction guiEntityAction;
	#endregion

	#region Constructors and Destructors

	public FleetActionButtonDestroyPlanet()
	{
	}

	#endregion

	#region Public Methods and Operators

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		this.guiEntityAction = new GuiDestroyPlanetFleetAction(this.EntityActionDefinition as DestroyPlanetFleetActionDefinition);
		// The model is filled from the fleet only here; later tooltip refreshes reuse it.
		this.guiEntityAction.RefreshFromFleet(this.Fleet);
	}

	#endregion

	#region Methods

	/// <summary>
	/// The context comes straight from the definition, with no separate executability check first.
	/// </summary>
	protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		return this.EntityActionDefinition.GetAvailableContext(this.Fleet, failureInfos);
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

		this.fleetActionItem.Toggle.State = false;
		Gui.PlaySound(0xABAEDDC5u);

		galaxyView.ZoomInOnNode(starSystemNode);

	}

	protected override void DoRefresh()
	{
		base.DoRefresh();

		// The blink state is recomputed on each refresh, so it follows every change in
		// executability.
		this.fleetActionItem.ToggleButtonBlink(this.CanBeExecuted());
	}

	protected override void RefreshTooltip()
	{
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		this.AgeTransform.AgeTooltip.Class = ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.guiEntityAction;
		this.AgeTransform.AgeTooltip.Context = this.Entity;
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(this.EntityActionDefinition.Name), this.failureInfos, Gui.Rounding.None);
	}

	#endregion
}
