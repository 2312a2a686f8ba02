/*
 * Offers improvements of every colonized star system that cost money upkeep and are not tagged
 * NoBailiff or Indestructible, and turns a chosen improvement into a scrap order.
 * GatherAuctionItems walks each system and its improvements in order, scoring each improvement
 * that passes with the inherited scoring function on its simulation object. SellOne records the
 * upkeep the scrap removes and the money the treasury's scrap value returns. It then builds the
 * scrap order against the improvement's context entity.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

public class BailiffAuction_Improvement : BailiffSimulationAuction<AuctionItem_GameEntity>
{
    public BailiffAuction_Improvement()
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
        for (int i = 0; i < agency.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = agency.ColonizedStarSystems[i];
            for (int j = 0; j < colonizedStarSystem.StarSystemImprovements.Count; j++)
            {
                StarSystemImprovement starSystemImprovement = colonizedStarSystem.StarSystemImprovements[j];
                // Improvements with no money upkeep are never offered, whatever their tags.
                if (starSystemImprovement.MoneyUpkeep > 0f)
                {
                    if (!starSystemImprovement.StarSystemImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.NoBailiff))
                    {
                        if (!starSystemImprovement.StarSystemImprovementDefinition.Tags.Contains(StarSystemImprovementDefinition.Indestructible))
                        {
                            float auctionScore = this.ComputeSimulationScore(starSystemImprovement.SimulationObject);
                            base.AuctionItems.Add(new AuctionItem_GameEntity(starSystemImprovement, auctionScore));
                        }
                    }
                }
            }
        }
    }
    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
    {
        StarSystemImprovement starSystemImprovement = auctionItem.GameEntity as StarSystemImprovement;
        Game.AssertNotNull(starSystemImprovement);
        string text = string.Empty;
        AuctionInstruction.AuctionLocationType locationType;
        // The improvement's context is either a star system or, failing that, read as a planet; it
        // decides both the shown location name and the location type.
        if (starSystemImprovement.Context is ColonizedStarSystem)
        {
            text = (starSystemImprovement.Context as ColonizedStarSystem).LocalizedName;
            locationType = AuctionInstruction.AuctionLocationType.StarSystem;
        }
        else
        {
            text = (starSystemImprovement.Context as ColonizedPlanet).LocalizedName;
            locationType = AuctionInstruction.AuctionLocationType.Planet;
        }
        // The scrap order is addressed to the context entity's GUID and lists the one improvement
        // to remove from it.
        GameEntityGUID guid = ((IGameEntity)starSystemImprovement.Context).GUID;
        AuctionInstruction.ResourceAmount resourceAmount = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, starSystemImprovement.MoneyUpkeep);
        // The second amount is the money gained, computed by the treasury from the empire and this
        // improvement, shown beside the upkeep saved.
        AuctionInstruction.ResourceAmount resourceAmount2 = new AuctionInstruction.ResourceAmount(DepartmentOfTheTreasury.Resources.EmpireMoney, DepartmentOfTheTreasury.GetScrapValue(empire, starSystemImprovement));
        instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Improvement, AuctionInstruction.AuctionAction.Sell, starSystemImprovement.StarSystemImprovementDefinition.Name, text, locationType, resourceAmount, resourceAmount2));
        return new OrderScrapStarSystemImprovements(empire.Index, guid, new GameEntityGUID[]
        {
            starSystemImprovement.GUID
        }, true);
    }
}
