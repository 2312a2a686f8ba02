/*
 * Fills a small happiness readout from any simulation object that provides happiness: an icon, the
 * value, a status title and a detailed tooltip. Honor-using providers get the obedience icon and
 * wording instead of happiness. The status element, looked up by the provider's current status
 * name, colors the value and names the status.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class HappinessSidePanelItem : GuiBehaviour
{
	public AgePrimitiveImage HappinessIcon;

	public AgePrimitiveLabel HappinessValueLabel;

	public AgePrimitiveLabel HappinessStatusLabel;

	public AgeTooltip HappinessTooltip;

	public void Refresh<T>(T happinessProvider) where T : SimulationObjectWrapper, IHappinessProvider
	{
		Cyrotor.Unity.Gui.ExtendedGuiElement iconElement = Gui.GetExtendedGuiElement(happinessProvider.CanUseHonor ? SimulationProperties.Empire.Obedience : SimulationProperties.Empire.Happiness);
		this.HappinessIcon.Image = Gui.GetTexture(iconElement, Gui.ImageSize.Small, null);
		this.HappinessIcon.TintColor = iconElement.Color;
		string happinessDescription = Gui.Localize("%StarSystemSideHappinessDescription");
		this.HappinessIcon.AgeTransform.AgeTooltip.Content = (happinessProvider.CanUseHonor ? Gui.ReplaceHappinessByObedience(happinessDescription) : happinessDescription);
		Cyrotor.Unity.Gui.ExtendedGuiElement statusElement = Gui.GetExtendedGuiElement(happinessProvider.CurrentHappinessStatus.Name);
		// The stored value is scaled by 0.01 before display, so 4200 shows as 42.
		float happinessValue = (float)happinessProvider.HappinessValue * 0.01f;
		this.HappinessValueLabel.Text = happinessValue.ToString(0, true, false);
		this.HappinessValueLabel.TintColor = statusElement.Color;
		this.HappinessStatusLabel.Text = statusElement.Title;
		GuiHappiness guiHappiness = GuiHappiness.Create<T>(happinessProvider);
		this.HappinessTooltip.Class = guiHappiness.TooltipClass;
		this.HappinessTooltip.Content = guiHappiness.HappinessTag;
		this.HappinessTooltip.Target = guiHappiness;
	}
}
