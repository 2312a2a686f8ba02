/*
 * Processes an order that puts a batch of ships of one design on the market. It finds the design
 * by model among the empire's available designs and gets the tradable definition for the design's
 * role. For each of order.Count ships it builds a Ship from its GUID, applies the design and
 * computes its industry cost for the empire. It then wraps the ship as a TradableShip and collects
 * it if its category accepts it. The ship spawn cooldown is reset only after the loop finishes.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public partial class GameClient : GameInterface, IGameClient
{
    private IEnumerator PutShipOnMarketProcessor(OrderPutShipOnMarket order)
    {
        Empire empire = Game.Empires[order.EmpireIndex];
        DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();

        Game.AssertNotNull(agency);

        ShipDesign shipDesign = DepartmentOfDefense.GetShipDesignByModel(agency.AvailableShipDesigns, order.ShipDesignModel);

        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        Game.AssertNotNull(tradingManagementService);

        TradableShipDefinition tradableShipDefinition = TradableShipDefinition.GetTradableDefinition(shipDesign.Role);
        if (tradableShipDefinition == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TradableDefinition", new object[] { base.GetType(), order.GetType() });
            yield break;
        }

        // ShipGUIDs and UIDs are read with the same index, so entry i of each belongs to the same
        // ship. A failure on a later ship ends the coroutine with the earlier ships already
        // collected and the cooldown left unchanged.
        for (int i = 0; i < order.Count; i++)
        {
            Ship ship = new Ship(order.ShipGUIDs[i], ModifierForwardType.Default);
            ship.Load();

            DepartmentOfDefense.ApplyShipDesignToShip(ship, shipDesign);
            ship.ComputeIndustryCost(empire);

            Tradable tradable = new TradableShip(order.UIDs[i], tradableShipDefinition, ship);
            tradable.InitializeValue();

            TradableCategory tradableCategory;
            if (!tradingManagementService.TryGetTradableCategory(tradable.Category.Name, out tradableCategory))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Category", new object[] { base.GetType(), order.GetType() });
                yield break;
            }

            if (tradableCategory.CanAddTradable(tradable) && !tradingManagementService.TryCollectTradable(tradable))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not collect {2}", new object[] { base.GetType(), order.GetType(), tradable });
                yield break;
            }
        }

        tradingManagementService.ShipSpawnCooldown = tradingManagementService.BaseShipSpawnCooldown;
    }
}
