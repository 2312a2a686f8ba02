/*
 * Retrofit variant of the juggernaut specialization definition, in which a ship is moved to a
 * named ship design. GetShipDesign maps the XML design name to one of the empire's available
 * designs, then to the latest design of that design's model. The initiator check uses that design
 * to confirm the empire can pay both this action's own costs and the retrofit costs at the ship's
 * stock location. Building the action needs a garrison context and a Ship initiator.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;
using System.Xml.Serialization;

[XmlType("SpecializeJuggernautRetrofitShipAction")]
[XmlRoot("SpecializeJuggernautRetrofitShipAction")]
public class SpecializeJuggernautRetrofitShipActionDefinition : SpecializeJuggernautShipActionDefinition
{
	/// <summary>
	/// Filled from the ShipDesignName XML attribute through the string property below.
	/// </summary>
	[XmlIgnore]
	public StaticString ShipDesignDefinitionName { get; private set; }

	[XmlAttribute("ShipDesignName")]
	public string XmlSerializableShipDesignDefinitionName
	{
		get
		{
			return this.ShipDesignDefinitionName;
		}
		private set
		{
			this.ShipDesignDefinitionName = value;
		}
	}

	public ShipDesign GetShipDesign(Ship ship)
	{
		DepartmentOfDefense agency = ship.Empire.GetAgency<DepartmentOfDefense>();
		Game.AssertNotNull(agency);
		// Finds the design by definition name among the empire's available designs. It serves only
		// to identify a model for the next lookup.
		ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(agency.AvailableShipDesigns, this.ShipDesignDefinitionName);
		if (shipDesignByDefinitionName == null)
		{
			Game.LogError("Could not retrieve a ShipDesign based on {0} in {1}'s list.", new object[]
				{
					this.ShipDesignDefinitionName,
					ship.Empire
				});
			return null;
		}
		// The design returned is the latest one of that model, which need not be the named design.
		// Each failed lookup logs an error and returns null.
		ShipDesign latestShipDesignOfModel = agency.GetLatestShipDesignOfModel(shipDesignByDefinitionName.Model);
		if (latestShipDesignOfModel == null)
		{
			Game.LogError("Could not retrieve the latest ShipDesign of Model#{0} in {1}'s list.", new object[]
				{
					shipDesignByDefinitionName.Model,
					ship.Empire
				});
			return null;
		}
		return latestShipDesignOfModel;
	}

	public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
	{
		EntityActionContext_Garrison entityActionContext_Garrison = context as EntityActionContext_Garrison;
		if (entityActionContext_Garrison == null)
		{
			Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Garrison", new object[0]);
			return null;
		}
		Ship ship = initiator as Ship;
		if (ship == null)
		{
			Game.LogWarning("The EntityAction could not be created because the initiator is not a Ship", new object[0]);
			return null;
		}
		EntityAction entityAction = new SpecializeJuggernautRetrofitShipAction(entityActionID, this, ship, entityActionContext_Garrison);
		return entityAction;
	}

	/// <summary>
	/// Runs the base juggernaut checks first. The cost check is the last gate, and its result is
	/// returned as is.
	/// </summary>
	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
	{
		if (!base.CheckInitiator(initiator, failureInfos, flag))
		{
			return false;
		}
		Ship ship = initiator as Ship;
		Game.AssertNotNull(ship);
		ShipDesign shipDesign = GetShipDesign(ship);
		return this.CheckContextualCosts(ship, shipDesign, failureInfos);
	}

	/// <summary>
	/// Gathers all costs into one list, each booked against the ship's stock location, then tests
	/// each cost against the treasury. The first cost that cannot be paid fails the whole check
	/// with CannotAffordRetrofit, which carries the full list.
	/// </summary>
	protected bool CheckContextualCosts(Ship ship, ShipDesign shipDesign, List<FailureInfo> failureInfos = null)
	{
		Empire empire = ship.Garrison.Empire;
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(agency);
		ICostResolutionContext collection = ship;
		Game.AssertNotNull(collection);
		List<CheckedCost> list = new List<CheckedCost>();
		for (int i = 0; i < base.Costs.Length; i++)
		{
			// Each base cost is adjusted by production bonuses before it is recorded.
			float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(collection, this, base.Costs[i]);
			CheckedCost.Add(collection.StockLocationSimulationObject, base.Costs[i].ResourceName, productionCostWithBonus, list);
		}
		List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(empire, ship, shipDesign);
		// A null retrofit cost list counts as no extra cost.
		if (retrofitCosts != null)
		{
			for (int j = 0; j < retrofitCosts.Count; j++)
			{
				CheckedCost.Add(collection.StockLocationSimulationObject, retrofitCosts[j].ResourceName, retrofitCosts[j].Value, list);
			}
		}
		for (int k = 0; k < list.Count; k++)
		{
			CheckedCost checkedCost = list[k];
			// Costs are stored as positive amounts, and negating one turns it into a withdrawal.
			// For example, a cost of 50 becomes a transfer of -50, which must be possible at the
			// location.
			float value = -checkedCost.Value;
			if (!agency.IsTransferOfResourcePossible(checkedCost.Location, checkedCost.ResourceName, ref value))
			{
				FailureInfo.Add(FailureFlags.CannotAffordRetrofit, CheckedCost.ToICostArray(list), collection, failureInfos);
				return false;
			}
		}
		return true;
	}
}
