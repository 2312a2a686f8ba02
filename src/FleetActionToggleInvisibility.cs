using Cyrotor.Unity.Gui;

/// <summary>
/// Toggle for invisibility; the tooltip adds the fleet's anti-vision strength.
/// </summary>
public class FleetActionToggleInvisibility : FleetActionToggle
{
	public InvisibilityFleetActionDefinition InvisibilityFleetActionDefinition
	{
		get
		{
			return EntityActionDefinition as InvisibilityFleetActionDefinition;
		}
	}
	protected override void StartEntityAction()
	{
		base.StartEntityAction();
	}
	protected override void RefreshTooltip()
	{
		base.RefreshTooltip();
		string text = Gui.GetLocalizedDescription(EntityActionDefinition.Name);
		float propertyValue = Fleet.GetPropertyValue(SimulationProperties.Fleet.AntiVisionStrengthForModule);
		object obj = text;
		text = string.Concat(new object[]
		{
			obj,
			"\n",
			Gui.Localize("%PanelFeatureModuleAntiVisionStrengthForModuleTitle"),
			": ",
			Gui.HighlightText(propertyValue.ToString())
		});
		base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, failureInfos, Gui.Rounding.None);
	}
}
