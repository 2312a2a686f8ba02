/// <summary>
/// Fills one notification line about a blockaded trading route: a localized label naming the
/// route's headquarters and subsidiary nodes, and a label giving the income lost at the blockade as
/// colorized text.
/// </summary>
public class TradingBlockadeNotificationLine : GuiBehaviour
{
	private static readonly string RouteLabelID = "%NotificationTradingBlockadeLineRoute";

	private static readonly string LossLabelID = "%NotificationTradingBlockadeLineLoss";

	public AgePrimitiveLabel RouteLabel;

	public AgePrimitiveLabel LossLabel;

	public void Bind(TradingRoute route, TradingRouteBlockadedNodeInfo blockade)
	{
		RouteLabel.Text = BuildRouteLabel(route);
		LossLabel.Text = BuildResourceLoss(blockade.LostIncome);
	}

	private string BuildRouteLabel(TradingRoute route)
	{
		return Gui.Localize(RouteLabelID, route.TradingCompanyHeadquarterGameNode.LocalizedName, route.TradingCompanySubsidiaryGameNode.LocalizedName);
	}

	private string BuildResourceLoss(ResourceIncome resource)
	{
		return Gui.Localize(LossLabelID, resource.ToColorizedString());
	}
}
