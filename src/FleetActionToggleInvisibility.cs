/*
 * Invisibility toggle. Its tooltip adds the fleet's module anti-vision strength under the action's
 * description. StartEntityAction only defers to the base class.
 */
using Cyrotor.Unity.Gui;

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
		string tooltipText = Gui.GetLocalizedDescription(EntityActionDefinition.Name);
		float antiVisionStrength = Fleet.GetPropertyValue(SimulationProperties.Fleet.AntiVisionStrengthForModule);
		object localizedDescription = tooltipText;
		// The result looks like "description\nTitle: value", with the value highlighted, for
		// example 2.5.
		tooltipText = string.Concat(new object[]
		{
			localizedDescription,
			"\n",
			Gui.Localize("%PanelFeatureModuleAntiVisionStrengthForModuleTitle"),
			": ",
			Gui.HighlightText(antiVisionStrength.ToString())
		});
		base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(tooltipText, failureInfos, Gui.Rounding.None);
	}
}
