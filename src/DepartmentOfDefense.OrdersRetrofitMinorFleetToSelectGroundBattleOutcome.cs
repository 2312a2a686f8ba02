/*
 * Validates and executes four kinds of ship orders for an empire: rebinding a minor fleet's ships
 * to named designs, upgrading ships to the newest revision of their model, scrapping ships, and
 * choosing the outcome of a ground battle. Each order has a preprocessor that returns false to
 * reject it and a coroutine processor that applies it. Some preprocessors also write into the
 * order (resolved design GUIDs, combined retrofit costs, dust refund), and the matching processor
 * reads those values instead of recomputing them. Each processor looks its entities up again by
 * GUID and stops with a logged error at the first one it cannot find. The ground battle pair
 * shares the pendingGroundBattleOutcomes dictionary: the preprocessor requires an entry for the
 * battle, and the processor either stores the chosen outcome name there or applies the outcome and
 * removes the entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public partial class DepartmentOfDefense : Agency, IBattleActionProvider, IGameStateUpdatable<GameClientState_Turn_Finished>, IGameStateUpdatable<GameClientState_Turn_Main>
{
    /// <summary>
    /// Rejects the order if the fleet cannot be found, is in an encounter, holds fewer ships than
    /// the order lists designs, or if any listed design name does not match one of this empire's
    /// AvailableShipDesigns.
    /// </summary>
    private bool RetrofitMinorFleetPreprocessor(OrderRetrofitMinorFleet order)
    {
        Fleet entity;
        if (!this.gameEntityRepositoryService.Target.TryGetValue<Fleet>(order.FleetGUID, out entity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.FleetGUID
            });
            return false;
        }
        if (entity.IsInEncounter)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is in encounter", new object[]
            {
                this.empire,
                order.GetType(),
                entity.LocalizedName
            });
            return false;
        }
        // More ships than designs is allowed: the processor destroys the surplus. Fewer ships than
        // designs would make the processor index past the end of fleet.Ships, so that case is
        // rejected here.
        if (entity.ShipsCount < order.ShipDesigns.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid ShipDesign count", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        for (int i = 0; i < order.ShipDesigns.Length; i++)
        {
            // The design is only resolved to confirm it exists; the processor resolves it again
            // before using it.
            ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, order.ShipDesigns[i]);
            if (shipDesignByDefinitionName == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ShipDesign {2} for {3}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipDesigns[i],
                    this.empire
                });
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Rebinds the fleet's ships to the order's designs by position, destroys every ship beyond the
    /// number of designs, then records the order's state on the fleet and refreshes it.
    /// </summary>
    private IEnumerator RetrofitMinorFleetProcessor(OrderRetrofitMinorFleet order)
    {
        Fleet fleet;
        if (!this.gameEntityRepositoryService.Target.TryGetValue<Fleet>(order.FleetGUID, out fleet))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.FleetGUID
            });
            yield break;
        }
        for (int i = 0; i < order.ShipDesigns.Length; i++)
        {
            ShipDesign shipDesignByDefinitionName = DepartmentOfDefense.GetShipDesignByDefinitionName(this.AvailableShipDesigns, order.ShipDesigns[i]);
            if (shipDesignByDefinitionName == null)
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ShipDesign {2} for {3}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipDesigns[i],
                    this.empire
                });
                yield break;
            }
            // Design i goes to ship i, so the order's design array is matched to the fleet's
            // current ship order.
            Ship ship = fleet.Ships[i];
            ship.BindShipDesign(shipDesignByDefinitionName, false);
        }
        // Surplus ships are destroyed through the DepartmentOfDefense of the fleet's owning
        // empire, not through this instance.
        DepartmentOfDefense agency = fleet.Empire.GetAgency<DepartmentOfDefense>();
        Game.AssertNotNull(agency);
        // Walks from the last ship down to index ShipDesigns.Length, so each removal only affects
        // slots already visited. With 5 ships and 3 designs, j takes 4 then 3, and j == 3 is the
        // last removal. If ship and design counts are equal the loop does not run.
        for (int j = fleet.ShipsCount - 1; j >= order.ShipDesigns.Length; j--)
        {
            bool isLastRemoval = j == order.ShipDesigns.Length;
            // The final argument is true for every removal except the last, so only the final
            // DestroyShip call of this order receives false.
            agency.DestroyShip(fleet.Ships[j], true, true, true, -1, !isLastRemoval);
        }
        fleet.EmpireStateAtCreation = order.State;
        fleet.Refresh(false);
        yield break;
    }

    /// <summary>
    /// Rewrites order.ShipsToRetrofit in place, dropping ships that are already at their model's
    /// newest revision and filling in the target design GUID for the rest. It sums their retrofit
    /// costs, rejects the order if the empire cannot pay them, and stores the total in
    /// order.RetrofitCosts for the processor to charge.
    /// </summary>
    private bool RetrofitShipsPreprocessor(OrderRetrofitShips order)
    {
        if (order.ShipsToRetrofit.Count == 0)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No ships to retrofit", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        List<RetrofitCost> totalRetrofitCosts = new List<RetrofitCost>();
        for (int i = 0; i < order.ShipsToRetrofit.Count; i++)
        {
            OrderRetrofitShips.ShipRetrofitData shipRetrofitData = order.ShipsToRetrofit[i];
            if (!shipRetrofitData.ShipGUID.IsValid)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: There is an invalid GUID", new object[]
                {
                    this.empire,
                    order.GetType()
                });
                return false;
            }
            Ship ship;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsToRetrofit[i].ShipGUID, out ship))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipsToRetrofit[i].ShipGUID
                });
                return false;
            }
            if (!DepartmentOfDefense.IsShipAvailableForRepair(ship, null))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not available for repair.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    ship
                });
                return false;
            }
            // The target is always the latest design of the ship's own model; any design GUID
            // already present in the entry is replaced below.
            ShipDesign latestShipDesignOfModel = this.GetLatestShipDesignOfModel(ship.ShipDesign.Model);

            // Ships with no newer revision are removed, and i is decremented so the entry that
            // shifts into slot i is still checked. Example: a ship at revision 3 whose model's
            // latest revision is also 3 is dropped.
            if (latestShipDesignOfModel == null || latestShipDesignOfModel.Revision <= ship.ShipDesign.Revision)
            {
                order.ShipsToRetrofit.RemoveAt(i);
                i--;
            }
            else
            {
                // The entry is rebuilt with the chosen design's GUID, and the processor looks the
                // design up by that GUID.
                order.ShipsToRetrofit[i] = new OrderRetrofitShips.ShipRetrofitData(order.ShipsToRetrofit[i].ShipGUID, latestShipDesignOfModel.GUID);
                List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(this.empire, ship, latestShipDesignOfModel);
                // This ship's costs are folded into the running total that the affordability check
                // and the processor use.
                RetrofitCost.Combine(ref totalRetrofitCosts, retrofitCosts);
            }
        }
        // This second empty check catches orders where every listed ship was already up to date
        // and has been removed above.
        if (order.ShipsToRetrofit.Count == 0)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No ships to retrofit", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        DepartmentOfTheTreasury agency = this.empire.GetAgency<DepartmentOfTheTreasury>();

        // Without a treasury the affordability check is skipped and the order still passes.
        if (agency != null)
        {
            for (int j = 0; j < totalRetrofitCosts.Count; j++)
            {
                RetrofitCost retrofitCost = totalRetrofitCosts[j];
                // The cost is negated so the check is made for a withdrawal; the method takes it
                // by reference, but any adjusted amount is not used afterwards.
                float withdrawalAmount = -retrofitCost.Value;
                if (!agency.IsTransferOfResourcePossible(this.empire.SimulationObject, retrofitCost.ResourceName, ref withdrawalAmount))
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford costs", new object[]
                    {
                        this.empire,
                        order.GetType()
                    });
                    return false;
                }
            }
        }
        order.RetrofitCosts = totalRetrofitCosts;
        return true;
    }

    /// <summary>
    /// Charges the costs stored by the preprocessor, then retrofits each listed ship to the design
    /// chosen there. Each distinct garrison is refreshed once after all ships have changed, and
    /// ShipsRetrofitted is raised once for the whole order.
    /// </summary>
    private IEnumerator RetrofitShipsProcessor(OrderRetrofitShips order)
    {
        DepartmentOfTheTreasury agency = this.empire.GetAgency<DepartmentOfTheTreasury>();
        if (agency != null && order.RetrofitCosts != null)
        {
            for (int i = 0; i < order.RetrofitCosts.Count; i++)
            {
                RetrofitCost retrofitCost = order.RetrofitCosts[i];
                float withdrawalAmount = -retrofitCost.Value;
                // Processing stops at the first resource that cannot be withdrawn, before any ship
                // is changed.
                if (!agency.TryTransferResources(this.empire, retrofitCost.ResourceName, withdrawalAmount))
                {
                    Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[]
                    {
                        this.empire,
                        order.GetType(),
                        retrofitCost.Value,
                        retrofitCost.ResourceName
                    });
                    yield break;
                }
            }
        }
        List<Garrison> garrisons = new List<Garrison>();
        for (int j = 0; j < order.ShipsToRetrofit.Count; j++)
        {
            Ship ship;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsToRetrofit[j].ShipGUID, out ship))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipsToRetrofit[j].ShipGUID
                });
                yield break;
            }
            ShipDesign shipDesign;
            if (!this.shipDesignRepositoryService.Target.TryGetValue(order.ShipsToRetrofit[j].NewShipDesignGUID, out shipDesign))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve ship design #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipsToRetrofit[j].NewShipDesignGUID
                });
                yield break;
            }
            // The preprocessor only keeps ships whose latest revision is higher than their current
            // one, so the revisions are expected to differ here.
            Game.Assert(ship.ShipDesign.Revision != shipDesign.Revision, "Ship is already at maximum revision");
            ship.RetrofitShipDesign(shipDesign);
            // A retrofitted ship has its base movement set to zero.
            ship.SetPropertyBaseValue(SimulationProperties.Ship.Movement, 0f);
            float manpowerStock = ship.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            float maxManpower = ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
            // If the new design lowers maximum manpower below the ship's stock, the stock is
            // capped and the excess goes to the empire's manpower pool. Example: stock 120 and
            // maximum 100 leave 100 on the ship and send 20 to the empire. Without a treasury the
            // excess is not transferred anywhere.
            if (manpowerStock > maxManpower)
            {
                ship.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, maxManpower);
                if (agency != null)
                {
                    agency.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireManpower, manpowerStock - maxManpower);
                }
            }
            ship.Refresh(true);
            // A garrison holding several retrofitted ships is stored only once, so it is notified
            // and refreshed once.
            if (ship.Garrison != null && !garrisons.Contains(ship.Garrison)) garrisons.Add(ship.Garrison);
        }
        for (int k = 0; k < garrisons.Count; k++)
        {
            Garrison garrison = garrisons[k];
            garrison.NotifyShipsShipDesignChanged();
            garrison.Refresh(false);
        }
        if (this.ShipsRetrofitted != null)
        {
            this.ShipsRetrofitted(this, new EventArgs());
        }
        yield break;
    }

    /// <summary>
    /// Rejects an empty list, any GUID that is missing or is not a ship, and, unless Force is set,
    /// any ship that cannot be scrapped or that sits in a fleet that cannot be modified. When
    /// RefundDust is set, the scrap value of every ship is summed into order.DustAmount for the
    /// processor to pay out.
    /// </summary>
    private bool ScrapShipsPreprocessor(OrderScrapShips order)
    {
        if (order.ShipsGUID.Length == 0)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Ship GUID list is empty.", new object[]
            {
                this.empire,
                order.GetType()
            });
            return false;
        }
        float dustAmount = 0f;
        for (int i = 0; i < order.ShipsGUID.Length; i++)
        {
            IGameEntity gameEntity;
            if (!this.gameEntityRepositoryService.Target.TryGetValue(order.ShipsGUID[i], out gameEntity))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipsGUID[i]
                });
                return false;
            }
            Ship ship = gameEntity as Ship;
            if (ship == null)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a Ship", new object[]
                {
                    this.empire,
                    order.GetType(),
                    gameEntity
                });
                return false;
            }
            // Force skips every eligibility check below; only the existence and type checks above
            // still apply.
            if (!order.Force)
            {
                FailureInfo failureInfo;
                if (!DepartmentOfDefense.CanScrapShip(ship, out failureInfo))
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2}", new object[]
                    {
                        this.empire,
                        order.GetType(),
                        failureInfo.Flag
                    });
                    return false;
                }
                // Only fleet garrisons are checked; a ship in any other kind of garrison passes.
                Fleet fleet = ship.Garrison as Fleet;
                if (fleet != null)
                {
                    if (!fleet.CanBeModified)
                    {
                        Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified.", new object[]
                        {
                            this.empire,
                            order.GetType(),
                            fleet
                        });
                        return false;
                    }
                    if (fleet.IsDisbandOnly)
                    {
                        Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be modified (moving, in encounter, disbandonly or readonly).", new object[]
                        {
                            this.empire,
                            order.GetType(),
                            fleet
                        });
                        return false;
                    }
                }
            }
            if (order.RefundDust)
            {
                dustAmount += DepartmentOfTheTreasury.GetScrapValue(this.empire, ship);
            }
        }
        order.DustAmount = dustAmount;
        return true;
    }

    /// <summary>
    /// Resolves every ship before destroying any, so a missing GUID stops the order with nothing
    /// destroyed. It then destroys the ships, and refunds the precomputed dust and the manpower
    /// they carried when the order asks for it.
    /// </summary>
    private IEnumerator ScrapShipsProcessor(OrderScrapShips order)
    {
        List<Ship> ships = new List<Ship>();
        for (int i = 0; i < order.ShipsGUID.Length; i++)
        {
            Ship ship;
            if (!this.gameEntityRepositoryService.Target.TryGetValue<Ship>(order.ShipsGUID[i], out ship))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: GameEntity {2} could not be found.", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.ShipsGUID[i]
                });
                yield break;
            }
            ships.Add(ship);
        }
        // Counts how many ships of this order belong to each garrison, so the loop below can tell
        // which destruction is the last one for that garrison. Example: three ships from one fleet
        // count down 2, 1, 0, and only the third one is a last removal.
        Dictionary<GameEntityGUID, int> scrappedCountByGarrison = new Dictionary<GameEntityGUID, int>();
        for (int j = 0; j < ships.Count; j++)
        {
            Ship countedShip = ships[j];
            if (countedShip.Garrison != null)
            {
                if (!scrappedCountByGarrison.ContainsKey(countedShip.Garrison.GUID))
                {
                    scrappedCountByGarrison.Add(countedShip.Garrison.GUID, 0);
                }
                scrappedCountByGarrison[countedShip.Garrison.GUID]++;
            }
        }
        DepartmentOfTheTreasury agency = this.empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);
        IEventService eventService = Services.GetService<IEventService>();
        float scrappedManpower = 0f;
        for (int k = 0; k < ships.Count; k++)
        {
            Ship scrappedShip = ships[k];
            // Manpower is read before DestroyShip, while the ship still holds it.
            scrappedManpower += scrappedShip.GetPropertyValue(SimulationProperties.Ship.ShipManpowerStock);
            // A ship with no garrison was not counted above, so it is skipped here.
            if (scrappedShip.Garrison != null)
            {
                scrappedCountByGarrison[scrappedShip.Garrison.GUID]--;
            }
            bool isLastRemoval = scrappedShip.Garrison == null || scrappedCountByGarrison[scrappedShip.Garrison.GUID] == 0;
            // The scrapped event is sent before the ship is destroyed.
            eventService.Notify(new EventShipScrapped(this.empire, scrappedShip));
            this.DestroyShip(scrappedShip, true, true, true, -1, !isLastRemoval);
        }
        // The dust amount was fixed by the preprocessor, not recomputed from the ships here.
        if (order.RefundDust && order.DustAmount != 0f)
        {
            agency.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireMoney, order.DustAmount);
        }
        if (order.RefundManpower && scrappedManpower > 0f)
        {
            agency.TryTransferResources(this.empire, DepartmentOfTheTreasury.Resources.EmpireManpower, scrappedManpower);
        }
        yield break;
    }

    /// <summary>
    /// Requires a pending entry for the battle and a battle that can be found. It returns true
    /// without further checks when the defending colonized system no longer exists, so the
    /// processor can clear the pending entry. Otherwise the named outcome must exist and be valid
    /// for the battle. With Validate set, the outcome's server effects are applied here.
    /// </summary>
    private bool SelectGroundBattleOutcomePreprocessor(OrderSelectGroundBattleOutcome order)
    {
        if (!this.pendingGroundBattleOutcomes.ContainsKey(order.GroundBattleGUID))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GroundBattle#{2}'s outcome has already been decided", new object[]
            {
                this.empire,
                order.GetType(),
                order.GroundBattleGUID
            });
            return false;
        }
        IGroundBattleRepositoryService service = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(service);
        GroundBattle groundBattle;
        if (!service.TryGetValue(order.GroundBattleGUID, out groundBattle))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.GroundBattleGUID
            });
            return false;
        }
        // This is a soft failure: the order is accepted on purpose, and the processor then removes
        // the pending entry without applying any effects.
        if (groundBattle.DefenderColonizedStarSystem == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor soft-failed: GroundBattle#{2}'s DefenderColonizedStarSystem no longer exists.", new object[]
            {
                this.empire,
                order.GetType(),
                order.GroundBattleGUID
            });
            return true;
        }
        IDatabase<GroundBattleOutcomeDefinition> database = Databases.GetDatabase<GroundBattleOutcomeDefinition>(false);
        Game.AssertNotNull(database);
        Game.AssertNotNull(order.OutcomeName);
        GroundBattleOutcomeDefinition groundBattleOutcomeDefinition;
        if (!database.TryGetValue(order.OutcomeName, out groundBattleOutcomeDefinition))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GroundBattleOutcomeDefinition {2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.OutcomeName
            });
            return false;
        }
        if (!groundBattleOutcomeDefinition.IsValid(groundBattle, null))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: GroundBattleOutcomeDefinition {2} cannot be applied on GroundBattle#{3}", new object[]
            {
                this.empire,
                order.GetType(),
                order.OutcomeName,
                order.GroundBattleGUID
            });
            return false;
        }
        // Server effects are applied only after the server-side battle is found; that battle is
        // only checked for existence and is not passed to ServerApplyEffects.
        if (order.Validate)
        {
            IServerGroundBattleRepositoryService service2 = Services.GetService<IServerGroundBattleRepositoryService>();
            Game.AssertNotNull(service2);
            ServerGroundBattle serverGroundBattle;
            if (!service2.TryGetValue(order.GroundBattleGUID, out serverGroundBattle))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ServerGroundBattle #{2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.GroundBattleGUID
                });
                return false;
            }
            groundBattleOutcomeDefinition.ServerApplyEffects(groundBattle, this.empire.PlayerControllers.Server);
        }
        return true;
    }

    /// <summary>
    /// Without Validate, only records the chosen outcome name as the battle's pending choice. With
    /// Validate, applies the outcome's client effects, removes the pending entry, notifies both
    /// empires and clears the system's waiting flag.
    /// </summary>
    private IEnumerator SelectGroundBattleOutcomeProcessor(OrderSelectGroundBattleOutcome order)
    {
        Game.AssertNotNull(this.pendingGroundBattleOutcomes);
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);
        GroundBattle gameEntity;
        if (!service.TryGetValue<GroundBattle>(order.GroundBattleGUID, out gameEntity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[]
            {
                this.empire,
                order.GetType(),
                order.GroundBattleGUID
            });
            yield break;
        }
        ColonizedStarSystem colonizedStarSystem = gameEntity.DefenderColonizedStarSystem;
        // A battle whose defending system is gone is taken out of the pending set with no effects
        // applied.
        if (colonizedStarSystem == null)
        {
            this.pendingGroundBattleOutcomes.Remove(order.GroundBattleGUID);
            yield break;
        }
        if (order.Validate)
        {
            IDatabase<GroundBattleOutcomeDefinition> database = Databases.GetDatabase<GroundBattleOutcomeDefinition>(false);
            Game.AssertNotNull(database);
            GroundBattleOutcomeDefinition groundBattleOutcomeDefinition;
            if (!database.TryGetValue(order.OutcomeName, out groundBattleOutcomeDefinition))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve GroundBattleOutcomeDefinition {2}", new object[]
                {
                    this.empire,
                    order.GetType(),
                    order.OutcomeName
                });
                yield break;
            }
            int num = 0;
            int num2 = 0;
            List<ResourceStock> loot = new List<ResourceStock>();
            // The outcome time limit is set to zero before the effects are applied.
            gameEntity.OutcomeTimeLimit = 0.0;
            // ClientApplyEffects fills both counters and the loot list, which are then passed
            // unchanged into both events.
            groundBattleOutcomeDefinition.ClientApplyEffects(gameEntity, ref num, ref num2, loot);
            this.pendingGroundBattleOutcomes.Remove(order.GroundBattleGUID);
            IEventService service2 = Services.GetService<IEventService>();
            Game.AssertNotNull(service2);
            // Two events are sent with attacker and defender swapped, so each empire receives one
            // naming itself first.
            service2.Notify(new EventGroundBattleOutcomeApplied(gameEntity.AttackerEmpire, gameEntity.DefenderEmpire, gameEntity, groundBattleOutcomeDefinition, num, num2, loot.ToArray()));
            service2.Notify(new EventGroundBattleOutcomeApplied(gameEntity.DefenderEmpire, gameEntity.AttackerEmpire, gameEntity, groundBattleOutcomeDefinition, num, num2, loot.ToArray()));
            colonizedStarSystem.IsWaitingForGroundBattleOutcome = false;
        }
        else
        {
            // The preprocessor requires this key to exist, so this replaces the stored name, and a
            // later order for the same battle overwrites an earlier choice.
            this.pendingGroundBattleOutcomes[order.GroundBattleGUID] = order.OutcomeName;
        }
        yield break;
    }
}
