/*
 * Works out whether a fleet can start a planet-construction empire action in its current star
 * system, and builds and validates the context that names a target planet and a constructible by
 * name. Checks run in a fixed order: node, then planet, then constructible. CheckNode, CheckPlanet
 * and CheckConstructible are the hooks that subclasses narrow. The fleet-wide GetAvailableContext
 * checks constructibles in two passes: first against the empire alone, then against each planet
 * alone, using constructiblesCache as a per-call buffer. The guarding overrides block the action
 * where another empire or a citadel guards the node, unless the diplomatic relation grants
 * GuardProtect.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor;

public abstract class InitiatePlanetConstructionEmpireActionFleetActionDefinition : InitiateEmpireActionFleetActionDefinition
{
    /// <summary>
    /// Backing array for a subclass's ConstructibleDefinitions getter, which fills it once and
    /// returns the same array on later calls.
    /// </summary>
    protected IConstructible[] constructibleDefinitions;

    /// <summary>
    /// Scratch list that is only valid within a single call. GetAvailableContext stores the
    /// constructibles that passed the empire-only check here, and the terraformation getter also
    /// uses it as a temporary buffer and empties it afterwards.
    /// </summary>
    protected List<IConstructible> constructiblesCache = new List<IConstructible>();

    /// <summary>
    /// One prerequisite context shared by every call on this definition. The terraformation check
    /// locks on it while it sets the simulation object and interpreter entries.
    /// </summary>
    protected PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    protected abstract IConstructible[] ConstructibleDefinitions { get; }

    /// <summary>
    /// Either empire or planet may be null; callers in this class use that to check one side at a
    /// time. They pass a null failureInfos when they only need a yes or no.
    /// </summary>
    public abstract bool CheckConstructible(Empire empire, IConstructible constructible, Planet planet, List<FailureInfo> failureInfos);

    public override bool IsContextNeeded
    {
        get { return true; }
    }

    public override bool IsAbleToFindAvailableContexts
    {
        get { return true; }
    }

    /// <summary>
    /// Runs the node, planet and constructible checks without collecting failures. Returns a
    /// context for the first definition, in array order, that passes for both the fleet's empire
    /// and this planet, or null if none passes.
    /// </summary>
    public EntityActionContext_PlanetConstructible GetAvailableContext(Fleet fleet, Planet planet)
    {
        if (!this.CheckNode(fleet.Empire, fleet, planet.StarSystemNode, null))
        {
            return null;
        }
        if (!this.CheckPlanet(fleet.Empire, fleet, planet, null))
        {
            return null;
        }
        IConstructible[] constructibleDefinitions = this.ConstructibleDefinitions;
        for (int i = 0; i < constructibleDefinitions.Length; i++)
        {
            IConstructible constructible = constructibleDefinitions[i];
            if (this.CheckConstructible(fleet.Empire, constructible, planet, null))
            {
                return new EntityActionContext_PlanetConstructible(planet, constructible.Name);
            }
        }
        return null;
    }

    /// <summary>
    /// Lazy iterator, so none of the checks run until it is enumerated. It yields every definition
    /// that passes for this empire and planet, reading ConstructibleDefinitions again on each step.
    /// </summary>
    public IEnumerable<IConstructible> GetAvailableConstructiblesForEmpire(Empire empire, Planet planet)
    {
        if (!CheckNode(empire, null, planet.StarSystemNode, null))
        {
            yield break;
        }
        if (!CheckPlanet(empire, null, planet, null))
        {
            yield break;
        }
        int cindex = 0;
        while (cindex < ConstructibleDefinitions.Length)
        {
            IConstructible constructible = this.ConstructibleDefinitions[cindex];
            if (CheckConstructible(empire, constructible, planet, null))
            {
                yield return constructible;
            }
            cindex++;
        }
    }

    /// <summary>
    /// Same as GetAvailableConstructiblesForEmpire, except that the fleet is passed to the node and
    /// planet checks. CheckPlanet therefore also requires the fleet to sit in the planet's own
    /// system.
    /// </summary>
    public IEnumerable<IConstructible> GetAvailableConstructibles(Fleet fleet, Planet planet)
    {
        if (!CheckNode(fleet.Empire, fleet, planet.StarSystemNode, null))
        {
            yield break;
        }
        if (!CheckPlanet(fleet.Empire, fleet, planet, null))
        {
            yield break;
        }
        int cindex = 0;
        while (cindex < ConstructibleDefinitions.Length)
        {
            IConstructible constructible = this.ConstructibleDefinitions[cindex];
            if (CheckConstructible(fleet.Empire, constructible, planet, null))
            {
                yield return constructible;
            }
            cindex++;
        }
    }

    /// <summary>
    /// Finds any valid planet and constructible pair in the fleet's current system. Constructibles
    /// are filtered once against the empire with no planet. The planets are then walked in list
    /// order, and each one that passes CheckPlanet is tried against only those survivors, with no
    /// empire. The first match becomes the context.
    /// </summary>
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
        StarSystemNode starSystemNode = fleet.GetGameNode() as StarSystemNode;
        // A fleet outside a star system, in a system with no planets, or where its empire cannot
        // see the planets fails here with FleetNotInOrbit before any other check.
        if (starSystemNode == (StarSystemNode)null || starSystemNode.Planets.Count == 0 || !starSystemNode.PlanetsVisibility[fleet.Empire.Index])
        {
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return null;
        }
        if (!this.CheckNode(fleet.Empire, fleet, starSystemNode, failureInfos))
        {
            return null;
        }
        // The clear must come before the loop fills the list. Reading ConstructibleDefinitions on
        // first access may borrow the same list as a buffer, and it leaves the list empty.
        constructiblesCache.Clear();
        IConstructible[] constructibleDefinitions = this.ConstructibleDefinitions;
        for (int i = 0; i < constructibleDefinitions.Length; i++)
        {
            IConstructible constructible = constructibleDefinitions[i];
            // A null planet limits the subclass check to the tag filter and the empire-side
            // prerequisites, so this pass costs one check per definition rather than one per
            // planet.
            if (this.CheckConstructible(fleet.Empire, constructible, null, failureInfos))
            {
                constructiblesCache.Add(constructible);
            }
        }
        if (constructiblesCache.Count == 0)
        {
            // No definition passed for this empire, so DiscardFlag is added and no planet is
            // tried.
            FailureInfo.Add(FailureInfo.DiscardFlag, failureInfos);
            return null;
        }
        List<Planet> planets = starSystemNode.Planets;
        for (int j = 0; j < planets.Count; j++)
        {
            Planet planet = planets[j];
            if (this.CheckPlanet(fleet.Empire, fleet, planet, failureInfos))
            {
                for (int k = 0; k < constructiblesCache.Count; k++)
                {
                    IConstructible cachedConstructible = constructiblesCache[k];
                    // The empire side already passed in the first pass, so only the planet side is
                    // checked here. Example: of 3 definitions only D2 passes for the empire;
                    // planet A fails CheckPlanet, so planet B is tried with D2 alone and the
                    // result is (B, D2.Name) if D2 passes on B.
                    if (this.CheckConstructible(null, cachedConstructible, planet, null))
                    {
                        return new EntityActionContext_PlanetConstructible(planet, cachedConstructible.Name);
                    }
                }
            }
        }
        // Reached when no planet and cached constructible pair matches. Any failures that
        // CheckPlanet recorded along the way stay in failureInfos.
        return null;
    }

    /// <summary>
    /// parameters[0] is a Planet or a ulong entity GUID, and parameters[1] is the constructible
    /// name as a StaticString or string. If the GUID lookup fails or a value has another type, the
    /// context is still built with a null planet or a null name. Fewer than two parameters logs a
    /// warning and returns null.
    /// </summary>
    public override EntityActionContext BuildEntityActionContext(IEntityActionInitiator initiator, params object[] parameters)
    {
        if (parameters.Length >= 2)
        {
            Planet planet = null;
            if (parameters[0] is Planet)
            {
                planet = (Planet)parameters[0];
            }
            else if (parameters[0] is ulong)
            {
                GameEntityGUID gameEntityGUID = (GameEntityGUID)((ulong)parameters[0]);
                IGameEntityRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
                service.TryGetValue<Planet>(gameEntityGUID, out planet);
            }
            StaticString constructibleName = null;
            if (parameters[1] is StaticString)
            {
                constructibleName = (StaticString)parameters[1];
            }
            else if (parameters[1] is string)
            {
                constructibleName = (string)parameters[1];
            }
            return new EntityActionContext_PlanetConstructible(planet, constructibleName);
        }
        Game.LogWarning("The parameters did not allow to build a context for {0}.", new object[]
        {
            base.GetType()
        });
        return null;
    }

    /// <summary>
    /// Type mismatches for the initiator or the context throw rather than report a failure. After
    /// the base, planet and node checks, the context's name is matched against
    /// ConstructibleDefinitions. A name that matches no definition returns false without adding any
    /// failure entry.
    /// </summary>
    protected override bool CheckContext(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        if (!base.CheckContext(initiator, context, failureInfos))
        {
            return false;
        }
        Fleet fleet = initiator as Fleet;
        if (fleet == (Fleet)null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
            {
                initiator.GetType()
            });
        }
        EntityActionContext_PlanetConstructible entityActionContext_PlanetConstructible = context as EntityActionContext_PlanetConstructible;
        if (entityActionContext_PlanetConstructible == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_PlanetConstructible (type = {0})", new object[]
            {
                context.GetType()
            });
        }
        Planet planet = entityActionContext_PlanetConstructible.Planet;
        // CheckPlanet and CheckNode both dereference the planet, so a context built from a failed
        // GUID lookup stops here.
        Game.AssertNotNull(planet);
        if (!this.CheckPlanet(fleet.Empire, fleet, planet, failureInfos))
        {
            return false;
        }
        if (!this.CheckNode(fleet.Empire, fleet, planet.StarSystemNode, failureInfos))
        {
            return false;
        }
        IConstructible constructible = null;
        IConstructible[] constructibleDefinitions = this.ConstructibleDefinitions;
        for (int i = 0; i < constructibleDefinitions.Length; i++)
        {
            if (constructibleDefinitions[i].Name == entityActionContext_PlanetConstructible.ConstructibleName)
            {
                constructible = constructibleDefinitions[i];
                break;
            }
        }
        return constructible != null && this.CheckConstructible(fleet.Empire, constructible, planet, failureInfos);
    }

    /// <summary>
    /// When a fleet is given it must be at the planet's node position; a mismatch returns false
    /// with no failure flag. With a null fleet the position test is skipped. A planet or system
    /// that is being colonized reports PlanetAlreadyColonized.
    /// </summary>
    protected virtual bool CheckPlanet(Empire empire, Fleet fleet, Planet planet, List<FailureInfo> failureInfos)
    {
        if (fleet != (Fleet)null && fleet.NodePosition != planet.StarSystemNode.NodePosition)
        {
            return false;
        }
        if (planet.IsBeingColonized() || planet.StarSystemNode.IsBeingColonized())
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Never adds a failure entry. It reads planet visibility through the fleet's empire index
    /// rather than the empire parameter, so a null fleet makes it return false.
    /// </summary>
    protected virtual bool CheckNode(Empire empire, Fleet fleet, StarSystemNode starSystemNode, List<FailureInfo> failureInfos)
    {
        return starSystemNode != (StarSystemNode)null && fleet != (Fleet)null && starSystemNode.PlanetsVisibility != null && starSystemNode.Planets.Count != 0 && starSystemNode.PlanetsVisibility[fleet.Empire.Index];
    }

    protected override bool CheckInitiatorGuardingEmpire(Fleet fleet, GameNode gameNode, List<FailureInfo> failureInfos = null)
    {
        // A guarding index of -1 skips the check, as does a guard from the fleet's own empire. Any
        // other guard blocks the action with NodeIsBeingGuarded unless the relation with that
        // empire has GuardProtect.
        if (gameNode.GuardingEmpireIndex != -1 && gameNode.GuardingEmpireIndex != fleet.Empire.Index)
        {
            DepartmentOfForeignAffairs agency = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
            DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(gameNode.GuardingEmpireIndex);
            if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.GuardProtect))
            {
                FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Resolves the node from the context entity: a GameNode is used directly, a Curiosity through
    /// GetNode, and a Planet through its star system. A citadel and a guarding empire then need
    /// GuardProtect in turn.
    /// </summary>
    protected override bool CheckFleetGuardingNode(IEntityActionInitiator initiator, EntityActionContext context, List<FailureInfo> failureInfos = null)
    {
        Fleet fleet = initiator as Fleet;
        if (fleet == (Fleet)null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The initiator is not a Fleet (type = {0})", new object[]
            {
                context.GetType()
            });
        }
        EntityActionContext_IGameEntity entityActionContext_IGameEntity = context as EntityActionContext_IGameEntity;
        if (entityActionContext_IGameEntity == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The context is not an EntityActionContext_IGameEntity (type = {0})", new object[]
            {
                context.GetType()
            });
        }
        GameNode gameNode = null;
        if (entityActionContext_IGameEntity.IGameEntity is GameNode)
        {
            gameNode = (entityActionContext_IGameEntity.IGameEntity as GameNode);
        }
        else if (entityActionContext_IGameEntity.IGameEntity is Curiosity)
        {
            gameNode = (entityActionContext_IGameEntity.IGameEntity as Curiosity).GetNode();
        }
        else if (entityActionContext_IGameEntity.IGameEntity is Planet)
        {
            gameNode = (entityActionContext_IGameEntity.IGameEntity as Planet).StarSystemNode;
        }
        if (gameNode.GuardingEmpireIndex != -1)
        {
            DepartmentOfForeignAffairs agency = fleet.Empire.GetAgency<DepartmentOfForeignAffairs>();
            // The citadel test runs before the own-empire test, so a citadel belonging to another
            // empire blocks the action even where the guarding index is the fleet's own empire.
            if (gameNode.IsGuardedByCitadel)
            {
                DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(gameNode.CitadelEmpire);
                if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.GuardProtect))
                {
                    FailureInfo.Add(FailureFlags.NodeIsBeingGuardedByCitadel, failureInfos);
                    return false;
                }
            }
            if (gameNode.GuardingEmpireIndex != fleet.Empire.Index)
            {
                DiplomaticRelation guardingEmpireRelation = agency.GetDiplomaticRelation(gameNode.GuardingEmpireIndex);
                if (!guardingEmpireRelation.HasAbility(DiplomaticAbilityDefinition.Names.GuardProtect))
                {
                    FailureInfo.Add(FailureFlags.NodeIsBeingGuarded, failureInfos);
                    return false;
                }
            }
        }
        return true;
    }
}
