using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Auction that destroys time bubbles to save their money upkeep.
/// </summary>
public class BailiffAuction_TimeBubble : BailiffSimulationAuction<AuctionItem_GameEntity>
{
    public BailiffAuction_TimeBubble()
    {
    }
    public override void GatherAuctionItems(Empire empire)
    {
        base.GatherAuctionItems(empire);
        DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
        if (agency == null)
        {
            return;
        }
        for (int i = 0; i < agency.TimeBubbles.Count; i++)
        {
            TimeBubble timeBubble = agency.TimeBubbles[i];
            // Bubbles without a simulation object are skipped, because both the score and the
            // upkeep are read from it.
            if (timeBubble.SimulationObject != null)
            {
                float auctionScore = this.ComputeSimulationScore(timeBubble.SimulationObject);
                base.AuctionItems.Add(new AuctionItem_GameEntity(timeBubble, auctionScore));
            }
        }
    }
    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
    {
        TimeBubble timeBubble = auctionItem.GameEntity as TimeBubble;
        Game.AssertNotNull(timeBubble);
        AuctionInstruction.AuctionLocationType locationType = AuctionInstruction.AuctionLocationType.StarSystem;
        AuctionInstruction.AuctionAction action = AuctionInstruction.AuctionAction.Destroy;
        // The upkeep saved is the bubble's EmpireTimeBubblesMoneyUpkeep property, reported as
        // empire money upkeep.
        AuctionInstruction.ResourceAmount resourceAmount = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, timeBubble.SimulationObject.GetPropertyValue(SimulationProperties.TimeBubble.EmpireTimeBubblesMoneyUpkeep));
        instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.TimeBubble, action, timeBubble.Definition.Name, timeBubble.GameNode.LocalizedName, locationType, resourceAmount));
        return new OrderDestroyTimeBubble(empire.Index, timeBubble.GUID);
    }
}
