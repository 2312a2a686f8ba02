/*
 * Reclaim-mothership toggle. CanBeExecuted adds orbit and wreck checks to those of the base class.
 * Toggling without a running action starts nothing: it plays a sound and zooms the galaxy view
 * onto the fleet's node. With a running action, a confirmation box cancels it on Ok. The tooltip
 * shows remaining turns while the action runs, and the action's duration otherwise.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class FleetActionToggleReclaimMothership : FleetActionToggle
{
	public ReclaimMothershipFleetActionDefinition ReclaimMothershipFleetActionDefinition
	{
		get
		{
			return EntityActionDefinition as ReclaimMothershipFleetActionDefinition;
		}
	}
	protected override bool CanBeExecuted()
	{
		// The method returns early only when the base check failed with the discard flag. Other
		// base failures stay in the list next to the ones added below.
		if (!base.CanBeExecuted() && FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, failureInfos))
		{
			return false;
		}
		if (Fleet.Position.IsInOrbit)
		{
			GameNode gameNode = Fleet.GetGameNode();
			Gui.AssertNotNull(gameNode);
			if (!gameNode.HasWreckedMotherships)
			{
				FailureInfo.Add(1, FailureFlags.NoWreckedMothership, failureInfos);
			}
		}
		else
		{
			FailureInfo.Add(2, FailureFlags.FleetNotInOrbit, failureInfos);
		}
		// The list is sorted, then any failure from the base class or these checks makes the
		// result false.
		FailureInfo.SortDescending(failureInfos);
		return failureInfos.Count == 0;
	}
	protected override void OnToggle()
	{
		// The toggle state is inverted here, and neither branch starts an entity action.
		fleetActionItem.Toggle.State = !fleetActionItem.Toggle.State;
		EntityAction entityAction = GetEntityAction();
		if (entityAction == null)
		{
			GameNode gameNode = Gui.Game.Galaxy.GameNodes[(int)Fleet.Position.NodePosition.NodeIndex];
			Game.AssertNotNull(gameNode);
			IViewService service = Cyrotor.Unity.Framework.Services.GetService<IViewService>();
			Gui.AssertNotNull(service);
			GalaxyView galaxyView = service.CurrentView as GalaxyView;
			Gui.AssertNotNull(galaxyView);
			Gui.PlaySound(625534513u);
			galaxyView.ZoomInOnNode(gameNode);
			return;
		}
		Gui.GuiService.ShowMessage(Gui.Localize("%ConfirmCancelReclaimDescription"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(OnCancelReclaimConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
	}
	protected override void RefreshTooltip()
	{
		string tooltipDescription = string.Empty;
		GuiEntityAction target;
		ReclaimMothershipFleetAction reclaimMothershipFleetAction = GetEntityAction() as ReclaimMothershipFleetAction;
		if (reclaimMothershipFleetAction != null)
		{
			// The description key is "OnGoing" plus the action name, formatted with the remaining
			// turns.
			tooltipDescription = Gui.Localize(Gui.GetDescription("OnGoing" + EntityActionDefinition.Name), new object[]
			{
				reclaimMothershipFleetAction.RemainingTurns
			});
			target = new GuiReclaimMothershipFleetAction(reclaimMothershipFleetAction.Definition, true);
			// Failures are cleared while the action runs, so the tooltip shows only the ongoing
			// text.
			failureInfos.Clear();
		}
		else
		{
			tooltipDescription = Gui.Localize(Gui.GetDescription(EntityActionDefinition.Name), new object[]
			{
				ReclaimMothershipFleetActionDefinition.GetDuration(Fleet.Empire)
			});
			target = new GuiReclaimMothershipFleetAction(ReclaimMothershipFleetActionDefinition, false);
		}
		base.AgeTransform.AgeTooltip.Target = target;
		base.AgeTransform.AgeTooltip.Context = Entity;
		base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(tooltipDescription, failureInfos, Gui.Rounding.None);
	}
	private void OnCancelReclaimConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			EntityAction entityAction = GetEntityAction();
			Game.AssertNotNull(entityAction);
			CancelEntityAction(entityAction);
		}
	}
}
