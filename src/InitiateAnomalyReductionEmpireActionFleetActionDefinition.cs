/*
 * Specializes the planet-construction fleet action for anomaly reduction. Its candidate
 * constructibles are every AnomalyReductionDefinition in the database. CheckConstructible
 * evaluates each definition's prerequisites against the empire using the shared prerequisite
 * context. CheckPlanet and CheckNode reject a planet already being reduced and a system this
 * empire is already reducing. GetEstimatedTurns estimates duration from the combined net
 * production of the empire's fleets docked at the same node.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

[XmlRoot(ElementName = "InitiateAnomalyReductionEmpireActionFleetAction")]
[XmlType(TypeName = "InitiateAnomalyReductionEmpireActionFleetAction")]
public class InitiateAnomalyReductionEmpireActionFleetActionDefinition : InitiatePlanetConstructionEmpireActionFleetActionDefinition
{
    #region Constructors
	public InitiateAnomalyReductionEmpireActionFleetActionDefinition()
		: base()
	{
	}

	#endregion

    #region Methods

    /// <summary>
    /// Loaded from the database on first read into the base class field, then reused.
    /// </summary>
    protected override IConstructible[] ConstructibleDefinitions
    {
        get
        {
            if(this.constructibleDefinitions == null)
            {
                IDatabase<global::AnomalyReductionDefinition> database = Databases.GetDatabase<global::AnomalyReductionDefinition>();
                Game.AssertNotNull(database);
                this.constructibleDefinitions = database.GetValues();
            }

            return this.constructibleDefinitions;
        }
    }

    /// <summary>
    /// Skips the availability check when planet is null. When empire is null, no prerequisites are
    /// evaluated and the result is true.
    /// </summary>
    public override bool CheckConstructible(Empire empire, IConstructible constructible, Planet planet, List<FailureInfo> failureInfos)
    {
        if (planet != null && constructible.IsAvailableOnContext(empire, planet) == false)
        {
            return false;
        }

        // The shared prerequisite context is locked for the whole evaluation and is emptied before
        // each exit, so no empire state remains in it for the next caller.
        lock (this.prerequisiteContext)
        {
			if (empire != null)
			{
                this.prerequisiteContext.SimulationObject = empire.SimulationObject;
				this.prerequisiteContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
				if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, constructible, constructible, failureInfos) == false)
				{
					// Removes the DiscardFlag entries from failureInfos after a failed check.
					FailureInfo.Remove(FailureInfo.DiscardFlag, failureInfos);

					this.prerequisiteContext.SimulationObject = null;
					this.prerequisiteContext.InterpreterContext.Clear();
					return false;
				}
			}

			this.prerequisiteContext.SimulationObject = null;
			this.prerequisiteContext.InterpreterContext.Clear();
		}
        return true;
    }

    /// <summary>
    /// Sums the empire's docked fleets at the fleet's node, counting other fleets at
    /// SecondaryFleetProductionMultiplier. For example, own net 10, another fleet 20 and multiplier
    /// 0.5 give net 20, and a cost of 50 gives ceil(2.5) = 3 turns.
    /// </summary>
    public int GetEstimatedTurns(Fleet fleet, IConstructible constructible)
    {
        Empire empire = fleet.Empire;
        Game.AssertNotNull(empire);

        GameNode node = fleet.GetGameNode();
        Game.AssertNotNull(node);

        ReduceAnomalyEmpireLocalActionDefinition reduceAnomalyEmpireLocalActionDefinition = EntityActionDefinition.GetEntityActionDefinition(this.EmpireLocalActionReference) as ReduceAnomalyEmpireLocalActionDefinition;
        Game.AssertNotNull(reduceAnomalyEmpireLocalActionDefinition);

        float net = 0.0f;
        for (int i = 0; i < node.DockedEntities.Count; i++)
        {
            Fleet fleetInNode = (Fleet)node.DockedEntities[i];
            // Other empires' fleets at the node contribute nothing.
            if (fleetInNode.Empire != empire)
            {
                continue;
            }

            if (fleet == fleetInNode)
            {
                net += fleetInNode.GetPropertyValue(reduceAnomalyEmpireLocalActionDefinition.NetPropertyName);
            }
            else
            {
                net += fleetInNode.GetPropertyValue(reduceAnomalyEmpireLocalActionDefinition.NetPropertyName) * reduceAnomalyEmpireLocalActionDefinition.SecondaryFleetProductionMultiplier;
            }
        }

        // With no positive production, int.MaxValue is returned to mean the reduction never
        // completes.
        if (net <= 0.0f)
        {
            return int.MaxValue;
        }

        float productionCost = reduceAnomalyEmpireLocalActionDefinition.GetProductionCost(constructible, empire);

        // The float division is rounded up, so any remaining fraction counts as a full turn.
        int numberOfTurns = (int)Math.Ceiling((double)(productionCost / net));

        return numberOfTurns;
    }

    protected override bool CheckPlanet(Empire empire, Fleet fleet, Planet planet, List<FailureInfo> failureInfos)
    {
        if (base.CheckPlanet(empire, fleet, planet, failureInfos) == false)
        {
            return false;
        }

        // Only one anomaly reduction can run on a planet at a time.
        if (planet.IsBeingAnomalyReduced())
        {
            FailureInfo.Add(FailureFlags.PlanetIsBeingAnomalyReduced, failureInfos);
            return false;
        }

        return true;
    }

    protected override bool CheckNode(Empire empire, Fleet fleet, StarSystemNode starSystemNode, List<FailureInfo> failureInfos)
    {
        if (base.CheckNode(empire, fleet, starSystemNode, failureInfos) == false)
        {
            return false;
        }

        // This check is per empire: it blocks the empire only when it is already reducing in this
        // system.
        if (starSystemNode.IsBeingAnomalyReducedByEmpire(empire))
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingAnomalyReduced, failureInfos);
            return false;
        }

        return true;
    }
    #endregion
}
