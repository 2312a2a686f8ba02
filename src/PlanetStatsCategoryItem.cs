/// <summary>
/// One category of planet stats in the planet scan view.
/// </summary>
public class PlanetStatsCategoryItem : GuiBehaviour
{
	public AgePrimitiveLabel TitleLabel;

	public PlanetScanViewWindowGuiElement.PlanetStatsCategory Category { get; private set; }

	public void Refresh(PlanetScanViewWindowGuiElement.PlanetStatsCategory category, PlanetScanViewWindow window)
	{
		this.Category = category;
		if (this.TitleLabel != null)
		{
			this.TitleLabel.Text = Gui.GetTitle(category.Name);
		}
	}
}
