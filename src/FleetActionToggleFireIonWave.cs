/*
 * Ion-wave toggle. Bind wraps the definition in a GUI object refreshed from the fleet, which
 * drives the duration label and serves as the tooltip target. While the action exists the toggle
 * is disabled. The tooltip shows either the cooldown still remaining or the description plus the
 * cooldown length.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;

public class FleetActionToggleFireIonWave : FleetActionToggle
{
	public static readonly StaticString ReadOnlyTooltipClass = "FireIonWaveFleetAction";

	private GuiFireIonWaveFleetAction guiEntityAction;
	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		guiEntityAction = new GuiFireIonWaveFleetAction(EntityActionDefinition as FireIonWaveFleetActionDefinition);
		guiEntityAction.RefreshFromFleet(Fleet);
		// The duration group shows only with turns remaining. The label is, for example, "3[turn]"
		// for 3 turns.
		fleetActionItem.DurationGroup.Visible = (guiEntityAction.RemainingTurns > 0);
		fleetActionItem.IconImage.Image = Gui.GetTexture(EntityActionDefinition.Name, Gui.ImageSize.Small, null);
		string text = string.Format("{0}{1}", guiEntityAction.RemainingTurns, "[turn]");
		fleetActionItem.SetDurationLabel(text, guiEntityAction.RemainingTurnsLocalizationKey);
	}
	protected override void DoRefresh()
	{
		base.DoRefresh();
		EntityAction entityAction = GetEntityAction();
		if (entityAction != null)
		{
			fleetActionItem.SetEnable(false);
		}
	}
	protected override void RefreshTooltip()
	{
		base.RefreshTooltip();
		if (base.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		base.AgeTransform.AgeTooltip.Class = ReadOnlyTooltipClass;
		base.AgeTransform.AgeTooltip.Target = guiEntityAction;
		// If the first failure is already the cooldown, the content produced by the base refresh
		// is left as it is.
		if (failureInfos.Count > 0)
		{
			FailureInfo failureInfo = failureInfos[0];
			if (failureInfo.Flag == FailureFlags.IonWaveIsOnCooldown)
			{
				return;
			}
		}
		FireIonWaveFleetActionDefinition fireIonWaveFleetActionDefinition = EntityActionDefinition as FireIonWaveFleetActionDefinition;
		if (fireIonWaveFleetActionDefinition != null)
		{
			// A positive wait is added as a cooldown failure to the existing content, and the
			// description is skipped. At zero, the description and the full cooldown length are
			// shown instead.
			int turnsBeforeActionIsReady = fireIonWaveFleetActionDefinition.GetTurnsBeforeActionIsReady(Fleet);
			if (turnsBeforeActionIsReady > 0)
			{
				FailureInfo failureInfo2 = new FailureInfo(FailureFlags.IonWaveIsOnCooldown, turnsBeforeActionIsReady);
				base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(base.AgeTransform.AgeTooltip.Content, failureInfo2, Gui.Rounding.None);
				return;
			}
			string text = Gui.GetLocalizedDescription(EntityActionDefinition.Name);
			text = text + "\n" + Gui.Localize("%FleetActionAbilityCooldownTitle", Gui.HighlightText(fireIonWaveFleetActionDefinition.GetActionCooldown(Fleet).ToString()));
			base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, failureInfos, Gui.Rounding.None);
		}
	}
	protected override void OnToggle()
	{
		base.OnToggle();
		if (fleetActionItem.Toggle.State)
		{
			// The sound plays only if the toggle is on after the base toggle handling.
			Gui.PlaySound(1088278570u);
		}
	}
}
