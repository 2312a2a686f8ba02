/*
 * Offers an empire's faction pacts for auction and sells one by issuing an order that cancels it.
 * Each pact is scored from the simulation object that the foreign affairs agency holds for the
 * partner empire. A sale also appends an instruction that describes destroying a faction pact at
 * empire level, with the pact's empire-point upkeep as the saving.
 */
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;

public class BailiffAuction_FactionPact : BailiffSimulationAuction<AuctionItem_FactionPact>
{
	public override void GatherAuctionItems(Empire empire)
	{
		base.GatherAuctionItems(empire);
		DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		// Without a foreign affairs agency the list stays empty, because the base call has already
		// cleared it.
		if (agency == null)
		{
			return;
		}
		for (int i = 0; i < agency.DiplomaticFactionPacts.Count; i++)
		{
			DiplomaticFactionPactEffect diplomaticFactionPactEffect = agency.DiplomaticFactionPacts[i];
			SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(diplomaticFactionPactEffect.Empire.Index);
			float score = this.ComputeSimulationScore(diplomaticEmpireSimulationObject.SimulationObject);
			this.AuctionItems.Add(new AuctionItem_FactionPact(diplomaticFactionPactEffect, score));
		}
	}

	protected override Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, AuctionItem_FactionPact auctionItem, ref List<AuctionInstruction> instructions)
	{
		DiplomaticFactionPactEffect factionPact = auctionItem.FactionPact;
		Game.AssertNotNull(factionPact);
		DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
		Game.AssertNotNull(agency);
		SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(factionPact.Empire.Index);
		AuctionInstruction.AuctionLocationType locationType = AuctionInstruction.AuctionLocationType.Empire;
		AuctionInstruction.AuctionAction action = AuctionInstruction.AuctionAction.Destroy;
		// The saving is read from the partner's FactionPactEmpirePointUpkeep property and booked
		// under the empire's empire-point upkeep resource.
		AuctionInstruction.ResourceAmount savedUpkeep = new AuctionInstruction.ResourceAmount(SimulationProperties.Empire.EmpireEmpirePointUpkeep, diplomaticEmpireSimulationObject.SimulationObject.GetPropertyValue(SimulationProperties.DiplomaticEmpire.FactionPactEmpirePointUpkeep));
		// The element name is the faction pact ability name and the location is the selling
		// empire's own localized name.
		instructions.Add(new AuctionInstruction(AuctionInstruction.AuctionType.FactionPact, action, DiplomaticAbilityDefinition.Names.FactionPact, empire.LocalizedName, locationType, savedUpkeep));
		// The order identifies both the selling empire and the partner empire by index.
		return new OrderCancelFactionPact(empire.Index, factionPact.Empire.Index);
	}
}
