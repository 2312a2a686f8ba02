/*
 * Shows the player empire's dust inflation as a multiplier label with a category icon. The GUI
 * element for inflation is looked up once and cached; it supplies both the icon set in Load and
 * the colored symbol appended in Refresh. Showing the panel or a change of player empire marks it
 * dirty.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;

public class InflationSidePanel : SidePanel
{
	public static readonly StaticString ContentLocalization = (StaticString)"%InflationSidePanelTitle";

	public static readonly StaticString InflationGuiElementName = (StaticString)"DustInflation";

	/// <summary>
	/// Filled with the formatted property value and then the colored symbol, so the text is x, then
	/// the value, then the symbol, with no spaces.
	/// </summary>
	public static readonly string InflationFormat = "x{0}{1}";

	public AgePrimitiveLabel ContentLabel;

	public AgePrimitiveImage CategoryIcon;

	private ExtendedGuiElement inflationGuiElement;

	/// <summary>
	/// The element is fetched on first use and then reused; if the lookup gives null, it is tried
	/// again on the next access.
	/// </summary>
	private ExtendedGuiElement GuiElement
	{
		get
		{
			if (this.inflationGuiElement == null)
			{
				this.inflationGuiElement = Gui.GetExtendedGuiElement(InflationSidePanel.InflationGuiElementName);
			}
			return this.inflationGuiElement;
		}
	}

	public override void Load()
	{
		base.Load();
		this.CategoryIcon.Image = Gui.GetTexture(this.GuiElement, Gui.ImageSize.Small, null);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		string inflationText = Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.DustInflation).ToString(2, false, false);
		this.ContentLabel.Text = string.Format(InflationSidePanel.InflationFormat, inflationText, Gui.ColorizeText(this.GuiElement.SymbolString, this.GuiElement.Color));
	}

	private void OnPlayerEmpireChanged(Empire empire)
	{
		this.Dirty = true;
	}
}
