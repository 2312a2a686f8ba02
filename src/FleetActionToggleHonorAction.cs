/*
 * Honor toggle. It plays a sound on start and builds a new GUI wrapper as its tooltip target on
 * each refresh. The base tooltip refresh is not called here.
 */
using Cyrotor.Unity.Gui;

public class FleetActionToggleHonorAction : FleetActionToggle
{
	protected override void StartEntityAction()
	{
		base.StartEntityAction();
		Gui.PlaySound(2766522839u);
	}
	protected override void RefreshTooltip()
	{
		HonorFleetActionDefinition honorFleetActionDefinition = EntityActionDefinition as HonorFleetActionDefinition;
		Gui.AssertNotNull(honorFleetActionDefinition);
		GuiEntityAction guiEntityAction = new GuiHonorFleetAction(honorFleetActionDefinition);
		base.AgeTransform.AgeTooltip.Class = guiEntityAction.TooltipClass;
		base.AgeTransform.AgeTooltip.Target = guiEntityAction;
		base.AgeTransform.AgeTooltip.Context = Entity;
		HonorFleetAction honorFleetAction = GetEntityAction() as HonorFleetAction;
		// During an encounter, all other failures are replaced by EncounterInProgress and the
		// toggle is disabled. The content is then only the formatted failures, with an empty
		// description.
		if (honorFleetAction != null && honorFleetAction.Fleet.IsInEncounter)
		{
			fleetActionItem.SetEnable(false);
			FailureInfo.Clear(failureInfos);
			FailureInfo.Add(FailureFlags.EncounterInProgress, failureInfos);
		}
		base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(string.Empty, failureInfos, Gui.Rounding.None);
	}
}
