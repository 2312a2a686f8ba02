/*
 * Offers the Senate's active laws that can be cancelled and cost empire point or money upkeep, and
 * turns a chosen law into a cancel order. Each kept law is scored with the inherited scoring
 * function, and SellOne records both upkeeps that abrogating the law frees.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

public class BailiffAuction_Law : BailiffSimulationAuction<AuctionItem_GameEntity>
{
    public BailiffAuction_Law()
    {
    }
    public override void GatherAuctionItems(Empire empire)
    {
        base.GatherAuctionItems(empire);
        DepartmentOfDomesticAffairs agency = empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (agency == null)
        {
            return;
        }
        for (int i = 0; i < agency.Senate.ActiveLaws.Count; i++)
        {
            ActiveLaw activeLaw = agency.Senate.ActiveLaws[i];
            // Laws flagged NoCancel are never offered, whatever their upkeep.
            if (!activeLaw.NoCancel)
            {
                // A law qualifies if either upkeep property is positive; for example, zero money
                // upkeep with 2 empire point upkeep still qualifies.
                if (activeLaw.GetPropertyValue(SimulationProperties.Law.EmpireEmpirePointUpkeep) > 0f || activeLaw.GetPropertyValue(SimulationProperties.Law.EmpireMoneyUpkeep) > 0f)
                {
                    float auctionScore = this.ComputeSimulationScore(activeLaw);
                    base.AuctionItems.Add(new AuctionItem_GameEntity(activeLaw, auctionScore));
                }
            }
        }
    }
    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
    {
        ActiveLaw activeLaw = auctionItem.GameEntity as ActiveLaw;
        Game.AssertNotNull(activeLaw);
        AuctionInstruction.ResourceAmount[] resourceAmounts = new AuctionInstruction.ResourceAmount[]
        {
            new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, activeLaw.MoneyUpkeep),
            new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireEmpirePointUpkeep, activeLaw.EmpirePointUpkeep)
        };
        StaticString name = activeLaw.LawDefinition.Name;
        // The location is the fixed text Senate, not a localized name.
        string localizedName = "Senate";
        AuctionInstruction.AuctionLocationType locationType = AuctionInstruction.AuctionLocationType.Senate;
        instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Law, AuctionInstruction.AuctionAction.Abrogate, name, localizedName, locationType, resourceAmounts));
        // The order identifies the law by the auction item's GUID.
        return new OrderCancelLaw(empire.Index, auctionItem.GameEntity.GUID, false, true, true, false);
    }
}
