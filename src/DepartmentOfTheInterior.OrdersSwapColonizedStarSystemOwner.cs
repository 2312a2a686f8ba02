/*
 * Transfers ownership of a colonized star system from this empire to another empire. The
 * preprocessor checks the order and writes onto it the GUIDs for the receiving system and hangar,
 * plus fleet descriptions for the garrison ships, and the processor then reads those values back.
 * The processor either moves the planets into a system of the new owner, built by
 * CreateStarSystemAndTransferPlanetsAndPopulationsFromModel on the new owner's department, or
 * leaves the old system decaying; in both cases it then unbinds the system from this department.
 * When the swapped system is a minor empire's home system, the preprocessor posts swap orders for
 * the minor empire's other systems and the processor integrates the minor empire into the new
 * owner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
    private bool SwapColonizedStarSystemOwnerPreprocessor(OrderSwapColonizedStarSystemOwner order)
    {
        // Swapping a system to its current owner is refused. Each failed check logs a warning and
        // returns false before anything on the order or in the game is changed.
        if (base.Empire.Index == order.NewOwnerEmpireIndex)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Owner is the same", new object[]
            {
                base.Empire,
                order.GetType()
            });
            return false;
        }
        // The displayed owner index is checked separately from the real new owner index, and both
        // must differ from this empire.
        if (base.Empire.Index == order.DisplayedNewOwnerEmpireIndex)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: DisplayedOwner is the same", new object[]
            {
                base.Empire,
                order.GetType()
            });
            return false;
        }
        IGameEntityRepositoryService gameEntityService = Services.GetService<IGameEntityRepositoryService>();
        ColonizedStarSystem swappedSystem;
        if (!gameEntityService.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out swappedSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve planet with GUID {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            return false;
        }
        // A Lost system cannot be handed over. Lost systems are only valid as the receiving side
        // of a swap, handled further down.
        if (swappedSystem.State == StarSystemState.Lost)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is Lost", new object[]
            {
                base.Empire,
                order.GetType(),
                swappedSystem
            });
            return false;
        }
        IGameService currentGameService = Services.GetService<IGameService>();
        Game.AssertNotNull(currentGameService);
        Game game = currentGameService.Game as Game;
        Game.AssertNotNull(game);
        // Both indices are range-checked against game.Empires before being used as array indices.
        // For example, with 8 empires, index 8 or -1 is rejected here.
        if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid new owner empire index {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.NewOwnerEmpireIndex
            });
            return false;
        }
        if (order.DisplayedNewOwnerEmpireIndex < 0 || order.DisplayedNewOwnerEmpireIndex >= game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid displayed new owner empire index {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.DisplayedNewOwnerEmpireIndex
            });
            return false;
        }
        Empire empire = game.Empires[order.NewOwnerEmpireIndex];
        Empire displayedEmpire = game.Empires[order.DisplayedNewOwnerEmpireIndex];
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        // Planets move into a system of the new owner only if the swapped system has colonized
        // planets, the new owner can colonize, and the real and displayed owners are the same
        // empire. If any of these fails, the processor takes the decay branch instead of
        // transferring.
        bool canTransferPlanets = swappedSystem.PlanetsColonized.Count > 0 && departmentOfTheInterior.CanColonize && empire == displayedEmpire;
        // Empires that root systems also need the system's node to be connected to their root
        // network. Otherwise the transfer is turned off and the system decays.
        if (canTransferPlanets && empire.CanRootSystems && !departmentOfTheInterior.IsNodeConnectedToRootNetwork(swappedSystem.Node))
        {
            canTransferPlanets = false;
        }
        if (canTransferPlanets)
        {
            ColonizedStarSystem reusedSystem = null;
            // Looks for a system the new owner already has at the same node position. The first
            // match decides the result: an Outpost being swapped onto the owner's Outpost or
            // Colony reuses it, and a Colony being swapped onto the owner's Lost system reuses it.
            // Every other pairing, such as a Colony meeting the owner's Colony, logs a warning and
            // rejects the whole order.
            foreach (ColonizedStarSystem newOwnerSystem in departmentOfTheInterior.AllColonizedStarSystems)
            {
                if (newOwnerSystem.NodePosition == swappedSystem.NodePosition)
                {
                    if (newOwnerSystem.State == StarSystemState.Outpost || newOwnerSystem.State == StarSystemState.Colony)
                    {
                        if (swappedSystem.State == StarSystemState.Outpost)
                        {
                            reusedSystem = newOwnerSystem;
                            break;
                        }
                    }
                    if (newOwnerSystem.State == StarSystemState.Lost && swappedSystem.State == StarSystemState.Colony)
                    {
                        reusedSystem = newOwnerSystem;
                        break;
                    }
                    Game.LogWarning("{0} has an invalid state for swap: {1}. {2} has: {3}.", new object[]
                    {
                        swappedSystem,
                        swappedSystem.State,
                        newOwnerSystem,
                        newOwnerSystem.State
                    });
                    return false;
                }
            }
            // No reusable system was found, so the processor will create a new one. A GUID already
            // set on the order is kept, while the hangar always gets a fresh GUID. Both are stored
            // on the order so the processor builds the system with them.
            if (reusedSystem == null)
            {
                if (!order.NewColonizedStarSystemGUID.IsValid)
                {
                    order.NewColonizedStarSystemGUID = gameEntityRepository.Target.GenerateGUID();
                }
                order.NewColonizedStarSystemHangarGUID = gameEntityRepository.Target.GenerateGUID();
            }
            else
            {
                // When a system is reused, the order points at that system and at its existing
                // hangar. A new hangar GUID is generated only if the reused system has no hangar.
                order.NewColonizedStarSystemGUID = reusedSystem.GUID;
                Hangar reusedSystemHangar = empire.GetAgency<DepartmentOfDefense>().GetHangar<ColonizedStarSystem>(reusedSystem);
                if (reusedSystemHangar == null)
                {
                    order.NewColonizedStarSystemHangarGUID = gameEntityRepository.Target.GenerateGUID();
                }
                else
                {
                    order.NewColonizedStarSystemHangarGUID = reusedSystemHangar.GUID;
                }
            }
        }
        // Unless the ships are destroyed, every ship in the garrison hangar at the system's node
        // is grouped into fleet descriptions. The processor later turns these into fleets. A null
        // result from CreateFleetDescriptions rejects the order.
        if (!order.DestroyShips)
        {
            DepartmentOfDefense defenseDepartment = this.empire.GetAgency<DepartmentOfDefense>();
            Hangar garrisonHangar = defenseDepartment.GetHangar(swappedSystem.NodePosition);
            OrderCreateFleetsFromGarrison.FleetDescription[] fleetDescriptions = defenseDepartment.CreateFleetDescriptions(garrisonHangar, garrisonHangar.Ships.Select((Ship match) => match.GUID).ToArray<GameEntityGUID>());
            if (fleetDescriptions == null)
            {
                return false;
            }
            order.FleetsFromHangar = fleetDescriptions;
        }
        // Capturing a minor empire's home system takes all of that empire's other systems with it.
        // A follow-up swap order to the same new owner is posted for each of those systems.
        if (this.HomeSystem == swappedSystem && this.empire is MinorEmpire)
        {
            for (int i = 0; i < this.starSystems.Count; i++)
            {
                ColonizedStarSystem otherMinorSystem = this.starSystems[i];
                if (otherMinorSystem != swappedSystem)
                {
                    OrderSwapColonizedStarSystemOwner followUpSwapOrder = new OrderSwapColonizedStarSystemOwner(this.empire.Index, otherMinorSystem, empire, displayedEmpire,
                        true,
                        false,
                        false,
                        false);
                    this.empire.PlayerControllers.Server.PostOrder(followUpSwapOrder);
                }
            }
            MinorFactionRemainsDefinition minorFactionRemainsDefinition = RemainsDefinition.GetRemainsDefinition(MinorFactionRemainsDefinition.RemainsDefinitionReference) as MinorFactionRemainsDefinition;
            Game.AssertNotNull(minorFactionRemainsDefinition);
            // The last argument is false only when the order's exact runtime type is
            // OrderCaptureStarSystemWithGroundBattle. A subclass of that type would still pass
            // true. The casts require the swapped system's owner to be a MinorEmpire and the new
            // owner to be a MajorEmpire.
            minorFactionRemainsDefinition.ServerCompute((MinorEmpire)this.empire, (MajorEmpire)empire, !(order.GetType() == typeof(OrderCaptureStarSystemWithGroundBattle)));
        }
        return true;
    }

    /// <summary>
    /// Runs as a coroutine. Every early exit uses yield break, which ends the processing without
    /// applying any part of the swap.
    /// </summary>
    private IEnumerator SwapColonizedStarSystemOwnerProcessor(OrderSwapColonizedStarSystemOwner order)
    {
        // Repeats the preprocessor's checks against the current game state. Here a failure is
        // logged as an error rather than a warning, because the preprocessor should already have
        // filtered it out.
        if (base.Empire.Index == order.NewOwnerEmpireIndex)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Owner is the same", new object[]
            {
                base.Empire,
                order.GetType()
            });
            yield break;
        }
        if (base.Empire.Index == order.DisplayedNewOwnerEmpireIndex)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: DisplayedOwner is the same", new object[]
            {
                base.Empire,
                order.GetType()
            });
            yield break;
        }
        IGameEntityRepositoryService gameEntityService = Services.GetService<IGameEntityRepositoryService>();
        ColonizedStarSystem swappedSystem;
        if (!gameEntityService.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out swappedSystem))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: failed to retrieve planet with GUID {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            yield break;
        }
        if (swappedSystem.State == StarSystemState.Lost)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is Lost", new object[]
            {
                base.Empire,
                order.GetType(),
                swappedSystem
            });
            yield break;
        }
        IGameService currentGameService = Services.GetService<IGameService>();
        Game.AssertNotNull(currentGameService);
        Game game = currentGameService.Game as Game;
        Game.AssertNotNull(game);
        if (order.NewOwnerEmpireIndex < 0 || order.NewOwnerEmpireIndex >= game.Empires.Length)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid new owner empire index {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.NewOwnerEmpireIndex
            });
            yield break;
        }
        if (order.DisplayedNewOwnerEmpireIndex < 0 || order.DisplayedNewOwnerEmpireIndex >= game.Empires.Length)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid displayed new owner empire index {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.DisplayedNewOwnerEmpireIndex
            });
            yield break;
        }
        Empire newOwner = game.Empires[order.NewOwnerEmpireIndex];
        // oldOwner is read from DisplayedNewOwnerEmpireIndex. It is compared with newOwner below
        // and passed as the second empire when decay is attributed.
        Empire oldOwner = game.Empires[order.DisplayedNewOwnerEmpireIndex];
        // Captured before the system is unbound, so it still holds the system's owner at the start
        // of the swap. The outpost-lost event below uses it.
        Empire newColonizedStarSystemOwner = swappedSystem.Empire;
        // Read from the swapped system before any planets move. It is written onto the transferred
        // system further down and replaces the influence stock that
        // CreateStarSystemAndTransferPlanetsAndPopulationsFromModel restores.
        float influenceStock = swappedSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceForInvader);
        // The assimilation event is raised first, before any ships, planets or ownership change.
        if (this.HomeSystem == swappedSystem && empire is MinorEmpire)
        {
            IEventService eventNotifier = Services.GetService<IEventService>();
            Game.AssertNotNull(eventNotifier);
            eventNotifier.Notify(new EventDiplomaticActionExecuted(newOwner, new string[]
            {
                "PopulationPoliticalEventMinorEmpireAssimilated"
            }, ScoreProviderEvent.MinorEmpireAssimilated));
        }
        // Uses the FleetsFromHangar descriptions computed by the preprocessor. If the preprocessor
        // did not run on this order, FleetsFromHangar would be unset here.
        if (!order.DestroyShips)
        {
            DepartmentOfDefense defenseDepartment = empire.GetAgency<DepartmentOfDefense>();
            Hangar systemHangar = defenseDepartment.GetHangar<ColonizedStarSystem>(swappedSystem);
            Game.Log("[Colonization] {0}'s owner is changing so the ships in its hangar are moved into {1} fleets", new object[]
            {
                swappedSystem,
                order.FleetsFromHangar.Length
            });
            defenseDepartment.CreateFleetsFromDescriptions(systemHangar, order.FleetsFromHangar, swappedSystem.NodePosition);
        }
        // Trading company structures at the system's node are destroyed only when the order asks
        // for it and this empire has a commerce department.
        if (order.DestroyTradingCompanyImprovements)
        {
            DepartmentOfCommerce departmentOfCommerce = empire.GetAgency<DepartmentOfCommerce>();
            if (departmentOfCommerce != null)
            {
                departmentOfCommerce.DestroyTradingCompanyStructuresAtNodePosition(swappedSystem.NodePosition);
            }
        }
        DepartmentOfTheInterior doti = newOwner.GetAgency<DepartmentOfTheInterior>();
        // Same transfer rule as in the preprocessor: planets present, new owner can colonize, and
        // real owner equals displayed owner. The two must agree, because the preprocessor only
        // prepared GUIDs when this evaluated to true.
        bool canTransferPlanets = swappedSystem.PlanetsColonized.Count > 0 && doti.CanColonize && newOwner == oldOwner;
        // The node's roots are fetched up front. They are bound to the new owner only on the
        // transfer branch, and only for empires that root systems.
        SpaceRoots roots = swappedSystem.Node.Roots;
        if (canTransferPlanets && newOwner.CanRootSystems && !doti.IsNodeConnectedToRootNetwork(swappedSystem.Node))
        {
            canTransferPlanets = false;
        }
        if (canTransferPlanets)
        {
            // Runs on the new owner's department and uses the GUIDs prepared by the preprocessor.
            // A reused system, for example, is found again through NewColonizedStarSystemGUID.
            ColonizedStarSystem transferredSystem = doti.CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(swappedSystem, order.NewColonizedStarSystemGUID, order.NewColonizedStarSystemHangarGUID, order.KeepOriginGrowth);
            doti.AddColonizedPlanetTypesFromSystem(transferredSystem);
            if (newOwner.CanRootSystems)
            {
                roots.BindAndComplete(newOwner);
            }
            // Exploited systems skip the industry queue removal. Every other system has its
            // construction queue dropped from this empire's industry department.
            if (!(swappedSystem is ExploitedStarSystem))
            {
                this.departmentOfIndustry.RemoveQueueFrom<ColonizedStarSystem>(swappedSystem);
            }
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            // Once the planets have moved, every system at this node has its decay attribution
            // cleared.
            foreach (ColonizedStarSystem clearedSystemAtNode in colonizedStarSystemRepositoryService.GetValues(swappedSystem.NodePosition))
            {
                clearedSystemAtNode.SetEmpireWhoCausedDecay(null, null, true);
            }
            transferredSystem.UpdateMaximumPopulationGrowthStock();
            // Systems taken over through minor faction assimilation start without full ownership.
            if (order.FromMinorFactionAssimilation)
            {
                transferredSystem.SetFullOwnership(false);
            }
            transferredSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, influenceStock);
            IHackingService hackingOperationService = Services.GetService<IHackingService>();
            Game.AssertNotNull(hackingOperationService);
            // Hacking operations aimed at the old system are redirected to the transferred one.
            // For an exploited system, operations aimed at its mothership are redirected as well.
            hackingOperationService.SwapOperationsTarget(swappedSystem, transferredSystem);
            if (swappedSystem is ExploitedStarSystem)
            {
                hackingOperationService.SwapOperationsTarget(((ExploitedStarSystem)swappedSystem).Mothership, transferredSystem);
            }
        }
        else
        {
            // No transfer happens on this branch. The system loses its wonder improvements and is
            // marked as decaying because of the new owner.
            swappedSystem.RemoveWonderImprovements(false);
            swappedSystem.SetEmpireWhoCausedDecay(newOwner, oldOwner, true);
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            // Other systems at the same node that are already decaying also get the new owner
            // recorded as the cause of decay. Systems that are not decaying are left unchanged.
            foreach (ColonizedStarSystem decayingSystemAtNode in colonizedStarSystemRepositoryService.GetValues(swappedSystem.NodePosition))
            {
                if (decayingSystemAtNode.IsInDecay)
                {
                    decayingSystemAtNode.SetEmpireWhoCausedDecay(newOwner, oldOwner, true);
                }
            }
        }
        if (swappedSystem.State == StarSystemState.Outpost)
        {
            IEventService eventNotifier = Services.GetService<IEventService>();
            eventNotifier.Notify(new EventOutpostLost(newColonizedStarSystemOwner, newOwner, swappedSystem));
        }
        // Evaluated before UnbindStarSystem runs, so the minor home system check uses the
        // HomeSystem this department had during processing.
        bool wasMinorHomeSystem = this.HomeSystem == swappedSystem && base.Empire is MinorEmpire;
        DepartmentOfCommerce.NotifyColonizedStarSystemUpdated(swappedSystem);
        // Unbinding runs on both branches, so this empire gives up the swapped system whether its
        // planets moved or it was left to decay.
        this.UnbindStarSystem(swappedSystem);
        if (wasMinorHomeSystem)
        {
            MinorEmpire minorEmpire = base.Empire as MinorEmpire;
            minorEmpire.IntegrateTo(newOwner);
        }
        IInfluenceService influenceService = Services.GetService<IInfluenceService>();
        // Influence is recomputed once, after all ownership changes are done.
        influenceService.UpdateInfluence();
    }

    /// <summary>
    /// Builds or reuses this department's system at the model's node and moves the model's planets,
    /// improvements, citadel and populations into it. The returned system carries copied simulation
    /// properties, but its ownership, level and influence are kept as they were. It returns null
    /// without changing anything when this empire cannot colonize.
    /// </summary>
    private ColonizedStarSystem CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(ColonizedStarSystem modelStarSystem, GameEntityGUID newColonizedStarSystemGUID, GameEntityGUID hangarGUID, bool keepOriginalGrowth = false)
    {
        if (!this.CanColonize)
        {
            Game.LogError("{0} cannot colonize.", new object[]
            {
                this.empire
            });
            return null;
        }
        bool isReusedSystem = false;
        ColonizedStarSystem resultSystem = null;
        // A system this department already owns under the given GUID is reused. The preprocessor
        // sets that GUID when it finds a reusable system.
        foreach (ColonizedStarSystem ownedSystem in this.AllColonizedStarSystems)
        {
            if (ownedSystem.GUID == newColonizedStarSystemGUID)
            {
                resultSystem = ownedSystem;
                break;
            }
        }
        if (resultSystem != null)
        {
            // isReusedSystem records that an existing system was reused. Only new systems announce an orbit
            // entity Add at the end, and only reused ones may keep their original growth stock.
            isReusedSystem = true;
            // A reused Lost system is restored to Colony with the given hangar GUID. Any other
            // reused system, including an Outpost, is simply set to Colony.
            if (resultSystem.State == StarSystemState.Lost)
            {
                this.SetColonizedStarSystemFromLostStateToColony(resultSystem, hangarGUID);
            }
            else
            {
                resultSystem.SetState(StarSystemState.Colony);
            }
        }
        else
        {
            StarSystemState state;
            // A new system copies the model's state when it is Outpost or Ghost and otherwise
            // becomes a Colony.
            if (modelStarSystem.State == StarSystemState.Outpost)
            {
                state = StarSystemState.Outpost;
            }
            else if (modelStarSystem.State == StarSystemState.Ghost)
            {
                state = StarSystemState.Ghost;
            }
            else
            {
                state = StarSystemState.Colony;
            }
            resultSystem = this.CreateColonizedStarSystem(newColonizedStarSystemGUID, modelStarSystem.NodePosition, hangarGUID, state);
            Game.AssertNotNull(resultSystem);
        }
        // Allows at most one planet per orbit. The first planet placed on an orbit wins, and any
        // later planet on the same orbit stays where it is.
        List<int> takenOrbits = new List<int>();
        if (!(modelStarSystem is ExploitedStarSystem))
        {
            // Iterates backwards because RemovePlanetColonized shrinks PlanetsColonized during the
            // loop. For example, if the planets at indices 2 and 0 share orbit 3, only the one at
            // index 2 moves.
            for (int i = modelStarSystem.PlanetsColonized.Count - 1; i >= 0; i--)
            {
                ColonizedPlanet modelPlanet = modelStarSystem.PlanetsColonized[i];
                if (!takenOrbits.Contains(modelPlanet.Orbit))
                {
                    takenOrbits.Add(modelPlanet.Orbit);
                    modelStarSystem.RemovePlanetColonized(modelPlanet);
                    modelPlanet.Bind(resultSystem, true);
                    resultSystem.AddColonizedPlanet(modelPlanet);
                }
            }
            modelStarSystem.TransferImprovementsToOtherSystem(resultSystem, false);
            Citadel citadel = modelStarSystem.Citadel;
            if (citadel != null)
            {
                // The citadel is unbound from the model before it is bound to the result system,
                // so it is never bound to both at once.
                modelStarSystem.UnbindCitadel(false);
                resultSystem.BindCitadel(citadel);
            }
        }
        else
        {

            for (int j = 0; j < modelStarSystem.PlanetsColonized.Count; j++)
            {
                ColonizedPlanet exploitedPlanet = modelStarSystem.PlanetsColonized[j];
                // Detaches each exploited planet from its underlying planet before planets are
                // picked by orbit.
                exploitedPlanet.Planet.SetColonizedPlanet(null);
            }
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            // Planets from Lost, non-exploited systems at the same node are taken first, so they
            // win their orbits over the exploited system's own planets.
            foreach (ColonizedStarSystem systemAtNode in colonizedStarSystemRepositoryService.GetValues(modelStarSystem.NodePosition))
            {
                if (systemAtNode != resultSystem && !(systemAtNode is ExploitedStarSystem) && systemAtNode.State == StarSystemState.Lost)
                {
                    for (int k = systemAtNode.PlanetsColonized.Count - 1; k >= 0; k--)
                    {
                        ColonizedPlanet lostSystemPlanet = systemAtNode.PlanetsColonized[k];
                        if (!takenOrbits.Contains(lostSystemPlanet.Orbit))
                        {
                            takenOrbits.Add(lostSystemPlanet.Orbit);
                            systemAtNode.RemovePlanetColonized(lostSystemPlanet);
                            lostSystemPlanet.Bind(resultSystem, true);
                            resultSystem.AddColonizedPlanet(lostSystemPlanet);
                        }
                    }
                    systemAtNode.TransferImprovementsToOtherSystem(resultSystem, false);
                }
            }
            // Exploited planets whose orbits are still free move across with all their populations
            // destroyed. The planets' inhabitants are then rebuilt from the mothership below.
            for (int l = modelStarSystem.PlanetsColonized.Count - 1; l >= 0; l--)
            {
                ColonizedPlanet remainingExploitedPlanet = modelStarSystem.PlanetsColonized[l];
                if (!takenOrbits.Contains(remainingExploitedPlanet.Orbit))
                {
                    takenOrbits.Add(remainingExploitedPlanet.Orbit);
                    modelStarSystem.RemovePlanetColonized(remainingExploitedPlanet);
                    remainingExploitedPlanet.DestroyAllPopulations();
                    remainingExploitedPlanet.Bind(resultSystem, true);
                    resultSystem.AddColonizedPlanet(remainingExploitedPlanet);
                }
            }
            Mothership mothership = ((ExploitedStarSystem)modelStarSystem).Mothership;
            List<TraitorPopulation> movedTraitors = new List<TraitorPopulation>();
            foreach (Population mothershipPopulation in mothership.PopulationsByAffinity.Values)
            {
                // Each mothership population is added to the system at its full count. Traitors
                // are then handed to every planet holding a PopulationPlanet of that affinity.
                resultSystem.AddPopulation(mothershipPopulation.Affinity, mothershipPopulation.Count, null, true, false, null);
                for (int m = 0; m < resultSystem.PlanetsColonized.Count; m++)
                {
                    ColonizedPlanet traitorTargetPlanet = resultSystem.PlanetsColonized[m];
                    PopulationPlanet traitorReceivingPopulation = traitorTargetPlanet.GetPopulationByAffinity(mothershipPopulation.Affinity) as PopulationPlanet;
                    if (traitorReceivingPopulation != null)
                    {
                        // Each planet receives at most as many traitors as its population count.
                        // For example, with 5 traitors left and a receiving population of 3, 3
                        // traitors move and the next planet can take up to 2.
                        int traitorCount = Math.Min(traitorReceivingPopulation.Count, mothership.TraitorPopulations.Count);
                        if (traitorCount > 0)
                        {
                            mothership.RemoveTraitors(traitorCount, movedTraitors, false);
                            Game.Assert(movedTraitors.Count > 0);
                            for (int n = 0; n < movedTraitors.Count; n++)
                            {
                                traitorReceivingPopulation.AddTraitorPopulation(movedTraitors[n], false);
                            }
                            // movedTraitors is a shared buffer. It is cleared after each batch so
                            // traitors are not added twice.
                            movedTraitors.Clear();
                        }
                    }
                }
            }
            // Traitors that could not be placed are dropped, and the mothership keeps only one of
            // its populations.
            mothership.RemoveAllTraitors();
            mothership.DestroyAllPopulationsButOne();
        }
        // This branch applies when the system's owner kills foreign populations on invasion. It
        // removes every movable population whose affinity this department does not track and
        // converts the total removed into resources.
        if (resultSystem.Empire.KillForeignPopulationOnInvade)
        {
            int removedPopulationCount = 0;
            Dictionary<StaticString, float> resourceGains = new Dictionary<StaticString, float>();
            for (int purgedPlanetIndex = 0; purgedPlanetIndex < resultSystem.PlanetsColonized.Count; purgedPlanetIndex++)
            {
                ColonizedPlanet purgedPlanet = resultSystem.PlanetsColonized[purgedPlanetIndex];
                // The populations are copied into a list first, because
                // TransferPopulationOnStarSystem changes the planet's population dictionary during
                // the loop.
                List<Population> planetPopulations = new List<Population>(purgedPlanet.PopulationsByAffinity.Values);
                for (int populationIndex = 0; populationIndex < planetPopulations.Count; populationIndex++)
                {
                    Population purgedPopulation = planetPopulations[populationIndex];
                    StaticString key = purgedPopulation.Affinity;
                    // The affinity is registered on the system with a count of 0 before the
                    // removal check, so this happens for kept and removed populations alike.
                    resultSystem.AddPopulation(key, 0, null, true, false, null);
                    if (!this.populationsByAffinity.ContainsKey(key) && !purgedPopulation.IsUnmovable)
                    {
                        int removedCount = purgedPopulation.Count;
                        removedPopulationCount += purgedPopulation.Count;
                        // A negative count equal to the whole population removes it from the
                        // planet. For example, 4 foreign pops add -4 here and 4 to
                        // removedPopulationCount.
                        this.TransferPopulationOnStarSystem(purgedPlanet.ColonizedStarSystem, key, -removedCount, purgedPlanet, false, null);
                    }
                }
            }
            // The resource gains are computed once from the total removed across all planets, then
            // credited to this empire's treasury one resource at a time.
            this.FillResourcesGainFromPopulationLoss(removedPopulationCount, resourceGains);
            DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(departmentOfTheTreasury);
            foreach (KeyValuePair<StaticString, float> resourceGain in resourceGains)
            {
                departmentOfTheTreasury.TryTransferResources(this.empire, resourceGain.Key, resourceGain.Value);
            }
        }
        else
        {
            // Without the purge, each affinity found on the planets or on the model gets an
            // empire-level population and a zero-count entry on the system.
            for (int populatedPlanetIndex = 0; populatedPlanetIndex < resultSystem.PlanetsColonized.Count; populatedPlanetIndex++)
            {
                ColonizedPlanet populatedPlanet = resultSystem.PlanetsColonized[populatedPlanetIndex];
                foreach (Population keptPopulation in populatedPlanet.PopulationsByAffinity.Values)
                {
                    this.CreatePopulation(keptPopulation.Affinity);
                    resultSystem.AddPopulation(keptPopulation.Affinity, 0, null, true, false, null);
                }
            }
            foreach (Population modelPopulation in modelStarSystem.PopulationsByAffinity.Values)
            {
                this.CreatePopulation(modelPopulation.Affinity);
                resultSystem.AddPopulation(modelPopulation.Affinity, 0, null, true, false, null);
            }
        }
        resultSystem.RefreshPopulationsRelationToEmpire();
        // These five values are saved before the copy below overwrites them with the model's
        // sealed property values.
        float previousMaximumGrowthStock = resultSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock);
        float previousGrowthStock = resultSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
        float previousSystemLevel = resultSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemLevel);
        float previousOwnership = resultSystem.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
        float previousInfluenceStock = resultSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
        resultSystem.SimulationObject.CopySealedPropertiesValues(modelStarSystem);
        // Influence stock, ownership and level go back to the result system's own values. The
        // processor later sets the influence stock again from the old system's invader influence.
        resultSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, previousInfluenceStock);
        resultSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, previousOwnership);
        resultSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemLevel, previousSystemLevel);
        // Set to 1 only when the node's home system belongs to this empire, and 0 otherwise.
        resultSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HasNativeHomeSystemOwner, (float)((resultSystem.Node.HomeSystemEmpireIndex != this.empire.Index) ? 0 : 1));
        for (int leechedResourceIndex = 0; leechedResourceIndex < modelStarSystem.LeechedResources.Count; leechedResourceIndex++)
        {
            // Resources the model was leeching are reset to 0 on the result system instead of
            // being inherited through the property copy.
            resultSystem.SetPropertyBaseValue(modelStarSystem.LeechedResources[leechedResourceIndex], 0f);
        }
        // Growth is kept only for a reused system when the caller asks for it. Otherwise the
        // maximum is recomputed and the growth stock is set to the growth limit for the current
        // population count.
        if (isReusedSystem && keepOriginalGrowth)
        {
            resultSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock, previousMaximumGrowthStock);
            resultSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, previousGrowthStock);
        }
        else
        {
            resultSystem.UpdateMaximumPopulationGrowthStock();
            float growthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(resultSystem, resultSystem.PopulationCount, null);
            resultSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, growthLimit);
        }
        bool traitorsRemoved = false;
        for (int traitorPlanetIndex = 0; traitorPlanetIndex < resultSystem.PlanetsColonized.Count; traitorPlanetIndex++)
        {
            ColonizedPlanet traitorCheckedPlanet = resultSystem.PlanetsColonized[traitorPlanetIndex];
            foreach (KeyValuePair<StaticString, Population> affinityPopulationEntry in traitorCheckedPlanet.PopulationsByAffinity)
            {
                PopulationPlanet traitorCheckedPopulation = affinityPopulationEntry.Value as PopulationPlanet;
                Game.AssertNotNull(traitorCheckedPopulation);
                // Traitors loyal to the system's owner are removed from each population. The
                // remaining traitors are marked as not known.
                traitorsRemoved |= traitorCheckedPopulation.RemoveEmpireTraitors(resultSystem.Empire);
                for (int traitorIndex = 0; traitorIndex < traitorCheckedPopulation.TraitorPopulations.Count; traitorIndex++)
                {
                    traitorCheckedPopulation.TraitorPopulations[traitorIndex].IsKnown = false;
                }
            }
        }
        // Traitor refresh and the hacking notification run only if at least one traitor was
        // actually removed.
        if (traitorsRemoved)
        {
            this.colonizedStarSystemRepository.Target.RefreshTraitors(resultSystem.Node);
            IHackingService hackingTraitorService = Services.GetService<IHackingService>();
            Game.AssertNotNull(hackingTraitorService);
            hackingTraitorService.NotifyTraitorsChanged();
        }
        base.Empire.Refresh(false);
        this.RefreshPopulationsAspirations();
        resultSystem.Node.NotifyColonizationChanged();
        // Only a newly created system is announced as an added orbit entity. A reused system is
        // already part of the node.
        if (!isReusedSystem)
        {
            resultSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, resultSystem);
        }
        resultSystem.SetVisionActive(true, true);
        resultSystem.SetVisionAndFogOfWarDirty();
        return resultSystem;
    }
}
