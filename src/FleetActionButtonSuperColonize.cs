/*
 * Extends the colonize button with a super-colonize action. Bind adds the remaining-turns display
 * and icon, and the tooltip keeps the base content while swapping in its own class and target.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
public class FleetActionButtonSuperColonize : FleetActionButtonColonize
{
	public static readonly StaticString ReadOnlyTooltipClass = new StaticString("SuperColonizeFleetAction");

	private GuiSuperColonizeFleetAction guiEntityAction;

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		guiEntityAction = new GuiSuperColonizeFleetAction(base.EntityActionDefinition as SuperColonizeFleetActionDefinition);
		guiEntityAction.RefreshFromFleet(base.Fleet);
		// The duration group shows only when turns remain. A value of 3 gives the label "3[turn]".
		base.fleetActionItem.DurationGroup.Visible = guiEntityAction.RemainingTurns > 0;
		base.fleetActionItem.IconImage.Image = Gui.GetTexture(base.EntityActionDefinition.Name, Gui.ImageSize.Small);
		string durationLabel = string.Format("{0}{1}", guiEntityAction.RemainingTurns, "[turn]");
		base.fleetActionItem.SetDurationLabel(durationLabel, "%SuperColonizeFleetActionDurationDescription");
	}

	protected override void RefreshTooltip()
	{
		// The base tooltip is built first, then its class and target are replaced; context and
		// content stay as the base set them.
		base.RefreshTooltip();
		if (!(base.AgeTransform.AgeTooltip == null))
		{
			base.AgeTransform.AgeTooltip.Class = ReadOnlyTooltipClass;
			base.AgeTransform.AgeTooltip.Target = guiEntityAction;
		}
	}
}
