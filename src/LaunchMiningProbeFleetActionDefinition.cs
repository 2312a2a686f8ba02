/*
 * Definition of the action that launches a mining probe onto an uncolonized planet in the fleet's
 * current system. GetAvailableContext walks the system's planets in order and returns a context
 * for the first one that passes both CheckPlanet and CheckContext. CheckPlanet rejects colonized
 * planets, pirate lair systems and planets that already have a probe. It accepts planets that have
 * a minable deposit, or any planet at all when hasFIDSModule is true.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor;

[XmlRoot("LaunchMiningProbeFleetAction")]
[XmlType("LaunchMiningProbeFleetAction")]
public class LaunchMiningProbeFleetActionDefinition : FleetActionWithFeedbackDefinition
{
    public override bool IsContextNeeded
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return true; }
    }

    public override bool ConsiderForIdleFleets
    {
        get
        {
            return true;
        }
    }

    [XmlElement("MovementCostFormula")]
    public FleetActionMovementCost MovementCost { get; private set; }

    public override EntityActionContext GetAvailableContext(IEntityActionInitiator initiator, List<FailureInfo> failureInfos)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == (Fleet)null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
            {
                initiator.GetType()
            });
        }
        // hasFIDSModule is true when the fleet's MiningProbePlanetStatsMultiplier is above zero.
        // It lifts the resource deposit requirement in CheckPlanet.
        bool hasFIDSModule = fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbePlanetStatsMultiplier) > 0f;
        StarSystemNode starSystemNode = fleet.GetGameNode() as StarSystemNode;
        if (starSystemNode == (StarSystemNode)null || starSystemNode.Planets.Count == 0 || !starSystemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            FailureInfo.Add(FailureFlags.NodeIsNotStarSystem, failureInfos);
            return null;
        }
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet planet = starSystemNode.Planets[i];
            if (this.CheckPlanet(fleet.Empire, planet, hasFIDSModule, failureInfos))
            {
                EntityActionContext entityActionContext = new EntityActionContext_Planet(planet);
                // CheckPlanet has already passed at this point, but CheckContext also runs the
                // base checks and repeats the planet check before a context is returned.
                if (this.CheckContext(fleet, entityActionContext, failureInfos))
                {
                    FailureInfo.Clear(failureInfos);
                    return entityActionContext;
                }
            }
        }
        return null;
    }

    public override EntityAction BuildEntityAction(ulong entityActionID, IEntityActionInitiator initiator, EntityActionContext context)
    {
        EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
        if (entityActionContext_Planet == null)
        {
            Game.LogWarning("The EntityAction could not be created because the context is not a EntityActionContext_Planet", new object[0]);
            return null;
        }
        if (!(initiator is Fleet))
        {
            Game.LogWarning("The EntityAction could not be created because the initiator is not a Fleet", new object[0]);
            return null;
        }
        EntityAction entityAction = new LaunchMiningProbeFleetAction(entityActionID, this, initiator as Fleet, context as EntityActionContext_Planet);
        return entityAction;
    }

    /// <summary>
    /// Accepts a Planet or a ulong GUID that resolves to a Planet. An empty array, another type or
    /// a failed lookup logs a warning and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length > 0)
        {
            if (parameters[0] is Planet)
            {
                return new EntityActionContext_Planet((Planet)parameters[0]);
            }
            if (parameters[0] is ulong)
            {
                GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
                Planet planet;
                IGameEntityRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
                if (service.TryGetValue<Planet>(gameEntityGUID, out planet))
                {
                    return new EntityActionContext_Planet(planet);
                }
            }
        }
        Game.LogWarning("The given parameters did not allow the function to build the requested context.", new object[0]);
        return null;
    }

    protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfos = null, StaticString flag = null)
    {
        if (!base.CheckInitiator(initiator, failureInfos, flag))
        {
            return false;
        }
        Fleet fleet = initiator as Fleet;
        Game.AssertNotNull(fleet);
        if (!fleet.Position.IsInOrbit)
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return false;
        }
        return this.MovementCost.CheckInitiator(fleet, this, failureInfos);
    }

    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }
        Fleet fleet = initiator as Fleet;
        // A non-fleet initiator gets hasFIDSModule false, so the deposit requirement applies in
        // full.
        bool hasFIDSModule = fleet != (Fleet)null && fleet.GetPropertyValue(SimulationProperties.Fleet.MiningProbePlanetStatsMultiplier) > 0f;
        EntityActionContext_Planet entityActionContext_Planet = context as EntityActionContext_Planet;
        if (entityActionContext_Planet == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_Planet (type = {0})", new object[]
            {
                context.GetType()
            });
        }
        return this.CheckPlanet(initiator.GetEmpire(), entityActionContext_Planet.Planet, hasFIDSModule, failureInfos);
    }

    private bool CheckPlanet(Empire empire, Planet planet, bool hasFIDSModule, List<FailureInfo> failureInfos)
    {
        // Order matters for the reported reason: colonization, then a pirate lair colony (also
        // reported as PlanetAlreadyColonized), then an existing probe, then the deposits.
        if (planet.IsColonized)
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
            return false;
        }
        IColonizedStarSystemRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(service);
        ColonizedStarSystem colonizedStarSystem;
        if (service.TryGetColony(planet.StarSystemNode.NodePosition, out colonizedStarSystem) && colonizedStarSystem is PirateLair)
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
            return false;
        }
        if (planet.MiningProbe != null)
        {
            // An existing probe of this empire reports YouAlreadyHaveAMiningProbeHere. A probe of
            // another empire reports EmpireAlreadyHasAMiningProbeHere together with that empire's
            // leader and faction label.
            if (planet.MiningProbe.Empire == empire)
            {
                FailureInfo.Add(FailureFlags.YouAlreadyHaveAMiningProbeHere, failureInfos);
            }
            else
            {
                GuiEmpire miningProbeOwner = new GuiEmpire(planet.MiningProbe.Empire);
                FailureInfo.Add(FailureFlags.EmpireAlreadyHasAMiningProbeHere, miningProbeOwner.GetLeaderAndFaction(empire, false, true), failureInfos);
            }
            return false;
        }
        // Once the earlier checks pass, hasFIDSModule makes any planet valid, whatever its
        // deposits.
        if (hasFIDSModule)
        {
            return true;
        }
        // The first non-strategic deposit, or the first strategic deposit the empire can exploit,
        // succeeds and clears failures left by earlier deposits. Example: a strategic deposit the
        // empire cannot exploit, then a common one, succeeds on the second.
        for (int i = 0; i < planet.ResourceDeposits.Count; i++)
        {
            ResourceDeposit resourceDeposit = planet.ResourceDeposits[i];
            if (resourceDeposit.Definition.SubCategory != ResourceDeposit.Strategic)
            {
                FailureInfo.Clear(failureInfos);
                return true;
            }
            if (DepartmentOfTheTreasury.CanExploitResourceDeposit(resourceDeposit.Definition.Name, resourceDeposit.Definition.Rarity, empire, failureInfos)) {
                FailureInfo.Clear(failureInfos);
                return true;
            }
        }
        // Also reached when the planet has no deposits at all, in which case no failure entry is
        // added.
        return false;
    }
}
