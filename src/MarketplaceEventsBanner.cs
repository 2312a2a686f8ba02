/// <summary>
/// The marketplace's banner of current market events.
/// </summary>
public class MarketplaceEventsBanner : GuiPanel
{
}
