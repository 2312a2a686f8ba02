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
    /// <summary>
    /// Server-side validation of a system handover, run before the processor. Besides rejecting bad
    /// orders it fills in order fields (new system and hangar GUIDs, fleet descriptions) that the
    /// processor reads, and for a minor empire's home system it posts further swap orders and
    /// computes remains.
    /// </summary>
    private bool SwapColonizedStarSystemOwnerPreprocessor(OrderSwapColonizedStarSystemOwner order)
    {
        if (base.Empire.Index == order.NewOwnerEmpireIndex)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Owner is the same", new object[]
            {
                base.Empire,
                order.GetType()
            });
            return false;
        }
        // The displayed owner is checked separately because it can differ from the real new owner;
        // the planets are transferred only when the two are the same empire.
        if (base.Empire.Index == order.DisplayedNewOwnerEmpireIndex)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: DisplayedOwner is the same", new object[]
            {
                base.Empire,
                order.GetType()
            });
            return false;
        }
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        ColonizedStarSystem colonizedStarSystem;
        if (!service.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve planet with GUID {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            return false;
        }
        if (colonizedStarSystem.State == StarSystemState.Lost)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is Lost", new object[]
            {
                base.Empire,
                order.GetType(),
                colonizedStarSystem
            });
            return false;
        }
        IGameService service2 = Services.GetService<IGameService>();
        Game.AssertNotNull(service2);
        Game game = service2.Game as Game;
        Game.AssertNotNull(game);
        // Both indices are range-checked before indexing game.Empires, so an index of -1 or one
        // equal to Empires.Length is rejected here rather than throwing.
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
        // Planets are transferred only if at least one planet is colonized, the new owner can
        // colonize, and the real and displayed owners match. Otherwise the system stays with the
        // old owner and is put into decay instead.
        bool canTransferPlanets = colonizedStarSystem.PlanetsColonized.Count > 0 && departmentOfTheInterior.CanColonize && empire == displayedEmpire;
        // An empire that roots its systems takes the planets only when the node already touches
        // its root network. An isolated node falls back to the decay path.
        if (canTransferPlanets && empire.CanRootSystems && !departmentOfTheInterior.IsNodeConnectedToRootNetwork(colonizedStarSystem.Node))
        {
            canTransferPlanets = false;
        }
        if (canTransferPlanets)
        {
            ColonizedStarSystem colonizedStarSystem2 = null;
            // Looks for a system the new owner already has at the same node, so that it is reused
            // instead of a second one being created at that position.
            foreach (ColonizedStarSystem colonizedStarSystem3 in departmentOfTheInterior.AllColonizedStarSystems)
            {
                if (colonizedStarSystem3.NodePosition == colonizedStarSystem.NodePosition)
                {
                    // An Outpost or Colony of the new owner can absorb the incoming system only
                    // when the incoming one is an Outpost.
                    if (colonizedStarSystem3.State == StarSystemState.Outpost || colonizedStarSystem3.State == StarSystemState.Colony)
                    {
                        if (colonizedStarSystem.State == StarSystemState.Outpost)
                        {
                            colonizedStarSystem2 = colonizedStarSystem3;
                            break;
                        }
                    }
                    // A Lost system of the new owner is revived only when the incoming system is a
                    // Colony.
                    if (colonizedStarSystem3.State == StarSystemState.Lost && colonizedStarSystem.State == StarSystemState.Colony)
                    {
                        colonizedStarSystem2 = colonizedStarSystem3;
                        break;
                    }
                    // Any other state pair at a shared node cannot be merged, so the whole order
                    // is refused.
                    Game.LogWarning("{0} has an invalid state for swap: {1}. {2} has: {3}.", new object[]
                    {
                        colonizedStarSystem,
                        colonizedStarSystem.State,
                        colonizedStarSystem3,
                        colonizedStarSystem3.State
                    });
                    return false;
                }
            }
            if (colonizedStarSystem2 == null)
            {
                // A GUID already set on the order is kept, so a caller can choose the new system's
                // identity. The hangar GUID is always regenerated.
                if (!order.NewColonizedStarSystemGUID.IsValid)
                {
                    order.NewColonizedStarSystemGUID = gameEntityRepository.Target.GenerateGUID();
                }
                order.NewColonizedStarSystemHangarGUID = gameEntityRepository.Target.GenerateGUID();
            }
            else
            {
                // When an existing system is reused, its own GUID and hangar are used, so the
                // processor's lookup by GUID finds it.
                order.NewColonizedStarSystemGUID = colonizedStarSystem2.GUID;
                Hangar hangar = empire.GetAgency<DepartmentOfDefense>().GetHangar<ColonizedStarSystem>(colonizedStarSystem2);
                if (hangar == null)
                {
                    order.NewColonizedStarSystemHangarGUID = gameEntityRepository.Target.GenerateGUID();
                }
                else
                {
                    order.NewColonizedStarSystemHangarGUID = hangar.GUID;
                }
            }
        }
        // The ships are split into fleet descriptions here because the processor rebuilds fleets
        // from order.FleetsFromHangar. A null result aborts the whole order.
        if (!order.DestroyShips)
        {
            DepartmentOfDefense agency = this.empire.GetAgency<DepartmentOfDefense>();
            Hangar hangar2 = agency.GetHangar(colonizedStarSystem.NodePosition);
            OrderCreateFleetsFromGarrison.FleetDescription[] fleetDescriptions = agency.CreateFleetDescriptions(hangar2, hangar2.Ships.Select((Ship match) => match.GUID).ToArray<GameEntityGUID>());
            if (fleetDescriptions == null)
            {
                return false;
            }
            order.FleetsFromHangar = fleetDescriptions;
        }
        // Losing a minor empire's home system hands over every other system it owns. Each of those
        // goes through its own posted swap order with the first flag set, which the order
        // presumably uses for ship destruction.
        if (this.HomeSystem == colonizedStarSystem && this.empire is MinorEmpire)
        {
            for (int i = 0; i < this.starSystems.Count; i++)
            {
                ColonizedStarSystem colonizedStarSystem4 = this.starSystems[i];
                if (colonizedStarSystem4 != colonizedStarSystem)
                {
                    OrderSwapColonizedStarSystemOwner order2 = new OrderSwapColonizedStarSystemOwner(this.empire.Index, colonizedStarSystem4, empire, displayedEmpire,
                        true,
                        false,
                        false,
                        false);
                    this.empire.PlayerControllers.Server.PostOrder(order2);
                }
            }
            MinorFactionRemainsDefinition minorFactionRemainsDefinition = RemainsDefinition.GetRemainsDefinition(MinorFactionRemainsDefinition.RemainsDefinitionReference) as MinorFactionRemainsDefinition;
            Game.AssertNotNull(minorFactionRemainsDefinition);
            // The last argument is false only for a ground-battle capture. This distinguishes
            // capture from other ways the minor faction can be absorbed.
            minorFactionRemainsDefinition.ServerCompute((MinorEmpire)this.empire, (MajorEmpire)empire, !(order.GetType() == typeof(OrderCaptureStarSystemWithGroundBattle)));
        }
        return true;
    }

    /// <summary>
    /// Carries out a validated handover. It repeats the preprocessor's guards but logs them as
    /// errors, since an order that gets this far is expected to have passed them.
    /// </summary>
    private IEnumerator SwapColonizedStarSystemOwnerProcessor(OrderSwapColonizedStarSystemOwner order)
    {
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
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        ColonizedStarSystem colonizedStarSystem;
        if (!service.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: failed to retrieve planet with GUID {2}", new object[]
            {
                base.Empire,
                order.GetType(),
                order.ColonizedStarSystemGUID
            });
            yield break;
        }
        if (colonizedStarSystem.State == StarSystemState.Lost)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is Lost", new object[]
            {
                base.Empire,
                order.GetType(),
                colonizedStarSystem
            });
            yield break;
        }
        IGameService service2 = Services.GetService<IGameService>();
        Game.AssertNotNull(service2);
        Game game = service2.Game as Game;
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
        // Despite its name, oldOwner is the displayed new owner from the order. It is only equal
        // to newOwner when the planets are actually transferred.
        Empire oldOwner = game.Empires[order.DisplayedNewOwnerEmpireIndex];
        // The name is misleading: this is the current owner, read before the system is unbound. It
        // is passed as the loser to EventOutpostLost.
        Empire newColonizedStarSystemOwner = colonizedStarSystem.Empire;
        // Read before any transfer, because the source system is unbound at the end. It is copied
        // onto the new system further down.
        float influenceStock = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceForInvader);
        if (this.HomeSystem == colonizedStarSystem && empire is MinorEmpire)
        {
            IEventService service3 = Services.GetService<IEventService>();
            Game.AssertNotNull(service3);
            service3.Notify(new EventDiplomaticActionExecuted(newOwner, new string[]
            {
                "PopulationPoliticalEventMinorEmpireAssimilated"
            }, ScoreProviderEvent.MinorEmpireAssimilated));
        }
        // The fleet descriptions come from the preprocessor, so the order must have passed through
        // it whenever DestroyShips is false.
        if (!order.DestroyShips)
        {
            DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
            Hangar hangar = agency.GetHangar<ColonizedStarSystem>(colonizedStarSystem);
            Game.Log("[Colonization] {0}'s owner is changing so the ships in its hangar are moved into {1} fleets", new object[]
            {
                colonizedStarSystem,
                order.FleetsFromHangar.Length
            });
            agency.CreateFleetsFromDescriptions(hangar, order.FleetsFromHangar, colonizedStarSystem.NodePosition);
        }
        if (order.DestroyTradingCompanyImprovements)
        {
            DepartmentOfCommerce agency2 = empire.GetAgency<DepartmentOfCommerce>();
            if (agency2 != null)
            {
                agency2.DestroyTradingCompanyStructuresAtNodePosition(colonizedStarSystem.NodePosition);
            }
        }
        DepartmentOfTheInterior doti = newOwner.GetAgency<DepartmentOfTheInterior>();
        bool canTransferPlanets = colonizedStarSystem.PlanetsColonized.Count > 0 && doti.CanColonize && newOwner == oldOwner;
        SpaceRoots roots = colonizedStarSystem.Node.Roots;
        if (canTransferPlanets && newOwner.CanRootSystems && !doti.IsNodeConnectedToRootNetwork(colonizedStarSystem.Node))
        {
            canTransferPlanets = false;
        }
        if (canTransferPlanets)
        {
            // Moves the planets, populations, improvements and citadel into a new or reused system
            // owned by newOwner, using the GUIDs chosen by the preprocessor.
            ColonizedStarSystem colonizedStarSystem2 = doti.CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(colonizedStarSystem, order.NewColonizedStarSystemGUID, order.NewColonizedStarSystemHangarGUID, order.KeepOriginGrowth);
            doti.AddColonizedPlanetTypesFromSystem(colonizedStarSystem2);
            if (newOwner.CanRootSystems)
            {
                // The roots are bound only after the new system exists, so that they attach to the
                // new owner's network.
                roots.BindAndComplete(newOwner);
            }
            if (!(colonizedStarSystem is ExploitedStarSystem))
            {
                // Only exploited systems skip this, which suggests they have no production queue
                // of their own to remove.
                this.departmentOfIndustry.RemoveQueueFrom<ColonizedStarSystem>(colonizedStarSystem);
            }
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            foreach (ColonizedStarSystem colonizedStarSystem3 in colonizedStarSystemRepositoryService.GetValues(colonizedStarSystem.NodePosition))
            {
                // Clears decay on every system at this node, since the node now has a proper owner
                // again.
                colonizedStarSystem3.SetEmpireWhoCausedDecay(null, null, true);
            }
            colonizedStarSystem2.UpdateMaximumPopulationGrowthStock();
            if (order.FromMinorFactionAssimilation)
            {
                // A system taken through minor faction assimilation starts without full ownership.
                colonizedStarSystem2.SetFullOwnership(false);
            }
            colonizedStarSystem2.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, influenceStock);
            IHackingService service4 = Services.GetService<IHackingService>();
            Game.AssertNotNull(service4);
            // Hacking operations that targeted the old system, and its mothership when it is an
            // exploited system, are retargeted so they do not point at an entity that is about to
            // be unbound.
            service4.SwapOperationsTarget(colonizedStarSystem, colonizedStarSystem2);
            if (colonizedStarSystem is ExploitedStarSystem)
            {
                service4.SwapOperationsTarget(((ExploitedStarSystem)colonizedStarSystem).Mothership, colonizedStarSystem2);
            }
        }
        else
        {
            // On the fallback path nobody takes the planets. Wonders are removed, and this system
            // plus any other decaying systems at the node record the new owners as the cause of
            // decay.
            colonizedStarSystem.RemoveWonderImprovements(false);
            colonizedStarSystem.SetEmpireWhoCausedDecay(newOwner, oldOwner, true);
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            foreach (ColonizedStarSystem colonizedStarSystem3 in colonizedStarSystemRepositoryService.GetValues(colonizedStarSystem.NodePosition))
            {
                if (colonizedStarSystem3.IsInDecay)
                {
                    colonizedStarSystem3.SetEmpireWhoCausedDecay(newOwner, oldOwner, true);
                }
            }
        }
        if (colonizedStarSystem.State == StarSystemState.Outpost)
        {
            IEventService service3 = Services.GetService<IEventService>();
            service3.Notify(new EventOutpostLost(newColonizedStarSystemOwner, newOwner, colonizedStarSystem));
        }
        // Computed before UnbindStarSystem, because after unbinding HomeSystem may no longer match
        // this system.
        bool wasMinorHomeSystem = this.HomeSystem == colonizedStarSystem && base.Empire is MinorEmpire;
        DepartmentOfCommerce.NotifyColonizedStarSystemUpdated(colonizedStarSystem);
        // Unbinding the source system comes after everything that reads from it, including its
        // planets, hangar and the influence value read earlier.
        this.UnbindStarSystem(colonizedStarSystem);
        if (wasMinorHomeSystem)
        {
            MinorEmpire minorEmpire = base.Empire as MinorEmpire;
            // The minor empire is merged into the new owner only after its home system has been
            // unbound.
            minorEmpire.IntegrateTo(newOwner);
        }
        IInfluenceService service5 = Services.GetService<IInfluenceService>();
        service5.UpdateInfluence();
    }

    /// <summary>
    /// Builds the receiving system for the new owner, or reuses an existing one whose GUID matches.
    /// It moves planets one per orbit, takes over populations and sealed properties, and returns
    /// null if this empire cannot colonize.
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
        ColonizedStarSystem colonizedStarSystem = null;
        foreach (ColonizedStarSystem colonizedStarSystem2 in this.AllColonizedStarSystems)
        {
            if (colonizedStarSystem2.GUID == newColonizedStarSystemGUID)
            {
                colonizedStarSystem = colonizedStarSystem2;
                break;
            }
        }
        if (colonizedStarSystem != null)
        {
            // isReusedSystem records that an existing system was reused. Only new systems announce an orbit
            // entity Add at the end, and only reused ones may keep their original growth stock.
            isReusedSystem = true;
            if (colonizedStarSystem.State == StarSystemState.Lost)
            {
                this.SetColonizedStarSystemFromLostStateToColony(colonizedStarSystem, hangarGUID);
            }
            else
            {
                colonizedStarSystem.SetState(StarSystemState.Colony);
            }
        }
        else
        {
            StarSystemState state;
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
            colonizedStarSystem = this.CreateColonizedStarSystem(newColonizedStarSystemGUID, modelStarSystem.NodePosition, hangarGUID, state);
            Game.AssertNotNull(colonizedStarSystem);
        }
        // Orbits that have already been taken. Each orbit receives at most one planet, with the
        // first source processed winning.
        List<int> list = new List<int>();
        if (!(modelStarSystem is ExploitedStarSystem))
        {
            // The loop runs backwards because RemovePlanetColonized shrinks the list during the
            // loop.
            for (int i = modelStarSystem.PlanetsColonized.Count - 1; i >= 0; i--)
            {
                ColonizedPlanet colonizedPlanet = modelStarSystem.PlanetsColonized[i];
                if (!list.Contains(colonizedPlanet.Orbit))
                {
                    list.Add(colonizedPlanet.Orbit);
                    modelStarSystem.RemovePlanetColonized(colonizedPlanet);
                    colonizedPlanet.Bind(colonizedStarSystem, true);
                    colonizedStarSystem.AddColonizedPlanet(colonizedPlanet);
                }
            }
            modelStarSystem.TransferImprovementsToOtherSystem(colonizedStarSystem, false);
            Citadel citadel = modelStarSystem.Citadel;
            if (citadel != null)
            {
                modelStarSystem.UnbindCitadel(false);
                colonizedStarSystem.BindCitadel(citadel);
            }
        }
        else
        {

            // For an exploited system, the planet links are cleared first. Planets belonging to
            // Lost non-exploited systems at the node are then moved with their populations, and
            // the exploited planets only fill the orbits that are still free, with their
            // populations destroyed.
            for (int j = 0; j < modelStarSystem.PlanetsColonized.Count; j++)
            {
                ColonizedPlanet colonizedPlanet2 = modelStarSystem.PlanetsColonized[j];
                colonizedPlanet2.Planet.SetColonizedPlanet(null);
            }
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            foreach (ColonizedStarSystem colonizedStarSystem3 in colonizedStarSystemRepositoryService.GetValues(modelStarSystem.NodePosition))
            {
                if (colonizedStarSystem3 != colonizedStarSystem && !(colonizedStarSystem3 is ExploitedStarSystem) && colonizedStarSystem3.State == StarSystemState.Lost)
                {
                    for (int k = colonizedStarSystem3.PlanetsColonized.Count - 1; k >= 0; k--)
                    {
                        ColonizedPlanet colonizedPlanet3 = colonizedStarSystem3.PlanetsColonized[k];
                        if (!list.Contains(colonizedPlanet3.Orbit))
                        {
                            list.Add(colonizedPlanet3.Orbit);
                            colonizedStarSystem3.RemovePlanetColonized(colonizedPlanet3);
                            colonizedPlanet3.Bind(colonizedStarSystem, true);
                            colonizedStarSystem.AddColonizedPlanet(colonizedPlanet3);
                        }
                    }
                    colonizedStarSystem3.TransferImprovementsToOtherSystem(colonizedStarSystem, false);
                }
            }
            for (int l = modelStarSystem.PlanetsColonized.Count - 1; l >= 0; l--)
            {
                ColonizedPlanet colonizedPlanet4 = modelStarSystem.PlanetsColonized[l];
                if (!list.Contains(colonizedPlanet4.Orbit))
                {
                    list.Add(colonizedPlanet4.Orbit);
                    modelStarSystem.RemovePlanetColonized(colonizedPlanet4);
                    colonizedPlanet4.DestroyAllPopulations();
                    colonizedPlanet4.Bind(colonizedStarSystem, true);
                    colonizedStarSystem.AddColonizedPlanet(colonizedPlanet4);
                }
            }
            Mothership mothership = ((ExploitedStarSystem)modelStarSystem).Mothership;
            List<TraitorPopulation> movedTraitors = new List<TraitorPopulation>();
            // Mothership populations move to the system. Traitors are then handed out per planet,
            // with each planet taking at most as many as its own population of that affinity. For
            // example, 3 people and 5 traitors moves 3 traitors.
            foreach (Population population in mothership.PopulationsByAffinity.Values)
            {
                colonizedStarSystem.AddPopulation(population.Affinity, population.Count, null, true, false, null);
                for (int m = 0; m < colonizedStarSystem.PlanetsColonized.Count; m++)
                {
                    ColonizedPlanet colonizedPlanet5 = colonizedStarSystem.PlanetsColonized[m];
                    PopulationPlanet populationPlanet = colonizedPlanet5.GetPopulationByAffinity(population.Affinity) as PopulationPlanet;
                    if (populationPlanet != null)
                    {
                        int traitorCount = Math.Min(populationPlanet.Count, mothership.TraitorPopulations.Count);
                        if (traitorCount > 0)
                        {
                            mothership.RemoveTraitors(traitorCount, movedTraitors, false);
                            Game.Assert(movedTraitors.Count > 0);
                            for (int n = 0; n < movedTraitors.Count; n++)
                            {
                                populationPlanet.AddTraitorPopulation(movedTraitors[n], false);
                            }
                            movedTraitors.Clear();
                        }
                    }
                }
            }
            // Remaining traitors and all but one mothership population are cleared once the others
            // have been redistributed.
            mothership.RemoveAllTraitors();
            mothership.DestroyAllPopulationsButOne();
        }
        // Foreign affinities unknown to this empire are emptied out, unless they are unmovable.
        // The total number removed is converted into resources through
        // FillResourcesGainFromPopulationLoss and paid to the treasury.
        if (colonizedStarSystem.Empire.KillForeignPopulationOnInvade)
        {
            int removedPopulationCount = 0;
            Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
            for (int num3 = 0; num3 < colonizedStarSystem.PlanetsColonized.Count; num3++)
            {
                ColonizedPlanet colonizedPlanet6 = colonizedStarSystem.PlanetsColonized[num3];
                List<Population> planetPopulations = new List<Population>(colonizedPlanet6.PopulationsByAffinity.Values);
                for (int num4 = 0; num4 < planetPopulations.Count; num4++)
                {
                    Population population2 = planetPopulations[num4];
                    StaticString key = population2.Affinity;
                    // The affinity entry is registered with zero count, so the system knows about
                    // it even if the planet population is removed next.
                    colonizedStarSystem.AddPopulation(key, 0, null, true, false, null);
                    if (!this.populationsByAffinity.ContainsKey(key) && !population2.IsUnmovable)
                    {
                        int removedCount = population2.Count;
                        removedPopulationCount += population2.Count;
                        this.TransferPopulationOnStarSystem(colonizedPlanet6.ColonizedStarSystem, key, -removedCount, colonizedPlanet6, false, null);
                    }
                }
            }
            this.FillResourcesGainFromPopulationLoss(removedPopulationCount, dictionary);
            DepartmentOfTheTreasury agency = this.empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(agency);
            foreach (KeyValuePair<StaticString, float> keyValuePair in dictionary)
            {
                agency.TryTransferResources(this.empire, keyValuePair.Key, keyValuePair.Value);
            }
        }
        else
        {
            for (int num6 = 0; num6 < colonizedStarSystem.PlanetsColonized.Count; num6++)
            {
                ColonizedPlanet colonizedPlanet7 = colonizedStarSystem.PlanetsColonized[num6];
                foreach (Population population3 in colonizedPlanet7.PopulationsByAffinity.Values)
                {
                    this.CreatePopulation(population3.Affinity);
                    colonizedStarSystem.AddPopulation(population3.Affinity, 0, null, true, false, null);
                }
            }
            foreach (Population population4 in modelStarSystem.PopulationsByAffinity.Values)
            {
                this.CreatePopulation(population4.Affinity);
                colonizedStarSystem.AddPopulation(population4.Affinity, 0, null, true, false, null);
            }
        }
        colonizedStarSystem.RefreshPopulationsRelationToEmpire();
        // These values are saved before the sealed properties are copied from the model, because
        // that copy would overwrite them. They are restored afterwards.
        float propertyValue = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock);
        float propertyValue2 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
        float propertyValue3 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemLevel);
        float propertyValue4 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.Ownership);
        float propertyValue5 = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceStock);
        colonizedStarSystem.SimulationObject.CopySealedPropertiesValues(modelStarSystem);
        colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemInfluenceStock, propertyValue5);
        colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.Ownership, propertyValue4);
        colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemLevel, propertyValue3);
        // The flag is 1 only when this node is the home system of the receiving empire.
        colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HasNativeHomeSystemOwner, (float)((colonizedStarSystem.Node.HomeSystemEmpireIndex != this.empire.Index) ? 0 : 1));
        for (int num7 = 0; num7 < modelStarSystem.LeechedResources.Count; num7++)
        {
            // Leeched resources from the model are reset, so they do not carry over to the new
            // owner.
            colonizedStarSystem.SetPropertyBaseValue(modelStarSystem.LeechedResources[num7], 0f);
        }
        // The original growth stock is kept only for a reused system when asked. Otherwise the
        // stock is recomputed from the current population.
        if (isReusedSystem && keepOriginalGrowth)
        {
            colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.MaximumSystemGrowthStock, propertyValue);
            colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, propertyValue2);
        }
        else
        {
            colonizedStarSystem.UpdateMaximumPopulationGrowthStock();
            float growthLimit = DepartmentOfTheInterior.ComputeGrowthLimit(colonizedStarSystem, colonizedStarSystem.PopulationCount, null);
            colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, growthLimit);
        }
        bool traitorsRemoved = false;
        for (int num9 = 0; num9 < colonizedStarSystem.PlanetsColonized.Count; num9++)
        {
            ColonizedPlanet colonizedPlanet8 = colonizedStarSystem.PlanetsColonized[num9];
            foreach (KeyValuePair<StaticString, Population> keyValuePair2 in colonizedPlanet8.PopulationsByAffinity)
            {
                PopulationPlanet populationPlanet2 = keyValuePair2.Value as PopulationPlanet;
                Game.AssertNotNull(populationPlanet2);
                // The new owner's own traitors are dropped, and any remaining ones become unknown
                // again. Traitor state is refreshed only if something was actually removed.
                traitorsRemoved |= populationPlanet2.RemoveEmpireTraitors(colonizedStarSystem.Empire);
                for (int num10 = 0; num10 < populationPlanet2.TraitorPopulations.Count; num10++)
                {
                    populationPlanet2.TraitorPopulations[num10].IsKnown = false;
                }
            }
        }
        if (traitorsRemoved)
        {
            this.colonizedStarSystemRepository.Target.RefreshTraitors(colonizedStarSystem.Node);
            IHackingService service = Services.GetService<IHackingService>();
            Game.AssertNotNull(service);
            service.NotifyTraitorsChanged();
        }
        base.Empire.Refresh(false);
        this.RefreshPopulationsAspirations();
        colonizedStarSystem.Node.NotifyColonizationChanged();
        // Only a newly created system is announced as an added orbit entity, since a reused one is
        // already present at the node.
        if (!isReusedSystem)
        {
            colonizedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, colonizedStarSystem);
        }
        colonizedStarSystem.SetVisionActive(true, true);
        colonizedStarSystem.SetVisionAndFogOfWarDirty();
        return colonizedStarSystem;
    }
}
