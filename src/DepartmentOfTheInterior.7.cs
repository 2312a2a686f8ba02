using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class DepartmentOfTheInterior : Agency, IEnumerable<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>
{ 
    /// <summary>
    /// Validates an OrderColonize before it is processed and fills in the data the processor relies
    /// on: the colony ship GUID, the new entity GUIDs and the growth provider. Returns false and
    /// logs a warning on any failed check, so the order is not processed.
    /// </summary>
    private bool ColonizePreprocessor(OrderColonize order)
    {
        if (!CanColonize)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the empire cannot colonize", new object[] {
                base.Empire,
                ((object)order).GetType()
            });
            return false;
        }
        Planet planet;
        if (!gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: could not retrieve entity #{2}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                order.PlanetGUID
            });
            return false;
        }
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        // Fleet colonization is checked against outpost-settling rules instead of planet
        // colonizability. Quest and Hacking contexts skip the colonizability check entirely, so
        // those orders can settle planets the empire could not normally colonize.
        if (order.Context == ColonizationContext.ColonizationByFleet)
        {    
            if (!colonizedStarSystemRepositoryService.CanSettleOutpost(empire, planet, null))
            {
                Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot settle an outpost on {2}", new object[] {
                    base.Empire,
                    ((object)order).GetType(),
                    planet
                });
                return false;
            }
        }
        else if (order.Context != ColonizationContext.Quest && order.Context != ColonizationContext.Hacking && !planet.IsColonizable(empire, null))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not colonizable by the empire", new object[] {
                base.Empire,
                ((object)order).GetType(),
                planet
            });
            return false;
        }
        // An invalid FleetGUID is allowed: the order then carries no colony ship, and the
        // processor neither consumes a ship nor reads population on board.
        if (order.FleetGUID.IsValid)
        {
            Fleet fleet;
            if (!gameEntityRepository.Target.TryGetValue<Fleet>(order.FleetGUID, out fleet))
            {
                Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: could not retrieve entity #{2}", new object[] {
                    base.Empire,
                    ((object)order).GetType(),
                    order.FleetGUID
                });
                return false;
            }
            Ship ship = null;
            // Only the first ship tagged ShipRoleColonizer is chosen; the processor destroys
            // exactly this one ship and keeps the rest of the fleet.
            for (int i = 0; i < fleet.Ships.Count; i++)
            {
                if (fleet.Ships[i].SimulationObject.Tags.Contains((StaticString)"ShipRoleColonizer"))
                {
                    ship = fleet.Ships[i];
                    break;
                }
            }
            if (ship == null)
            {
                Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} does not contain a ship with tag 'ShipRoleColonizer'", new object[] {
                    base.Empire,
                    ((object)order).GetType(),
                    fleet
                });
                return false;
            }
            order.ColonyShipGUID = ship.GUID;
        }
        // When DoNotGenerateGUIDs is set, the caller must already have filled the system, planet,
        // hangar and propaganda GUIDs on the order. Later steps here and in the processor use
        // ColonizedStarSystemGUID without generating it.
        if (!order.DoNotGenerateGUIDs)
        {
            GameEntityGUID systemGUID;
            GameEntityGUID planetGUID;
            GameEntityGUID hangarGUID;
            GameEntityGUID propagandaGUID;
            if (!this.GetOrGenerateGUIDsForColonization(planet, order.SystemState, out systemGUID, out planetGUID, out hangarGUID, out propagandaGUID))
            {
                Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GUID generation failed.", new object[] {
                    base.Empire,
                    ((object)order).GetType()
                });
                return false;
            }
            order.ColonizedStarSystemGUID = systemGUID;
            order.ColonizedPlanetGUID = planetGUID;
            order.HangarGUID = hangarGUID;
            order.PropagandaGUID = propagandaGUID;
        }
        // Outposts may draw growth from a nearby colony through migration. Only the chosen
        // provider's GUID is stored here; the processor checks again that it can still emigrate
        // before linking it.
        if (order.SystemState == StarSystemState.Outpost) {
            var growthProvider = GetMostSuitableColonyForOutpostMigration(planet.StarSystemNode);
            if (growthProvider != null) {
                order.GrowthProviderGUID = growthProvider.GUID;
            }
        }
        // Root colonization hands any foreign outposts on this node over to this empire. It then
        // queues a change to Colony state and a one-unit population transfer for the new system.
        // These orders are posted to the server, so they run after this one rather than inside it.
        if (order.ColonizedStarSystemGUID.IsValid && planet.CanBeRootColonized(empire, null))
        {
            IEnumerable<ColonizedStarSystem> values = colonizedStarSystemRepositoryService.GetValues(planet.StarSystemNode.NodePosition);
            foreach (ColonizedStarSystem colonizedStarSystem in values)
            {
                if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.Empire != base.Empire)
                {
                    OrderSwapColonizedStarSystemOwner order2 = new OrderSwapColonizedStarSystemOwner(colonizedStarSystem.Empire.Index, colonizedStarSystem, empire, empire, false, false, false, false);
                    empire.PlayerControllers.Server.PostOrder(order2);
                }
            }
            OrderChangeStarSystemState order3 = new OrderChangeStarSystemState(empire.Index, order.ColonizedStarSystemGUID, StarSystemState.Colony);
            empire.PlayerControllers.Server.PostOrder(order3);
            OrderTransferPopulationOnSystem order4 = new OrderTransferPopulationOnSystem(empire.Index, order.ColonizedStarSystemGUID, empire.Faction.MajorPopulationAffinity.Affinity, 1);
            empire.PlayerControllers.Server.PostOrder(order4);
        }
        return true;
    }

    /// <summary>
    /// Carries out a preprocessed OrderColonize. It stops silently on the first missing entity, so
    /// steps after a failed lookup never run.
    /// </summary>
    private IEnumerator ColonizeProcessor(OrderColonize order)
    {
        Planet planet;
        if (!gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: could not retrieve entity #{2}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                order.PlanetGUID
            });
            yield break;
        }
        Ship ship = null;
        if (order.ColonyShipGUID.IsValid && !gameEntityRepository.Target.TryGetValue<Ship>(order.ColonyShipGUID, out ship))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: could not retrieve entity #{2}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                order.ColonyShipGUID
            });
            yield break;
        }
        // Population on board the colony ship replaces the order's PopulationToTransfer only when
        // UsePopulationOnBoard is set and a ship was resolved.
        TransitingPopulation[] transitingPopulation = order.PopulationToTransfer;
        if (ship != null && order.UsePopulationOnBoard)
        {
            transitingPopulation = ship.PopulationOnBoard;
            global::Game.AssertNotNull(transitingPopulation);
        }
        if (this.ColonizePlanetAndStarSystem(planet, order.ColonizedStarSystemGUID, order.ColonizedPlanetGUID, order.HangarGUID, transitingPopulation, order.SystemState, null, order.Context, false))
        {
            ColonizedStarSystem colonizedStarSystem;
            if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
            {
                Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] {
                    empire,
                    ((object)order).GetType(),
                    order.ColonizedStarSystemGUID
                });
                yield break;
            }
            if (order.SetFullOwnership)
            {
                colonizedStarSystem.SetFullOwnership(false);
            }
            // The colony ship is destroyed only after colonization succeeded, so a failed attempt
            // keeps the ship.
            if (ship != null)
            {
                DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
                agency.DestroyShip(ship, true, true, true, -1, false);
            }
            if (order.GrowthProviderGUID.IsValid) {
                ColonizedStarSystem provider;
                if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.GrowthProviderGUID, out provider)) {
                    Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] {
                        empire,
                        ((object)order).GetType(),
                        order.GrowthProviderGUID
                    });
                    // A missing growth provider ends the processor here, which also skips the
                    // quest root handling below.
                    yield break;
                }
                if (provider.CanEmigrateToOutpost(colonizedStarSystem, null)) {
                    colonizedStarSystem.SetColonyWhichProvidesGrowthViaMigration(provider);
                }
            }
            // For quest colonization on a node with unowned roots, roots connected to the empire's
            // network are bound and completed. Otherwise the system is marked as decayed by this
            // empire and unbound from the roots.
            if (order.Context == ColonizationContext.Quest && CanUseRoots() && colonizedStarSystem.Node.Roots.Owner == null)
            {
                if (IsNodeConnectedToRootNetwork(colonizedStarSystem.Node))
                {
                    SpaceRoots roots = colonizedStarSystem.Node.Roots;
                    roots.BindAndComplete(empire);
                    yield break;
                }
                colonizedStarSystem.SetEmpireWhoCausedDecay(empire, empire, false);
                UnbindStarSystem(colonizedStarSystem);
            }
        }
        yield break;
    }

    /// <summary>
    /// Accepts the order only for an uncolonized planet inside a star system that this empire holds
    /// as an ExploitedStarSystem. It generates the colonized planet GUID on success.
    /// </summary>
    private bool ColonizeExploitedStarSystemPlanetPreprocessor(OrderColonizeExploitedStarSystemPlanet order)
    {
        if (!order.PlanetGUID.IsValid)
        {
            Diagnostics.LogError("Order preprocessing failed because the planet guid is not valid.");
            return false;
        }

        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();

        IGameEntity gameEntity;
        if (!service.TryGetValue(order.PlanetGUID, out gameEntity))
        {
            Game.LogError("Order preprocessing failed because the entity is not referenced.");
            return false;
        }

        Planet planet = gameEntity as Planet;
        if (planet == null)
        {
            Game.LogError("Order preprocessing failed because the entity is not a planet.");
            return false;
        }

        if (planet.IsColonized)
        {
            Game.LogError("Order preprocessing failed because the planet is already colonized.");
            return false;
        }

        ColonizedStarSystem colonizedStarSystem;
        if (this.colonizedStarSystemRepository.Target.TryGetValue(this.empire, planet.StarSystemNode.NodePosition, out colonizedStarSystem))
        {
            ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
            if (exploitedStarSystem == null)
            {
                Game.LogError("Preprocessor failed because the planet is not on an exploited star system.");
                return false;
            }
        }
        else
        {
            Game.LogError("Preprocessor failed because the planet is not on a colonized star system.");
            return false;
        }

        order.ColonizedPlanetGUID = this.gameEntityRepository.Target.GenerateGUID();
        if (!order.ColonizedPlanetGUID.IsValid)
        {
            Game.LogError("Preprocessor failed because the generated GUID is not valid.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Repeats the preprocessor checks, since entity state may have changed between preprocessing
    /// and processing. It also resolves the mothership, which the preprocessor does not check.
    /// </summary>
    private IEnumerator ColonizeExploitedStarSystemPlanetProcessor(OrderColonizeExploitedStarSystemPlanet order)
    {
        if (!order.PlanetGUID.IsValid)
        {
            Diagnostics.LogError("Order processing failed because the planet guid is not valid.");
            yield break;
        }

        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();

        IGameEntity gameEntity;
        if (!service.TryGetValue(order.PlanetGUID, out gameEntity))
        {
            Diagnostics.LogError("Order processing failed because the entity is not referenced.");
            yield break;
        }

        Planet planet = gameEntity as Planet;
        if (planet == null)
        {
            Diagnostics.LogError("Order processing failed because the entity is not a planet.");
            yield break;
        }

        if (planet.IsColonized)
        {
            Diagnostics.LogError("Order processing failed because the planet is already colonized.");
            yield break;
        }

        IGameEntity gameEntity2;
        if (!service.TryGetValue(order.MothershipGUID, out gameEntity2))
        {
            Diagnostics.LogError("Order processing failed because the entity is not referenced.");
            yield break;
        }

        Mothership mothership = gameEntity2 as Mothership;
        if (mothership == null)
        {
            Diagnostics.LogError("Order processing failed because the entity is not a mothership.");
            yield break;
        }

        ColonizedStarSystem starSystem = this.GetStarSystem(planet.StarSystemNode.NodePosition, false);
        if (starSystem == null)
        {
            Diagnostics.LogError("Order processing failed because the planet was not linked to a colonized star system.");
            yield break;
        }

        ExploitedStarSystem exploitedStarSystem = starSystem as ExploitedStarSystem;
        if (exploitedStarSystem == null)
        {
            Diagnostics.LogError("Order processing failed because the planet was not linked to an exploited star system.");
            yield break;
        }

        this.ColonizeExploitedStarSystemPlanet(order.ColonizedPlanetGUID, exploitedStarSystem, planet, mothership);
        // The empire is refreshed and the node notified only after the planet is attached, so that
        // derived values and listeners see the new colonized planet.
        this.empire.Refresh(false);
        planet.StarSystemNode.NotifyColonizationChanged();
        yield break;
    }

    /// <summary>
    /// Dust buyout runs all of ColonizePreprocessor first, including its GUID generation and any
    /// root orders it posts, then adds buyout, exploration and cost checks.
    /// </summary>
    private bool ColonizeWithDustPreprocessor(OrderColonizeWithDust order)
    {
        if (!ColonizePreprocessor(order))
        {
            return false;
        }
        Planet planet;
        if (!gameEntityRepository.Target.TryGetValue<Planet>(order.PlanetGUID, out planet))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                order.PlanetGUID
            });
            return false;
        }
        bool canBuyoutInSystem = DepartmentOfTheTreasury.CanBuyoutOutpostInStarSystem(planet.StarSystemNode, base.Empire);
        if (!canBuyoutInSystem)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot buyout outpost on {2}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                planet.StarSystemNode
            });
            return false;
        }
        // The node must have an exploration level of at least 4 for this empire; lower values
        // reject the order.
        if ((int)planet.StarSystemNode.Exploration[empire] < 4)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not revealed", new object[] {
                base.Empire,
                ((object)order).GetType(),
                planet.StarSystemNode
            });
            return false;
        }
        // The cost is stored on the order so the processor charges exactly the amount checked
        // here, even if the computed price changes in between.
        float outpostBuyoutCost = DepartmentOfTheTreasury.GetOutpostBuyoutCost(planet, base.Empire);
        order.MoneyCost = outpostBuyoutCost;
        DepartmentOfTheTreasury agency = base.Empire.GetAgency<DepartmentOfTheTreasury>();
        // The transfer is tested as a negative amount, a withdrawal. The value is passed by ref,
        // so the logged amount is whatever the check left in it.
        float withdrawalAmount = -order.MoneyCost;
        if (!agency.IsTransferOfResourcePossible(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, ref withdrawalAmount))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                withdrawalAmount,
                DepartmentOfTheTreasury.Resources.EmpireMoney
            });
            return false;
        }
        return true;
    }
    private System.Collections.IEnumerator ColonizeWithDustProcessor(OrderColonizeWithDust order)
    {
        // The base processor runs first. The money is charged afterwards, so the buyout is paid
        // only when the colonized system can be found.
        yield return this.ColonizeProcessor(order);
        ColonizedStarSystem colonizedStarSystem;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                order.ColonizedStarSystemGUID
            });
            yield break;
        }
        if (base.Empire.Faction.MajorPopulationAffinity != null)
        {
            // A population of the empire's major affinity is added to the new system, provided the
            // faction has a major affinity.
            colonizedStarSystem.AddPopulation(base.Empire.Faction.MajorPopulationAffinity.Affinity, 0, null, true, false, null);
        }
        // A zero cost skips the treasury call altogether.
        if (order.MoneyCost != 0f)
        {
            DepartmentOfTheTreasury agency = base.Empire.GetAgency<DepartmentOfTheTreasury>();
            float withdrawalAmount = -order.MoneyCost;
            if (!agency.TryTransferResources(base.Empire, DepartmentOfTheTreasury.Resources.EmpireMoney, withdrawalAmount))
            {
                Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[] {
                    base.Empire,
                    ((object)order).GetType(),
                    withdrawalAmount,
                    DepartmentOfTheTreasury.Resources.EmpireMoney
                });
                yield break;
            }
        }
        // Each buyout refills the cost malus stock to its maximum, which raises the price of the
        // next buyout.
        base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.OutpostBuyoutCostTurnMalusStock, base.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumOutpostBuyoutCostTurnMalus));
        base.Empire.Refresh(false);
        IContextualDiplomacyService service = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
        global::Game.AssertNotNull(service);
        service.NotifySystemColonized(colonizedStarSystem);
        yield break;
    }

    private bool ColonizeWithRootsPreprocessor(OrderColonizeWithRoots order)
    {
        if (!ColonizePreprocessor(order))
        {
            return false;
        }
        return true;
    }
    private System.Collections.IEnumerator ColonizeWithRootsProcessor(OrderColonizeWithRoots order)
    {
        yield return this.ColonizeProcessor(order);
        ColonizedStarSystem colonizedStarSystem;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(order.ColonizedStarSystemGUID, out colonizedStarSystem))
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] {
                base.Empire,
                ((object)order).GetType(),
                order.ColonizedStarSystemGUID
            });
            yield break;
        }
        // Diplomacy is notified only when this is the first colonized planet in the system, so
        // adding planets to a system already held does not notify again.
        if (colonizedStarSystem.PlanetsColonized.Count == 1)
        {
            IContextualDiplomacyService service = Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
            global::Game.AssertNotNull(service);
            service.NotifySystemColonized(colonizedStarSystem);
        }
        yield break;
    }

    /// <summary>
    /// Accepts the order only for a system that is under another system's influence and has movable
    /// population above zero. It stores the resource amount and the population kind to consume.
    /// </summary>
    private bool ConsumeInfluencedSystemPopulationPreprocessor(OrderConsumeInfluencedSystemPopulation order)
    {
        ColonizedStarSystem starSystem = this.GetStarSystem(order.SystemGUID, false);
        if (starSystem == null)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity#{2}", new object[] {
                this.empire,
                ((object)order).GetType(),
                order.SystemGUID
            });
            return false;
        }
        if (starSystem.SystemWhichInfluences == null)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not under a system's influence", new object[] {
                this.empire,
                ((object)order).GetType(),
                starSystem
            });
            return false;
        }
        if (starSystem.MovablePopulationCount <= 0)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} has no valid population", new object[] {
                this.empire,
                ((object)order).GetType(),
                starSystem
            });
            return false;
        }
        float lifeforceToConsume;
        Cyrotor.StaticString propertyName;
        GetPopulationConsumptionValues(starSystem, starSystem.SystemWhichInfluences, out lifeforceToConsume, out propertyName);
        order.ResourceAmount = lifeforceToConsume;
        order.ConsumedPopulationName = propertyName;
        return true;
    }

    private System.Collections.IEnumerator ConsumeInfluencedSystemPopulationProcessor(OrderConsumeInfluencedSystemPopulation order)
    {
        ColonizedStarSystem colonizedStarSystem = this.GetStarSystem(order.SystemGUID, false);
        if (colonizedStarSystem == null)
        {
            Cyrotor.Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity#{2}", new object[] {
                this.empire,
                ((object)order).GetType(),
                order.SystemGUID
            });
            yield break;
        }
        global::Game.Assert(!Cyrotor.StaticString.IsNullOrEmpty(order.ConsumedPopulationName), "Invalid consumed population name");
        // Removes one unit of the chosen population kind; the -1 is the amount passed to the
        // transfer.
        this.TransferPopulationOnStarSystem(colonizedStarSystem, order.ConsumedPopulationName, -1, null, false, null);
        // NewOwnerIndex must be a valid index into the game's empires; it is cast and used without
        // a bounds check.
        Empire newOwner = this.Game.Empires[(int)order.NewOwnerIndex];
        DepartmentOfTheTreasury agency = newOwner.GetAgency<DepartmentOfTheTreasury>();
        global::Game.AssertNotNull(agency);
        // The lifeforce is paid to the influencing empire, and its conversion progress on this
        // system is reset to zero.
        agency.TryTransferResources(newOwner, DepartmentOfTheTreasury.Resources.EmpireLifeforce, order.ResourceAmount);
        colonizedStarSystem.SetInfluenceConversionProgress(newOwner, 0f);
        global::Game.Assert(this.eventService != null && this.eventService.IsAlive);
        this.eventService.Target.Notify(new EventInfluencedSystemPopulationConsumed(this.empire, newOwner, colonizedStarSystem, order.ConsumedPopulationName));
        yield break;
    }

    /// <summary>
    /// Validates a mothership-created exploited system. It generates the exploited system GUID, one
    /// planet GUID for each planet where the mothership's empire can settle an outpost, and a
    /// hangar GUID.
    /// </summary>
    private bool CreateExploitedStarSystemPreprocessor(OrderCreateExploitedStarSystem order)
    {
        IGameEntityRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        global::Game.AssertNotNull(service);
        StarSystemNode starSystemNode;
        if (!service.TryGetValue<StarSystemNode>(order.StarSystemNodeGUID, out starSystemNode))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] {
                empire,
                ((object)order).GetType(),
                order.StarSystemNodeGUID
            });
            return false;
        }
        Mothership mothership;
        if (!service.TryGetValue<Mothership>(order.MothershipGUID, out mothership))
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] {
                empire,
                ((object)order).GetType(),
                order.MothershipGUID
            });
            return false;
        }
        // The mothership must be garrisoned in a fleet, because the outpost check uses that
        // fleet's empire.
        Fleet fleet = mothership.Garrison as Fleet;
        if (fleet == null)
        {
            Cyrotor.Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Mothership#{2} is not in a Fleet", new object[] {
                empire,
                ((object)order).GetType(),
                order.MothershipGUID
            });
            return false;
        }
        order.ExploitedStarSystemGUID = service.GenerateGUID();
        if (!order.ExploitedStarSystemGUID.IsValid)
        {
            global::Game.LogWarning("Preprocessor failed because the generated GUID is not valid.", new object[0]);
            return false;
        }
        IColonizedStarSystemRepositoryService service2 = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        List<GameEntityGUID> newPlanetGUIDs = new List<GameEntityGUID>();
        for (int i = 0; i < starSystemNode.Planets.Count; i++)
        {
            Planet planet = starSystemNode.Planets[i];
            if (service2.CanSettleOutpost(fleet.Empire, planet, null))
            {
                // The generated planet GUIDs are in the same order as the settleable planets in
                // starSystemNode.Planets, but do not say which planet each belongs to.
                newPlanetGUIDs.Add(service.GenerateGUID());
            }
        }
        // A node with no settleable planet is rejected rather than producing an exploited system
        // that holds no planets.
        if (newPlanetGUIDs.Count <= 0)
        {
            global::Game.LogWarning("Preprocessor failed because the star system node '{0}' has 0 colonizable planets", new object[] {
                starSystemNode
            });
            return false;
        }
        order.ColonizedPlanetsGUIDs = newPlanetGUIDs.ToArray();
        order.HangarGUID = service.GenerateGUID();
        if (!order.HangarGUID.IsValid)
        {
            global::Game.LogWarning("Order preprocessing failed because the hangar GUID generation failed.", new object[0]);
            return false;
        }
        return true;
    }
}
