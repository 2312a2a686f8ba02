/*
 * Validates and applies empire orders for spaceport destinations, system supervisors, curiosities,
 * improvements and traitor populations. Most orders come as a pair: a bool preprocessor that
 * checks the order and writes chosen values into it, and an IEnumerator processor that looks the
 * entities up again and applies the change. The processors read back fields that their
 * preprocessors fill in, such as generated GUIDs, the chosen planet and the population affinity,
 * so the preprocessor has to run first. Each processor logs a failure and ends with yield break
 * instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Utilities;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
    /// <summary>
    /// Sets where a colonized star system's spaceport sends things. The system GUID must be valid
    /// and must resolve, and the system must have a spaceport. A destination GUID equal to
    /// GameEntityGUID.Zero means no destination, and SetDestination then receives null.
    /// </summary>
    private IEnumerator SetSpaceportDestinationProcessor(OrderSetSpaceportDestination order)
    {
        IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
        // An invalid GUID ends the coroutine before any repository lookup is made.
        if (!order.SpaceportStarSystemGUID.IsValid)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystemGUID GUID is invalid", new object[]
            {
                base.Empire,
                ((object)order).GetType()
            });
            yield break;
        }

        ColonizedStarSystem spaceportStarSystem;
        if (!repositoryService.TryGetValue(order.SpaceportStarSystemGUID, out spaceportStarSystem))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: SpaceportStarSystem '{2}' cannot be found", new object[]
            {
                base.Empire,
                ((object)order).GetType(),
                order.SpaceportStarSystemGUID
            });
            yield break;
        }

        // Resolving the system is not enough, because the destination is stored on its Spaceport
        // object.
        if (spaceportStarSystem.Spaceport == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: StarSystem '{2}' has no spaceport", new object[]
            {
                base.Empire,
                ((object)order).GetType(),
                order.SpaceportStarSystemGUID
            });
            yield break;
        }

        ColonizedStarSystem destinationStarSystem = null;
        // The lookup only runs for a non-zero GUID, so Zero leaves destinationStarSystem null on
        // purpose. A non-zero GUID that cannot be found aborts the order instead of clearing the
        // destination.
        if ((order.DestinationStarSystemGUID != GameEntityGUID.Zero) && (!repositoryService.TryGetValue(order.DestinationStarSystemGUID, out destinationStarSystem)))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: DestinationStarSystem '{2}' cannot be found", new object[]
            {
                base.Empire,
                ((object)order).GetType(),
                order.DestinationStarSystemGUID
            });
            yield break;
        }

        // destinationStarSystem may be null here when the order carried GameEntityGUID.Zero.
        spaceportStarSystem.Spaceport.SetDestination(destinationStarSystem);
    }

    /// <summary>
    /// Accepts a supervisor change only for a ColonizedStarSystem that exists and belongs to this
    /// empire, and only when any named definition exists. An empty definition name is accepted, and
    /// the processor then removes the current supervisor without adding a new one.
    /// </summary>
    private bool SetSystemSupervisorPreprocessor(OrderSetSystemSupervisor order)
    {
        if (!order.StarSystemGUID.IsValid)
        {
            Game.LogError("Preprocessor failed because the GUID is not valid.");
            return false;
        }

        IGameEntity entity;
        if (!this.gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out entity))
        {
            Game.LogWarning("Preprocessor failed because the entity #{0} could no be found in the repository.", new object[] { order.StarSystemGUID });
            return false;
        }

        ColonizedStarSystem starSystem = entity as ColonizedStarSystem;
        if(starSystem == null)
        {
            Game.LogError("Preprocessor failed because the game entity #{0} is not of type ColonizedStarSystem.", new object[] { order.StarSystemGUID });
            return false;
        }

        // Ownership is checked only here; the processor below does not repeat this test.
        if(starSystem.Empire != this.empire)
        {
            Game.LogWarning("Preprocessor failed because the star system #{0} is not owned by empire #{1}", new object[] { starSystem.GUID, this.empire.Index });
            return false;
        }

        // Only a non-empty name is looked up, so an empty or null name passes as a request to
        // clear the supervisor.
        if (!StaticString.IsNullOrEmpty(order.SystemSupervisorDefinitionName))
        {
            IDatabase<SystemSupervisorDefinition> database = Databases.GetDatabase<SystemSupervisorDefinition>(false);
            SystemSupervisorDefinition empireMusicDefinition;
            if (!database.TryGetValue(order.SystemSupervisorDefinitionName, out empireMusicDefinition))
            {
                Game.LogWarning("Preprocessor failed because the definition '{0}' could not be found in the database.", new object[] { order.SystemSupervisorDefinitionName });
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Repeats the existence and type checks, then replaces the system's supervisor. The definition
    /// is resolved before the old supervisor is touched, so an unknown name aborts and leaves the
    /// current supervisor in place.
    /// </summary>
    private IEnumerator SetSystemSupervisorProcessor(OrderSetSystemSupervisor order)
    {
        if (!order.StarSystemGUID.IsValid)
        {
            Game.LogError("Processor failed because the GUID is not valid.");
            yield break;
        }

        IGameEntity entity;
        if (!gameEntityRepository.Target.TryGetValue(order.StarSystemGUID, out entity))
        {
            Game.LogWarning("Processor failed because the entity #{0} could no be found in the repository.", new object[] { order.StarSystemGUID });
            yield break;
        }

        ColonizedStarSystem starSystem = entity as ColonizedStarSystem;
        if (starSystem == null)
        {
            Game.LogError("Processor failed because the game entity #{0} is not of type ColonizedStarSystem.", new object[] { order.StarSystemGUID });
            yield break;
        }

        // Stays null when the name is empty, which skips the rebinding step below.
        SystemSupervisorDefinition definition = null;
        if (!StaticString.IsNullOrEmpty(order.SystemSupervisorDefinitionName))
        {
            IDatabase<SystemSupervisorDefinition> database = Databases.GetDatabase<SystemSupervisorDefinition>(false);
            if (!database.TryGetValue(order.SystemSupervisorDefinitionName, out definition))
            {
                Game.LogError("Processor failed because the definition '{0}' could not be found in the database.", new object[] { order.SystemSupervisorDefinitionName });
                yield break;
            }
        }

        // The old supervisor is unbound before the reference is cleared, so it is detached from
        // the system before any replacement is bound.
        if(starSystem.Supervisor != null)
        {
            starSystem.Supervisor.Unbind();
            starSystem.Supervisor = null;
        }

        if(definition != null)
        {
            // A fresh SystemSupervisor is built from the definition, bound to the system, and then
            // asked once for its construction and full-population passes. The two returned results
            // are not read afterwards.
            starSystem.Supervisor = new SystemSupervisor(definition);
            starSystem.Supervisor.Bind(starSystem);
            SystemSupervisor.Result result = starSystem.Supervisor.ProcessConstruction();
            SystemSupervisor.Result result2 = starSystem.Supervisor.ProcessPopulationFull();
        }

        yield break;
    }

    /// <summary>
    /// Checks that the controller GUID resolves to an ICuriosityController. When the order has no
    /// valid CuriosityGUID, it generates one and stores it in the order, so the processor creates
    /// the curiosity under that same GUID.
    /// </summary>
    private bool SpawnCuriosityPreprocessor(OrderSpawnCuriosity order)
    {
        IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(repositoryService);

        IGameEntity entity;
        if (!repositoryService.TryGetValue(order.ControllerGUID, out entity))
        {
            Game.LogError("Preprocessor failed because no entity was found with GUID {0}", order.ControllerGUID);
            return false;
        }

        ICuriosityController controller = entity as ICuriosityController;
        if (controller == null)
        {
            Game.LogError("Preprocessor failed because entity {0} is not an ICuriosityController", entity);
            return false;
        }

        // A valid GUID already on the order is kept as it is; only an invalid one is replaced.
        if (!order.CuriosityGUID.IsValid)
        {
            var guid = repositoryService.GenerateGUID();
            if (!guid.IsValid)
            {
                Game.LogError("Preprocessor failed because curiosity GUID generation failed");
                return false;
            }
            order.CuriosityGUID = guid;
        }

        return true;
    }

    /// <summary>
    /// Looks up the controller again, resolves the curiosity definition by name and adds the
    /// curiosity to the controller. It then applies any empire restriction carried by the order.
    /// </summary>
    private IEnumerator SpawnCuriosityProcessor(OrderSpawnCuriosity order)
    {
        IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(repositoryService);

        IDatabase<CuriosityDefinition> curiositiesDatabase = Databases.GetDatabase<CuriosityDefinition>(false);
        Game.AssertNotNull(curiositiesDatabase);

        IGameEntity entity;
        if (!repositoryService.TryGetValue(order.ControllerGUID, out entity))
        {
            Game.LogError("Preprocessor failed because no entity was found with GUID {0}", order.ControllerGUID);
            yield break;
        }

        ICuriosityController controller = entity as ICuriosityController;
        if (controller == null)
        {
            Game.LogError("Preprocessor failed because entity {0} is not an ICuriosityController", entity);
            yield break;
        }

        // The definition name is checked only here, so an unknown name passes the preprocessor and
        // fails at processing.
        CuriosityDefinition curiosityDefinition;
        if (!curiositiesDatabase.TryGetValue(order.CuriosityDefinitionName, out curiosityDefinition))
        {
            Game.LogError("Processor failed because CuriosityDefinition '{0}' was not found in database", order.CuriosityDefinitionName);
            yield break;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);

        Game game = gameService.Game as Game;
        Game.AssertNotNull(game);

        // The relevance passed to AddCuriosity is the total number of empires in the game.
        int empiresRelevance = game.EmpiresCount;


        Curiosity curiosity = controller.AddCuriosity(order.CuriosityGUID, curiosityDefinition, empiresRelevance, null);
        Game.Log("[Curiosities] Spawned Curiosity #{0} ({1}) on {2}", curiosity.GUID, curiosity.CuriosityDefinition.Name, controller);
        
        // When AuthorizedEmpires is null, RestrictToEmpires is not called at all.
        if (order.AuthorizedEmpires != null)
        {
            curiosity.RestrictToEmpires(order.AuthorizedEmpires);
        }

        yield break;
    }

    /// <summary>
    /// Checks that the target is a ColonizedStarSystem or ColonizedPlanet of this empire and that
    /// the named constructible is an improvement matching that target kind. When the order has no
    /// valid ImprovementGUID, it generates one and writes it into the order.
    /// </summary>
    private bool SpawnImprovementPreprocessor(OrderSpawnImprovement order)
    {
        IGameEntityRepositoryService repositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(repositoryService);

        IGameEntity target = null;
        if (!repositoryService.TryGetValue(order.TargetGUID, out target))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { empire, ((object)order).GetType(), order.TargetGUID });
            return false;
        }

        // At most one of these casts can succeed, which tells the code which kind of target it
        // has.
        ColonizedStarSystem starSystem = target as ColonizedStarSystem;
        ColonizedPlanet planet = target as ColonizedPlanet;

        if (starSystem == null && planet == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a ColonizedStarSystem or ColonizedPlanet", new object[] { empire, ((object)order).GetType(), target });
            return false;
        }

        IConstructibleRepositoryService constructibleRepository = Services.GetService<IConstructibleRepositoryService>();
        Game.AssertNotNull(constructibleRepository);

        IConstructible constructible = null;
        if (!constructibleRepository.TryGetValue(order.ImprovementDefinitionName, out constructible))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve constructible '{2}'", new object[] { empire, ((object)order).GetType(), order.ImprovementDefinitionName });
            return false;
        }

        StarSystemImprovementDefinition starSystemImprovement = constructible as StarSystemImprovementDefinition;
        PlanetImprovementDefinition planetImprovement = constructible as PlanetImprovementDefinition;

        if (starSystemImprovement == null && planetImprovement == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a valid improvement", new object[] { empire, ((object)order).GetType(), constructible });
            return false;
        }

        // A star-system improvement needs a star-system target, and a planet improvement needs a
        // planet target. For example, a PlanetImprovementDefinition aimed at a ColonizedStarSystem
        // fails here.
        if ((starSystemImprovement != null && starSystem == null) || (planetImprovement != null && planet == null))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Inconsistency between improvement and target", new object[] { empire, ((object)order).GetType(), constructible });
            return false;
        }

        // Ownership means membership in this empire's starSystems list; a planet is judged by the
        // star system that contains it.
        if (starSystem != null && !this.starSystems.Contains(starSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not owned by the empire", new object[] { empire, ((object)order).GetType(), starSystem });
            return false;
        }

        if (planet != null && !this.starSystems.Contains(planet.ColonizedStarSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not owned by the empire", new object[] { empire, ((object)order).GetType(), planet });
            return false;
        }

        // As with curiosities, the GUID is fixed here so that the processor can reuse it.
        if (!order.ImprovementGUID.IsValid)
        {
            var guid = repositoryService.GenerateGUID();
            if (!guid.IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[] { empire, ((object)order).GetType() });
                return false;
            }

            order.ImprovementGUID = guid;
        }

        return true;
    }

    /// <summary>
    /// Resolves the target and constructible again, but does not repeat the type-pairing or
    /// ownership checks, and then branches on the kind of target. The order.ImprovementGUID set by
    /// the preprocessor becomes the improvement's GUID.
    /// </summary>
    private IEnumerator SpawnImprovementProcessor(OrderSpawnImprovement order)
    {
        Game.Assert(this.gameEntityRepository != null && this.gameEntityRepository.IsAlive);

        IGameEntity target = null;
        if (!this.gameEntityRepository.Target.TryGetValue(order.TargetGUID, out target))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] { empire, ((object)order).GetType(), order.TargetGUID });
            yield break;
        }

        ColonizedStarSystem starSystem = target as ColonizedStarSystem;
        ColonizedPlanet planet = target as ColonizedPlanet;

        if (starSystem == null && planet == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a ColonizedStarSystem or ColonizedPlanet", new object[] { empire, ((object)order).GetType(), target });
            yield break;
        }

        IConstructibleRepositoryService constructibleRepository = Services.GetService<IConstructibleRepositoryService>();
        Game.AssertNotNull(constructibleRepository);

        IConstructible constructible = null;
        if (!constructibleRepository.TryGetValue(order.ImprovementDefinitionName, out constructible))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve constructible '{2}'", new object[] { empire, ((object)order).GetType(), order.ImprovementDefinitionName });
            yield break;
        }

        // The star-system branch passes true to AddStarSystemImprovement and refreshes the system
        // afterwards. The planet branch makes no refresh call here.
        if (starSystem != null)
        {
            StarSystemImprovement improvement = CreateStarSystemImprovement(constructible, order.ImprovementGUID, starSystem);
            AddStarSystemImprovement(starSystem, improvement, true);
            starSystem.Refresh(false);
        }
        else
        {
            PlanetImprovement improvement = CreatePlanetImprovement(constructible, order.ImprovementGUID);
            AddPlanetImprovement(planet, improvement);
        }
    }

    /// <summary>
    /// Decides where this empire's traitors go in another major empire's colony. For an exploited
    /// system the mothership holds the traitors. Otherwise one planet and one population affinity
    /// are picked at random, weighted by how many population units are not yet this empire's
    /// traitors. The choice, and the TraitorPopulation GUID to join or create, are written into the
    /// order for the processor.
    /// </summary>
    private bool SpawnTraitorPopulationPreprocessor(OrderSpawnTraitorPopulation order)
    {
        ColonizedStarSystem starSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out starSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ColonizedStarSystem#{2}", new object[] { empire, ((object)order).GetType(), order.ColonizedStarSystemGUID });
            return false;
        }

        if (starSystem.State != StarSystemState.Colony)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Colony", new object[] { empire, ((object)order).GetType(), starSystem });
            return false;
        }

        // An empire cannot place traitors in its own systems, and the next check also rules out
        // owners that are not a MajorEmpire.
        if (starSystem.Empire == this.empire)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot add traitors on self", new object[] { empire, ((object)order).GetType() });
            return false;
        }

        if (!(starSystem.Empire is MajorEmpire))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot have traitors in {2}", new object[] { empire, ((object)order).GetType(), starSystem.Empire });
            return false;
        }

        // Exploited systems return from this block, so ColonizedPlanetGUID and PopulationAffinity
        // stay unset on that path. The processor does not read them for such systems.
        if (starSystem is ExploitedStarSystem)
        {
            Mothership mothership = ((ExploitedStarSystem)starSystem).Mothership;
            Game.Assert(mothership != null, "mothership is null");

            // The cap is per empire: once this empire's traitor count reaches the mothership's
            // population count, no more are allowed.
            if (mothership.GetTraitorsCount(this.empire) >= mothership.PopulationCount)
            {  // we have as many traitors as the mothership size
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot host more Traitors", new object[] { empire, ((object)order).GetType(), mothership });
                return false;
            }

            // When there are already as many traitor populations as population units, the order
            // reuses an existing one that suits this empire. The processor then finds it by GUID
            // and adds the empire to it rather than creating a new one.
            if (mothership.TraitorPopulations.Count >= mothership.PopulationCount)
            {
                TraitorPopulation traitorPopulation = mothership.GetTraitorPopulationSuitableForEmpire(this.empire);
                if (traitorPopulation == null)
                {
                    Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot host more Traitors but it was considered anyway", new object[] { empire, ((object)order).GetType(), mothership });
                    return false;
                }

                order.TraitorPopulationGUID = traitorPopulation.GUID;
            }
            else
            {
                // A fresh GUID tells the processor that no population has it yet, so the processor
                // creates a new TraitorPopulation.
                order.TraitorPopulationGUID = this.gameEntityRepository.Target.GenerateGUID();

                if (!order.TraitorPopulationGUID.IsValid)
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[] { empire, ((object)order).GetType() });
                    return false;
                }
            }

            return true;
        }

        // A planet is kept only while its population exceeds this empire's traitors on it. For
        // example, population 3 with 3 of this empire's traitors is skipped.
        List<ColonizedPlanet> viablePlanetsForTraitors = new List<ColonizedPlanet>();
        for (int index = 0; index < starSystem.PlanetsColonized.Count; index++)
        {
            ColonizedPlanet planet = starSystem.PlanetsColonized[index];
            if (planet.PopulationCount <= planet.GetTraitorsCount(this.empire))  // if as many traitors as population
            {
                continue;
            }

            viablePlanetsForTraitors.Add(planet);
        }

        if (viablePlanetsForTraitors.Count == 0)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There are no suitable planets on {2}", new object[] { empire, ((object)order).GetType(), starSystem });
            return false;
        }

        // The seed is galaxy seed plus turn plus the system GUID cast to int, so the same system
        // on the same turn in the same galaxy always shuffles the same way. The int casts and the
        // addition can wrap silently in an unchecked context.
        Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)this.Game.Galaxy.Seed + this.Game.Turn + (int)(ulong)order.ColonizedStarSystemGUID);
        viablePlanetsForTraitors.Shuffle(random);

        // If the favored GUID is invalid or is not among the viable planets, the shuffled order is
        // left as it is.
        if (order.FavoredColonizedPlanetGUID.IsValid)
        {
            // Move favored planet to front (taking care of never touching planet #0).
            for (int planetIndex = 1; planetIndex < viablePlanetsForTraitors.Count; planetIndex++)
            {
                if (viablePlanetsForTraitors[planetIndex].GUID == order.FavoredColonizedPlanetGUID)
                {
                    viablePlanetsForTraitors.MoveItemAtIndexToFront(planetIndex);
                    break;
                }
            }
        }

        // Maps each affinity to a running total of its viable units, so the values only increase.
        // For example, affinity A with 2 viable units and B with 3 gives A:2 and B:5.
        Dictionary<StaticString, int> viablePopulationPlanetsByPopulationAffinity = new Dictionary<StaticString, int>();
        int cumulativeViableCount = 0;

        PopulationPlanet selectedPopulationPlanet = null;
        // Planets are tried in their shuffled or favored order, and the first planet that yields
        // an affinity ends the search.
        for (int index = 0; index < viablePlanetsForTraitors.Count; index++)
        {
            ColonizedPlanet colonizedPlanet = viablePlanetsForTraitors[index];

            // Both the totals and the map are reset for each planet, so the weights only ever
            // cover one planet.
            viablePopulationPlanetsByPopulationAffinity.Clear();
            cumulativeViableCount = 0;

            foreach (KeyValuePair<StaticString, Population> populationByAffinity in colonizedPlanet.PopulationsByAffinity)
            {
                PopulationPlanet populationPlanet = populationByAffinity.Value as PopulationPlanet;
                Game.Assert(populationPlanet != null, "populationPlanet is null");

                // Viable units are the population count minus this empire's traitors. Populations
                // with none left add nothing to the totals and are absent from the map.
                int viableCount = populationPlanet.Count - populationPlanet.GetTraitorsCount(this.empire);
                if (viableCount <= 0)
                {
                    continue;
                }

                cumulativeViableCount += viableCount;
                viablePopulationPlanetsByPopulationAffinity[populationPlanet.Affinity] = cumulativeViableCount;
            }

            if (viablePopulationPlanetsByPopulationAffinity.Count == 0)
            {
                continue;
            }

            // The draw is compared against the running totals in the scan below.
            int index2 = random.Next(0, cumulativeViableCount);

            StaticString targetAffinity = null;

            // Scans the running totals to find the first affinity whose total exceeds the draw.
            foreach (KeyValuePair<StaticString, int> pair in viablePopulationPlanetsByPopulationAffinity)
            {
                // Uses > rather than >=, so a draw equal to a running total picks the next affinity;
                // with totals 2 and 5, draws 0 and 1 pick the first. Walking the pairs
                // assumes the dictionary enumerates in insertion order.
                if (pair.Value > index2)
                {
                    targetAffinity = pair.Key;
                    break;
                }
            }

            // If no running total exceeds the draw, no affinity is picked and the next planet is
            // tried.
            if (StaticString.IsNullOrEmpty(targetAffinity))
            {
                continue;
            }

            selectedPopulationPlanet = colonizedPlanet.GetPopulationByAffinity(targetAffinity) as PopulationPlanet;
            break;
        }

        if (selectedPopulationPlanet == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There are no suitable planets on {2}", new object[] { empire, ((object)order).GetType(), starSystem });
            return false;
        }

        // Stores the planet and affinity so that the processor resolves exactly the population
        // chosen here.
        order.ColonizedPlanetGUID = selectedPopulationPlanet.ColonizedPlanet.GUID;
        order.PopulationAffinity = selectedPopulationPlanet.Affinity;
        // Uses the same reuse rule as the mothership path, applied to the chosen population: when
        // traitor populations already match its unit count, an existing one suited to this empire
        // is joined.
        if (selectedPopulationPlanet.TraitorPopulations.Count >= selectedPopulationPlanet.Count)
        {  // we have as many traitor "units" as population "units"
            TraitorPopulation traitorPopulation = selectedPopulationPlanet.GetTraitorPopulationSuitableForEmpire(this.empire);
            if (traitorPopulation == null)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: Selected candidate {2} on {3} is not valid", new object[] { empire, ((object)order).GetType(), selectedPopulationPlanet.Affinity, selectedPopulationPlanet.ColonizedPlanet });
                return false;
            }

            order.TraitorPopulationGUID = traitorPopulation.GUID;
        }
        else
        {
            order.TraitorPopulationGUID = this.gameEntityRepository.Target.GenerateGUID();

            if (!order.TraitorPopulationGUID.IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed", new object[] { empire, ((object)order).GetType() });
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Resolves the traitor owner, which is the mothership for exploited systems or otherwise the
    /// planet population chosen by the preprocessor. It then joins the existing TraitorPopulation
    /// with the order's GUID, or creates and registers a new one. Finally it refreshes traitors on
    /// the system's node, notifies the hacking service, and raises a quest event only if the order
    /// asks for it.
    /// </summary>
    private IEnumerator SpawnTraitorPopulationProcessor(OrderSpawnTraitorPopulation order)
    {
        ColonizedStarSystem starSystem;
        if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out starSystem))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ColonizedStarSystem#{2}", new object[] { empire, ((object)order).GetType(), order.ColonizedStarSystemGUID });
            yield break;
        }

        ITraitorPopulationOwner traitorPopulationOwner = null;
        // On the mothership path, ColonizedPlanetGUID and PopulationAffinity are not read.
        if (starSystem is ExploitedStarSystem)
        {
            traitorPopulationOwner = ((ExploitedStarSystem)starSystem).Mothership;
        }
        else
        {
            ColonizedPlanet planet;
            if (!this.gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(order.ColonizedPlanetGUID, out planet))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ColonizedPlanet#{2}", new object[] { empire, ((object)order).GetType(), order.ColonizedPlanetGUID });
                yield break;
            }

            PopulationPlanet population = planet.GetPopulationByAffinity(order.PopulationAffinity) as PopulationPlanet;
            if (population == null)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} has no {3}", new object[] { empire, ((object)order).GetType(), planet, order.PopulationAffinity });
                yield break;
            }

            traitorPopulationOwner = population;
        }

        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);

        // A population found under this GUID means the preprocessor chose to reuse it, so the
        // empire is only added to it.
        TraitorPopulation traitorPopulation = traitorPopulationOwner.GetTraitorPopulation(order.TraitorPopulationGUID);
        if (traitorPopulation != null)
        {
            traitorPopulation.AddEmpire(empire);
        }
        else
        {
            // A new population is attached to its owner and registered in the entity repository
            // before the empire is added to it.
            traitorPopulation = new TraitorPopulation(order.TraitorPopulationGUID);
            traitorPopulationOwner.AddTraitorPopulation(traitorPopulation, false);

            this.gameEntityRepository.Target.Register(traitorPopulation);
            traitorPopulation.AddEmpire(empire);

            // Discovery is checked only when a population is created. When SeesTraitors is at
            // least 1 on the system, the population is marked known and the system's owner
            // receives the discovery event.
            if (starSystem.GetPropertyValue(SimulationProperties.StarSystem.SeesTraitors) >= 1f)
            {
                traitorPopulation.IsKnown = true;
                eventService.Notify(new EventTraitorPopulationDiscovered(starSystem.Empire, starSystem));
            }
        }

        // Traitors are refreshed on both the join and create paths, keyed by the system's node.
        colonizedStarSystemRepository.Target.RefreshTraitors(starSystem.Node);

        IHackingService hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);
        hackingService.NotifyTraitorsChanged();

        // EventTraitorSpawned is raised for this empire only when the order's NotifyQuests flag is
        // set.
        if (order.NotifyQuests)
        {
            eventService.Notify(new EventTraitorSpawned(base.Empire, starSystem));
        }
    }
}
