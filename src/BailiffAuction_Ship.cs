/*
 * Offers every scrappable ship of an empire, from its fleets and its hangars, as auction items,
 * and turns a chosen ship into either a sellout order or a scrap order. GatherAuctionItems scores
 * ships with the inherited scoring function on their simulation objects. SellOne asks the trading
 * service whether the empire can sell ships. If it can, the instruction shows the tradable sellout
 * price and a sellout order is returned; if not, it shows the treasury's scrap value and a scrap
 * order is returned.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

public class BailiffAuction_Ship : BailiffSimulationAuction<AuctionItem_GameEntity>
{
    public BailiffAuction_Ship()
    {
    }
    public override void GatherAuctionItems(Empire empire)
    {
        base.GatherAuctionItems(empire);
        DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
        if (agency == null)
        {
            return;
        }
        for (int i = 0; i < agency.Fleets.Count; i++)
        {
            Fleet fleet = agency.Fleets[i];
            // Read-only and disband-only fleets give none of their ships, even ships that could be
            // scrapped.
            if (!fleet.IsReadOnly)
            {
                if (!fleet.IsDisbandOnly)
                {
                    for (int j = 0; j < fleet.ShipsCount; j++)
                    {
                        Ship ship = fleet.Ships[j];
                        if (ship.CanBeScrapped)
                        {
                            float auctionScore = this.ComputeSimulationScore(ship.SimulationObject);
                            base.AuctionItems.Add(new AuctionItem_GameEntity(ship, auctionScore));
                        }
                    }
                }
            }
        }
        // Ships in hangars are checked only for CanBeScrapped; the fleet flags above do not apply
        // to them.
        foreach (var item in agency.HangarsByGameEntityGUID)
        {
            Hangar value = item.Value;
            for (int k = 0; k < value.ShipsCount; k++)
            {
                Ship ship2 = value.Ships[k];
                if (ship2.CanBeScrapped)
                {
                    float auctionScore2 = this.ComputeSimulationScore(ship2.SimulationObject);
                    base.AuctionItems.Add(new AuctionItem_GameEntity(ship2, auctionScore2));
                }
            }
        }
    }
    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
    {
        Ship ship = auctionItem.GameEntity as Ship;
        Game.AssertNotNull(ship);
        // Only a fleet garrison is reported as a fleet; every other garrison is reported as a star
        // system.
        AuctionInstruction.AuctionLocationType locationType = (ship.Garrison is Fleet) ? AuctionInstruction.AuctionLocationType.Fleet : AuctionInstruction.AuctionLocationType.StarSystem;
        AuctionInstruction.AuctionAction action;
        AuctionInstruction.ResourceAmount resourceAmount = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, ship.GarrisonMoneyUpkeep);
        AuctionInstruction.ResourceAmount resourceAmount2;
        ITradingManagementService service = Cyrotor.Unity.Framework.Services.GetService<ITradingManagementService>();
        if (service.CanSellShips(empire, null))
        {
            float tradableShipValue = service.GetTradableShipValue(ship);
            // The ship's tradable value is turned into a sellout price in empire money for this
            // empire before it is shown.
            float amount = service.GetTradablePrice(TradableTransactionType.Sellout, DepartmentOfTheTreasury.Resources.EmpireMoney, empire, tradableShipValue);
            action = AuctionInstruction.AuctionAction.Sell;
            resourceAmount2 = new AuctionInstruction.ResourceAmount(DepartmentOfTheTreasury.Resources.EmpireMoney, amount);
        }
        else
        {
            float scrapValue = DepartmentOfTheTreasury.GetScrapValue(empire, ship);
            action = AuctionInstruction.AuctionAction.Scrap;
            resourceAmount2 = new AuctionInstruction.ResourceAmount(DepartmentOfTheTreasury.Resources.EmpireMoney, scrapValue);
        }
        instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Ship, action, ship.ShipDesign.DefaultName, ship.Garrison.LocalizedName, locationType, resourceAmount, resourceAmount2));
        // This repeats the check above, so the order matches the action already written into the
        // instruction as long as the answer is the same for both calls.
        if (service.CanSellShips(empire, null))
        {
            return new OrderSelloutTradableShips(empire.Index, new GameEntityGUID[]
            {
                ship.GUID
            }, true);
        }
        return new OrderScrapShips(empire.Index, new GameEntityGUID[]
        {
            ship.GUID
        }, true, true, false);
    }
}
