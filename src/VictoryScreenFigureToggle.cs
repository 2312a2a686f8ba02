/*
 * Toggle for one statistic figure. Bind looks up the figure's gui element to set the localized
 * label and tooltip, and stores the name in FigureName; Unbind clears all three.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class VictoryScreenFigureToggle : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveLabel Label;

	public StaticString FigureName
	{
		get;
		private set;
	}

	public void Bind(StaticString name)
	{
		GuiElement guiElement = Gui.GetGuiElement(name);
		Gui.AssertNotNull(guiElement);
		this.FigureName = name;
		this.Label.Text = Gui.Localize(guiElement.Title);
		base.AgeTransform.AgeTooltip.Content = Gui.Localize(guiElement.Description);
	}

	public void Unbind()
	{
		this.FigureName = null;
		this.Label.Text = string.Empty;
		base.AgeTransform.AgeTooltip.Content = string.Empty;
	}
}
