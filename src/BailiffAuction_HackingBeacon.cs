/*
 * Offers each hacking beacon that the hacking service reports for an empire, scored from the
 * beacon's own simulation properties. Selling one adds an empire-level Destroy instruction and
 * returns an order to destroy that beacon.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
using System.Collections.ObjectModel;

public class BailiffAuction_HackingBeacon : BailiffSimulationAuction<AuctionItem_GameEntity>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		IHackingService service = Services.GetService<IHackingService>();
		Game.AssertNotNull(service);
		ReadOnlyCollection<HackingBeacon> empireHackingBeacons = service.GetEmpireHackingBeacons(empire);
		for (int i = 0; i < empireHackingBeacons.Count; i++)
		{
			HackingBeacon hackingBeacon = empireHackingBeacons[i];
			float score = this.ComputeSimulationScore(hackingBeacon);
			this.AuctionItems.Add(new AuctionItem_GameEntity(hackingBeacon, score));
		}
	}

	protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_GameEntity auctionItem, ref List<AuctionInstruction> instructions)
	{
		HackingBeacon hackingBeacon = auctionItem.GameEntity as HackingBeacon;
		Game.AssertNotNull(hackingBeacon);
		// The saving is the beacon's final processing power allocation, booked against the
		// empire's processing power stock.
		AuctionInstruction.ResourceAmount[] savedUpkeep = new AuctionInstruction.ResourceAmount[]
		{
			new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireProcessingPowerStock, hackingBeacon.GetPropertyValue(SimulationProperties.HackingBeacon.FinalProcessingPowerAllocation))
		};
		// The location text is the localized name of the beacon's game node, while the location
		// type stays Empire.
		instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.HackingBeacon, AuctionInstruction.AuctionAction.Destroy, hackingBeacon.Name, hackingBeacon.GameNode.LocalizedName, AuctionInstruction.AuctionLocationType.Empire, savedUpkeep));
		// The order identifies the beacon by its GUID.
		return new OrderDestroyHackingBeacon(hackingBeacon.GUID);
	}
}
