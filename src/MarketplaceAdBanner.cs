/// <summary>
/// The marketplace's advertising banner.
/// </summary>
public class MarketplaceAdBanner : GuiPanel
{
}
