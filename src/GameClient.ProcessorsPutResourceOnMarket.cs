/*
 * Processes an order that puts a quantity of a named resource on the market. It builds a
 * TradableResource from the resource's tradable definition, finds its category in the trading
 * management service and collects it there. A missing definition, a missing category or a failed
 * collection logs an error and ends the coroutine.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public partial class GameClient : GameInterface, IGameClient
{
    private IEnumerator PutResourceOnMarketProcessor(OrderPutResourceOnMarket order)
    {
        TradableResourceDefinition tradableResourceDefinition = TradableResourceDefinition.GetTradableDefinition(order.ResourceName);
        if (tradableResourceDefinition == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", new object[] { base.GetType(), order.GetType() });
            yield break;
        }

        Tradable tradable = new TradableResource(order.UID, order.Quantity, tradableResourceDefinition, order.ResourceName);
        tradable.InitializeValue();

        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        Game.AssertNotNull(tradingManagementService);

        TradableCategory tradableCategory;
        if (!tradingManagementService.TryGetTradableCategory(tradable.Category.Name, out tradableCategory))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Category", new object[] { base.GetType(), order.GetType() });
            yield break;
        }

        // When CanAddTradable returns false, the && short-circuits. TryCollectTradable is not
        // called, nothing is collected and no error is logged.
        if (tradableCategory.CanAddTradable(tradable) && !tradingManagementService.TryCollectTradable(tradable))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not collect {2}", new object[] { base.GetType(), order.GetType(), tradable });
            yield break;
        }
    }
}
