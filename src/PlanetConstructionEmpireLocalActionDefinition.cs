/*
 * Builds and checks the context for empire-local actions that start a construction on a planet
 * through a fleet. BuildEntityActionContext turns four positional parameters into an
 * EntityActionContext_InitiatedPlanetConstructible: a planet given as an object or a GUID, a fleet
 * action definition given as an object or a name, a fleet given directly or found among the docked
 * fleets, and a constructible given as a context or a name. CheckContext then requires a
 * planet-constructible context with a planet and a non-empty name. GetProductionCost reads the
 * bonus-adjusted system-production cost of a constructible for an empire.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public abstract class PlanetConstructionEmpireLocalActionDefinition : EmpireLocalActionDefinition
{
	#region Serialized fields

	[XmlAttribute]
	public float SecondaryFleetProductionMultiplier { get; private set; }

	#endregion


	#region Overrides

	public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
	{
		// Index 3 is read without a further length test, so four parameters is the minimum. Fewer
		// falls through to the warning and a null result.
		if (parameters.Length >= 4)
		{
			Planet planet = null;
			if (parameters[0] is Planet)
				planet = parameters[0] as Planet;
			// A ulong in slot 0 is looked up as a planet GUID, and a failed lookup logs an error
			// and returns null. If slot 0 is neither a Planet nor a ulong, planet stays null.
			if (parameters[0] is ulong)
			{
				GameEntityGUID planetGUID = (GameEntityGUID)(ulong)parameters[0];

				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				if (!gameEntityRepositoryService.TryGetValue(planetGUID, out planet))
				{
					Game.LogError("Could not retrieve entity #{0}", planetGUID);
					return null;
				}
			}

			InitiateEmpireActionFleetActionDefinition fleetActionDefinition = null;
			if (parameters[1] is InitiateEmpireActionFleetActionDefinition)
				fleetActionDefinition = (InitiateEmpireActionFleetActionDefinition)parameters[1];
			// A string in slot 1 is resolved as the name of an entity action definition. A
			// definition of another type becomes null through the as cast, which the assert then
			// catches.
			if (parameters[1] is string)
				fleetActionDefinition = EntityActionDefinition.GetEntityActionDefinition((StaticString)(parameters[1] as string)) as InitiateEmpireActionFleetActionDefinition;
			Game.AssertNotNull(fleetActionDefinition);

			// When slot 2 holds no Fleet, the first fleet docked at the planet's star system node
			// that belongs to the initiator's empire is used. If none matches, fleet stays null.
			Fleet fleet = null;
			if (parameters.Length >= 3 && parameters[2] is Fleet)
				fleet = (Fleet)parameters[2];
			else
			{
				for (int i = 0; i < planet.StarSystemNode.DockedEntities.Count; i++)
				{
					Fleet currentFleet = planet.StarSystemNode.DockedEntities[i];
					if (currentFleet.EmpireIndex == initiator.EmpireIndex)
					{
						fleet = currentFleet;
						break;
					}
				}
			}
			Game.AssertNotNull(fleet);

			// Slot 3 may be an existing planet-constructible context, whose name is reused, or a
			// raw name. Anything else leaves the name empty, which CheckContext asserts against.
			StaticString constructibleName = StaticString.Empty;
			if (parameters[3] is EntityActionContext_PlanetConstructible)
				constructibleName = ((EntityActionContext_PlanetConstructible)parameters[3]).ConstructibleName;
			else if (parameters[3] is string)
				constructibleName = (StaticString)(string)parameters[3];

			return new EntityActionContext_InitiatedPlanetConstructible(planet, constructibleName, fleetActionDefinition, fleet);
		}

		Game.LogWarning("The given parameters did not allow the function to build the requested context.");

		return null;
	}

	#endregion


	#region Functions

	/// <summary>
	/// Scans every cost entry and keeps the bonus-adjusted value of the system-production one. If
	/// several entries name that resource, the last one wins. With none, or with a null
	/// constructible or cost array, the result is 0.
	/// </summary>
	public float GetProductionCost(IConstructible constructible, Empire empire)
	{
		float productionCost = 0f;
		if (constructible != null && constructible.Costs != null)
		{
			for (int i = 0; i < constructible.Costs.Length; i++)
			{
				ICost cost = constructible.Costs[i];
				if (cost.ResourceName != DepartmentOfTheTreasury.Resources.SystemProduction)
					continue;

				productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, constructible, cost, null);
			}
		}
		return productionCost;
	}

	protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos)
	{
		// Base checks run first, so a base failure returns false before the context type is
		// inspected.
		if (!base.CheckContext(initiator, context, failureInfos))
			return false;

		EntityActionContext_PlanetConstructible planetConstructibleContext = context as EntityActionContext_PlanetConstructible;
		if (planetConstructibleContext == null)
		{
			// A context of the wrong type is thrown as an exception, unlike base failures, which
			// return false.
			throw new Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_PlanetConstructible (type = {0})", context.GetType());
		}

		Planet planet = planetConstructibleContext.Planet;
		Game.AssertNotNull(planet);

		StaticString constructibleName = planetConstructibleContext.ConstructibleName;
		Game.Assert(!StaticString.IsNullOrEmpty(constructibleName), "Invalid name.");
		return true;
	}

	#endregion
}
