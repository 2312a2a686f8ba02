/*
 * Offers an empire's allocated hacking programs of one kind, defense or offense, as bailiff
 * auction items, and turns a chosen item into an order that cancels the program.
 * GatherAuctionItems gets the empire's programs from the hacking service and keeps the allocated
 * ones whose class matches Type. It scores each of those with the inherited scoring function and
 * adds it to the inherited item list. SellOne later receives one of those items, records an
 * instruction for the cancellation and the processing power involved, and returns the cancel
 * order.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

public class BailiffAuction_HackingProgram : BailiffSimulationAuction<AuctionItem_GameEntity>
{
    public enum HackingProgramType
    {
        Defense,
        Offense
    }
    [XmlAttribute]
    public HackingProgramType Type
    {
        get;
        private set;
    }
    public BailiffAuction_HackingProgram()
    {
    }
    public override void GatherAuctionItems(Empire empire)
    {
        base.GatherAuctionItems(empire);
        IHackingService service = Cyrotor.Unity.Framework.Services.GetService<IHackingService>();
        Game.AssertNotNull(service);
        ReadOnlyCollection<HackingProgram> empireHackingPrograms = service.GetEmpireHackingPrograms(empire);
        for (int i = 0; i < empireHackingPrograms.Count; i++)
        {
            HackingProgram hackingProgram = empireHackingPrograms[i];
            if (hackingProgram.IsAllocated)
            {
                // The continue statements inside this switch jump to the next program of the for
                // loop, not just out of the switch, so a program of the other class is never
                // scored or added.
                switch (this.Type)
                {
                    case HackingProgramType.Defense:
                        if (!(hackingProgram is DefenseHackingProgram))
                        {
                            continue;
                        }
                        break;
                    case HackingProgramType.Offense:
                        if (!(hackingProgram is OffenseHackingProgram))
                        {
                            continue;
                        }
                        break;
                }
                float auctionScore = base.ComputeSimulationScore(hackingProgram);
                base.AuctionItems.Add(new AuctionItem_GameEntity(hackingProgram, auctionScore));
            }
        }
    }
    protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
    {
        HackingProgram hackingProgram = (auctionItem.GameEntity as HackingProgram);
        Game.AssertNotNull(hackingProgram);
        // The instruction reports the program's final processing power allocation as the amount of
        // empire processing power stock involved.
        AuctionInstruction.ResourceAmount[] resourceAmounts = new AuctionInstruction.ResourceAmount[]
        {
            new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireProcessingPowerStock, hackingProgram.GetPropertyValue(SimulationProperties.HackingProgram.FinalProcessingPowerAllocation))
        };
        StaticString name = hackingProgram.Definition.Name;
        string localizedName = hackingProgram.Target.LocalizedName;
        AuctionInstruction.AuctionLocationType locationType = AuctionInstruction.AuctionLocationType.Empire;
        instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.HackingProgram, AuctionInstruction.AuctionAction.Cancel, name, localizedName, locationType, resourceAmounts));
        return new OrderCancelHackingProgram(hackingProgram.GUID, true);
    }
}
