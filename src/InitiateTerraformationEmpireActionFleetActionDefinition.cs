/*
 * Terraformation fleet action built on the planet-construction base. Its definitions are every
 * PlanetTerraformationDefinition in the industry constructible database, loaded on first access. A
 * constructible must pass a tag filter and then the planet-side and empire-side prerequisites.
 * Planet and node checks add terraformation and colonization conflicts. GetEstimatedTurns divides
 * the production cost by the combined net production of the empire's fleets docked at the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor;

[XmlRoot("InitiateTerraformationEmpireActionFleetAction")]
[XmlType("InitiateTerraformationEmpireActionFleetAction")]
public class InitiateTerraformationEmpireActionFleetActionDefinition : InitiatePlanetConstructionEmpireActionFleetActionDefinition
{
    /// <summary>
    /// Terraformation excludes constructibles with this tag and the restoration subclass requires
    /// it, so the two actions offer disjoint sets.
    /// </summary>
    public static readonly StaticString DestroyedTag = "PlanetTerraformationFromDestroyed";

    public static readonly StaticString InvalidTag = "PlanetTerraformationOnlyViaSystem";

    /// <summary>
    /// These two flags are passed to the prerequisite helper, one for the planet-side check and one
    /// for the empire-side check, so each pass carries its own flag.
    /// </summary>
    private static readonly StaticString PlanetCheckFlag = "CheckOnPlanet";

    private static readonly StaticString EmpireCheckFlag = "CheckOnEmpire";

    public virtual StaticString NetPropertyName
    {
        get { return SimulationProperties.Fleet.NetTerraformationProduction; }
    }

    protected override IConstructible[] ConstructibleDefinitions
    {
        get
        {
            // Built once: matching database elements are gathered in constructiblesCache, copied
            // to an array, and the list is cleared so callers find it empty again.
            if (this.constructibleDefinitions == null)
            {
                IDatabase<IndustryConstructibleElement> database = Databases.GetDatabase<IndustryConstructibleElement>(false);
                Game.AssertNotNull(database);
                foreach (IndustryConstructibleElement industryConstructibleElement in database)
                {
                    if (industryConstructibleElement is PlanetTerraformationDefinition)
                    {
                        this.constructiblesCache.Add(industryConstructibleElement);
                    }
                }
                this.constructibleDefinitions = this.constructiblesCache.ToArray<IConstructible>();
                this.constructiblesCache.Clear();
            }
            return this.constructibleDefinitions;
        }
    }

    /// <summary>
    /// Virtual so that subclasses can swap the filter. Here any constructible carrying InvalidTag
    /// or DestroyedTag is rejected.
    /// </summary>
    public virtual bool CheckConstructibleTags(IConstructible constructible)
    {
        Tags tags = constructible.Tags;
        if (tags.Contains(InitiateTerraformationEmpireActionFleetActionDefinition.InvalidTag))
        {
            return false;
        }
        if (tags.Contains(InitiateTerraformationEmpireActionFleetActionDefinition.DestroyedTag))
        {
            return false;
        }
        return true;
    }

    public override bool CheckConstructible(Empire empire, IConstructible constructible, Planet planet, List<FailureInfo> failureInfos)
    {
        if (!this.CheckConstructibleTags(constructible))
        {
            return false;
        }
        // The lock guards the shared prerequisiteContext, which every call fills and empties. The
        // planet pass runs first and the empire pass second; a null planet or null empire skips
        // its pass.
        lock (this.prerequisiteContext)
        {
            if (planet != (Planet)null)
            {
                this.prerequisiteContext.SimulationObject = planet.SimulationObject;
                this.prerequisiteContext.Register(global::Cyrotor.Unity.Framework.InterpreterContext.ContextName, planet.SimulationObject);
                if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, (IPrerequisiteProvider)constructible, (IMetaPrerequisiteProvider)constructible, failureInfos, new string[]
                {
                    InitiateTerraformationEmpireActionFleetActionDefinition.PlanetCheckFlag
                }))
                {
                    // Any DiscardFlag entry is dropped from failureInfos before returning false.
                    // The simulation object and interpreter entries are then reset so the next
                    // call starts empty.
                    FailureInfo.Remove(FailureInfo.DiscardFlag, failureInfos);
                    this.prerequisiteContext.SimulationObject = null;
                    this.prerequisiteContext.InterpreterContext.Clear();
                    return false;
                }
            }
            if (empire != (Empire)null)
            {
                this.prerequisiteContext.SimulationObject = ((SimulationObjectWrapper)empire).SimulationObject;
                this.prerequisiteContext.Register(global::Cyrotor.Unity.Framework.InterpreterContext.ContextName, ((SimulationObjectWrapper)empire).SimulationObject);
                if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, (IPrerequisiteProvider)constructible, (IMetaPrerequisiteProvider)constructible, failureInfos, new string[]
                {
                    InitiateTerraformationEmpireActionFleetActionDefinition.EmpireCheckFlag
                }))
                {
                    FailureInfo.Remove(FailureInfo.DiscardFlag, failureInfos);
                    this.prerequisiteContext.SimulationObject = null;
                    this.prerequisiteContext.InterpreterContext.Clear();
                    return false;
                }
            }
            // Reset on the success path as well, so the context never keeps a planet or empire
            // object between calls.
            this.prerequisiteContext.SimulationObject = null;
            this.prerequisiteContext.InterpreterContext.Clear();
        }
        return true;
    }

    public int GetEstimatedTurns(Fleet fleet, IConstructible constructible)
    {
        Empire empire = fleet.Empire;
        Game.AssertNotNull(empire);
        GameNode gameNode = fleet.GetGameNode();
        Game.AssertNotNull(gameNode);
        // Multipliers and the production cost come from the local action definition named by
        // EmpireLocalActionReference.
        PlanetConstructionEmpireLocalActionDefinition planetConstructionEmpireLocalActionDefinition = EntityActionDefinition.GetEntityActionDefinition(EmpireLocalActionReference) as PlanetConstructionEmpireLocalActionDefinition;
        Game.AssertNotNull(planetConstructionEmpireLocalActionDefinition);
        float totalNetProduction = 0f;
        // Only fleets of the same empire count. The initiating fleet adds its full net production
        // and every other fleet is scaled by SecondaryFleetProductionMultiplier. Example: own
        // fleet 10, one ally fleet 20 with multiplier 0.5, total 20.
        for (int i = 0; i < gameNode.DockedEntities.Count; i++)
        {
            Fleet dockedFleet = gameNode.DockedEntities[i];
            if (dockedFleet.Empire == empire)
            {
                if (fleet == dockedFleet)
                {
                    totalNetProduction += dockedFleet.GetPropertyValue(this.NetPropertyName);
                }
                else
                {
                    totalNetProduction += dockedFleet.GetPropertyValue(this.NetPropertyName) * planetConstructionEmpireLocalActionDefinition.SecondaryFleetProductionMultiplier;
                }
            }
        }
        if (totalNetProduction <= 0f)
        {
            // Without any production the turn count is int.MaxValue, and the division below is
            // never reached.
            return 2147483647;
        }
        float productionCost = planetConstructionEmpireLocalActionDefinition.GetProductionCost(constructible, empire);
        // Rounded up, so a partial turn counts as a whole one: cost 50 over production 20 is 2.5,
        // which becomes 3 turns.
        return (int)Math.Ceiling((double)(productionCost / totalNetProduction));
    }

    protected override bool CheckPlanet(Empire empire, Fleet fleet, Planet planet, List<FailureInfo> failureInfos)
    {
        // The base checks for fleet position and ongoing colonization run first. This override
        // then rejects planets already being terraformed or already colonized.
        if (!base.CheckPlanet(empire, fleet, planet, failureInfos))
        {
            return false;
        }
        if (planet.IsBeingTerraformed())
        {
            FailureInfo.Add(FailureFlags.PlanetIsBeingTerraformed, failureInfos);
            return false;
        }
        if (planet.IsColonized)
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
            return false;
        }
        return true;
    }

    protected override bool CheckNode(Empire empire, Fleet fleet, StarSystemNode starSystemNode, List<FailureInfo> failureInfos)
    {
        if (!base.CheckNode(empire, fleet, starSystemNode, failureInfos))
        {
            return false;
        }
        // On top of the base node checks, the system is rejected while the given empire is already
        // terraforming there.
        if (starSystemNode.IsBeingTerraformedByEmpire(empire))
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingTerraformed, failureInfos);
            return false;
        }
        return true;
    }
}
