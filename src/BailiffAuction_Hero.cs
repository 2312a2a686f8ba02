/*
 * Offers an empire's active heroes that hold a role and cost upkeep as auction items, and turns a
 * chosen hero into an unassign order. Each hero is scored by running the inherited scoring
 * function on its simulation object. An empire without the education agency adds nothing beyond
 * what the base gathering adds.
 */
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

public class BailiffAuction_Hero : BailiffSimulationAuction<AuctionItem_GameEntity>
{
    public BailiffAuction_Hero()
    {
    }
    public override void GatherAuctionItems(Empire empire)
    {
        base.GatherAuctionItems(empire);
        DepartmentOfEducation agency = empire.GetAgency<DepartmentOfEducation>();
        if (agency == null)
        {
            return;
        }
        for (int i = 0; i < agency.ActiveHeroes.Count; i++)
        {
            Hero hero = agency.ActiveHeroes[i];
            if (hero.Role != null)
            {
                // Heroes with zero upkeep are left out, and the role check just above lets SellOne
                // read hero.Role.Assignation.
                if (hero.Upkeep > 0f)
                {
                    float auctionScore = this.ComputeHeroScore(hero);
                    base.AuctionItems.Add(new AuctionItem_GameEntity(hero, auctionScore));
                }
            }
        }
    }
    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
    {
        Hero hero = auctionItem.GameEntity as Hero;
        Game.AssertNotNull(hero);
        // Only a colonized star system assignment is reported as a star system; every other
        // assignment is reported as a fleet.
        AuctionInstruction.AuctionLocationType locationType = (!(hero.Role.Assignation is ColonizedStarSystem)) ? AuctionInstruction.AuctionLocationType.Fleet : AuctionInstruction.AuctionLocationType.StarSystem;
        AuctionInstruction.ResourceAmount resourceAmount = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireMoneyUpkeep, hero.Upkeep);
        instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.Hero, AuctionInstruction.AuctionAction.Unassign, hero.Definition.Name, hero.Role.Assignation.AssignmentName, locationType, resourceAmount));
        return new OrderUnassignHero(empire.Index, hero, true);
    }
    private float ComputeHeroScore(Hero hero)
    {
        return base.ComputeSimulationScore(hero.SimulationObject);
    }
}
