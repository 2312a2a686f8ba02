/*
 * Shows one star-system improvement as a small icon. Its tooltip describes the improvement through
 * a constructible-element wrapper, in the context of the player's empire.
 */
using Cyrotor.Unity.Gui;

public class ObliteratorImprovementItem : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public void Refresh(StarSystemImprovementDefinition improvement)
	{
		Icon.Image = Gui.GetTexture(improvement.Name, Gui.ImageSize.Small);
		GuiConstructibleElement guiConstructibleElement = new GuiConstructibleElement(improvement);
		base.AgeTransform.AgeTooltip.Class = guiConstructibleElement.TooltipClass;
		base.AgeTransform.AgeTooltip.Target = guiConstructibleElement;
		base.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
	}
}
