/*
 * Handles an empire's population economy and migration and validates and runs a set of population
 * orders. CalculateEnrollCosts lazily tokenizes three registry formulas once, caches the tokens in
 * fields, and then evaluates them under a lock on the shared interpreter context. The turn-end
 * coroutines walk ColonizedStarSystems and post OrderSendAutomatedShip orders through the empire's
 * server controller. Each order type has a preprocessor that returns false to reject the order and
 * a processor coroutine that applies it. Some preprocessors also write values onto the order, such
 * as the boost cost and duration, and the processor then consumes them.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public partial class DepartmentOfTheInterior : Agency, IRepositoryService<SpaceRoots>, IRebellionProvider, IPopulationOwner<Population>
{
    /// <summary>
    /// Returns the manpower gain. It also writes the empire influence cost into influenceCost and
    /// adds one clamped growth cost per eligible colony to systemGrowthCostByGUID. If a formula
    /// throws, the exception is logged and that value falls back: influenceCost keeps the value the
    /// caller passed in, that system's growth cost becomes 0, and the manpower gain becomes 0.
    /// </summary>
    public float CalculateEnrollCosts(
        ref float influenceCost,
        ref Dictionary<GameEntityGUID, float> systemGrowthCostByGUID)
    {
        // The tokens are loaded outside the lock. A formula that failed to tokenize leaves its
        // field null, so the next call tries to load it again.
        this.RetrieveManpowerFormulasTokensIFN();
        float manpowerGain = 0f;
        // Clear and Register change one shared context, so the lock keeps other callers from
        // evaluating formulas against this call's registrations.
        lock (this.interpreterContext)
        {
            // Influence cost formula
            this.interpreterContext.Clear();
            this.interpreterContext.Register("Empire", this.empire.SimulationObject);

            try
            {
                // The influence formula sees only the Empire registration, because the colony and
                // growth-total registrations are added after it runs.
                influenceCost = (float)Interpreter.Execute(this.enrollInfluenceCostFormulaTokens, this.interpreterContext);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }

            // Growth cost formula
            float totalGrowthCost = 0f;
            for (int iColonizedSystem = 0; iColonizedSystem < this.ColonizedStarSystems.Count; iColonizedSystem++)
            {
                ColonizedStarSystem colonizedSystem = this.ColonizedStarSystems[iColonizedSystem];
                // Colonies skipped here get no dictionary entry and add nothing to the growth
                // total.
                if (colonizedSystem.Destroyed || colonizedSystem.IsBeingBlockaded || colonizedSystem.IsUnderSiege || colonizedSystem.State != StarSystemState.Colony)
                {
                    continue;
                }

                this.interpreterContext.Register("ColonizedStarSystem", colonizedSystem.SimulationObject);
                float growthCost = 0f;

                try
                {
                    growthCost = (float)Interpreter.Execute(this.enrollGrowthCostFormulaTokens, this.interpreterContext);
                }
                catch (Exception exception)
                {
                    Game.LogException(exception);
                }

                float systemGrowthStock = colonizedSystem.SystemGrowthStock;
                // The cost is capped at the colony's current growth stock. For example, a formula
                // result of 30 with a stock of 12 gives 12. A negative formula result is not
                // raised by this cap.
                growthCost = UnityEngine.Mathf.Min(growthCost, systemGrowthStock);
                // Dictionary.Add throws on a key that is already present, so the caller must pass
                // a dictionary that does not yet hold any of these colony GUIDs.
                systemGrowthCostByGUID.Add(colonizedSystem.GUID, growthCost);
                totalGrowthCost += growthCost;
            }

            // Manpower Gain formula
            this.interpreterContext.Register("EmpireGrowthCost", totalGrowthCost);
            // The manpower formula reads the summed growth costs registered as EmpireGrowthCost.
            // For example, two colonies clamped to 12 and 5 register 17.
            try
            {
                manpowerGain = (float)Interpreter.Execute(this.manpowerGainFormulaTokens, this.interpreterContext);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }
        }

        return manpowerGain;
    }

    /// <summary>
    /// Fills each of the three token fields only while it is still null, so each registry formula
    /// is tokenized into reverse Polish notation once and then reused. Each formula is tried
    /// separately, so one that fails does not stop the others from loading.
    /// </summary>
    private void RetrieveManpowerFormulasTokensIFN()
    {
        if (this.enrollInfluenceCostFormulaTokens == null)
        {
            try
            {
                string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.EnrollInfluenceCostFormulaRegistryKey);
                this.enrollInfluenceCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }
        }

        if (this.enrollGrowthCostFormulaTokens == null)
        {
            try
            {
                string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.EnrollSystemGrowthCostFormulaRegistryKey);
                this.enrollGrowthCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }
        }

        if (this.manpowerGainFormulaTokens == null)
        {
            try
            {
                string formula = Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.EnrollManpowerGainFormulaRegistryKey);
                this.manpowerGainFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }
        }
    }

    /// <summary>
    /// When true, ClientUpdateMigration updates every colony whatever its own MigrationDirty flag
    /// says. That pass then resets this flag.
    /// </summary>
    public bool AllMigrationDirty { get; set; }

    /// <summary>
    /// Chooses the emigration source for an outpost at gameNode. It prefers the non-blockaded
    /// colony with the highest NetSystemGrowth and falls back to the best blockaded one. It returns
    /// null when no colony passes CanEmigrateToOutpost.
    /// </summary>
    public ColonizedStarSystem GetMostSuitableColonyForOutpostMigration(GameNode gameNode)
    {
        ColonizedStarSystem bestSystem = null;
        // Starting at float.MinValue lets the first qualifying colony in each category become the
        // best one.
        float bestValue = float.MinValue;

        ColonizedStarSystem bestBlockadedSystem = null;
        float bestBlockadedValue = float.MinValue;

        // This one failure list is cleared before every CanEmigrateToOutpost call in the loop, so
        // the flag test below sees only the failures recorded for the current colony.
        var alreadyDiscoveredStarSystems = new List<FailureInfo>();
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            alreadyDiscoveredStarSystems.Clear();
            if (!colonizedStarSystem.CanEmigrateToOutpost(gameNode, base.Empire, alreadyDiscoveredStarSystems))
            {
                continue;
            }

            // CanEmigrateToOutpost can return true and still record this flag. Such colonies are
            // skipped entirely, not ranked as blockaded.
            if (FailureInfo.ContainsFlag(FailureFlags.SystemIsBeingBlockaded, alreadyDiscoveredStarSystems))
            {
                continue;
            }

            if (colonizedStarSystem.IsBeingBlockaded)
            {
                // Only a strictly lower growth is skipped, so on a tie the later colony in the
                // list replaces the earlier one.
                if (colonizedStarSystem.NetSystemGrowth < bestBlockadedValue)
                {
                    continue;
                }
                bestBlockadedSystem = colonizedStarSystem;
                bestBlockadedValue = colonizedStarSystem.NetSystemGrowth;
            }
            else
            {
                if (colonizedStarSystem.NetSystemGrowth < bestValue)
                {
                    continue;
                }
                bestSystem = colonizedStarSystem;
                bestValue = colonizedStarSystem.NetSystemGrowth;
            }
        }

        // A non-blockaded colony wins even when a blockaded one grows faster. For example, a
        // blockaded colony with growth 8 loses to a free colony with growth 2.
        if (bestSystem != null)
        {
            return bestSystem;
        }

        if (bestBlockadedSystem != null)
        {
            return bestBlockadedSystem;
        }

        return null;
    }

    /// <summary>
    /// Returns BestSystem's selected spawn point when it is set and can receive population.
    /// Otherwise it returns the non-full Ghost colony with the fewest population, or null when no
    /// such colony exists.
    /// </summary>
    public ColonizedStarSystem GetMostSuitableGhostForPopulationGain()
    {
        if (this.BestSystem != null)
        {
            if (this.BestSystem.PopulationsSpawnPoint != null && this.BestSystem.CanSpawnPopulationOnSelectedSpawnPoint())
            {
                return this.BestSystem.PopulationsSpawnPoint;
            }
        }

        // Int32.MaxValue lets the first non-full ghost become the minimum.
        int minPopulationCount = System.Int32.MaxValue;
        ColonizedStarSystem minPopulationSystem = null;
        for (int iColonizedSystem = 0; iColonizedSystem < this.ColonizedStarSystems.Count; iColonizedSystem++)
        {
            ColonizedStarSystem colonizedSystem = this.ColonizedStarSystems[iColonizedSystem];
            if (colonizedSystem.State != StarSystemState.Ghost)
            {
                continue;
            }

            if (colonizedSystem.PopulationCount >= colonizedSystem.MaximumPopulationCount)
            {
                continue;
            }

            // Using >= keeps the earlier colony on a tie. For example, ghosts holding 3, 1 and 1
            // population yield the first one holding 1.
            if (colonizedSystem.PopulationCount >= minPopulationCount)
            {
                continue;
            }

            minPopulationSystem = colonizedSystem;
            minPopulationCount = colonizedSystem.PopulationCount;
        }

        return minPopulationSystem;
    }

    /// <summary>
    /// Estimates how many turns pass before the given ghost gains population. It adds up
    /// BestSystem's growth steps that come before it, each step taking (growthHigh - growthLow) /
    /// NetSystemGrowth turns. It returns 0 when there is no BestSystem or when growth is zero or
    /// negative.
    /// </summary>
    public int GetTurnsBeforeGhostPopulationChange(ColonizedStarSystem colonizedStarSystem)
    {
        if (this.BestSystem == null)
        {
            return 0;
        }

        float globalGrowth = this.BestSystem.NetSystemGrowth;
        if (globalGrowth <= 0f)
        {
            return 0;
        }

        float growthLow, growthHigh;
        this.BestSystem.GetGrowthLimits(out growthLow, out growthHigh);
        // A strictly positive range keeps the per-step turn count positive and avoids dividing a
        // zero range.
        Game.Assert(growthHigh > growthLow);

        float turnsBeforePopulationChange = 0f;
        // For example, limits 40 and 100 with a growth of 15 give 60 / 15 = 4 turns per population
        // step.
        float turns = (growthHigh - growthLow) / globalGrowth;
        // free ghost on best system belongs to population spawn
        turnsBeforePopulationChange += this.BestSystem.GetTurnsBeforePopulationChange(this.BestSystem.PopulationsSpawnPoint == colonizedStarSystem);
        bool canSpawnPopulationOnSelectedSpawnPoint = this.BestSystem.CanSpawnPopulationOnSelectedSpawnPoint();
        if (canSpawnPopulationOnSelectedSpawnPoint)
        {
            // colonize the selected spawn point
            if (this.BestSystem.PopulationsSpawnPoint == colonizedStarSystem)
            {
                // The selected spawn point is served first, so its estimate is only the current
                // step, rounded up.
                return (int)Math.Ceiling(turnsBeforePopulationChange);
            }
            // because [selected spawn point] is not null -> colonize the n ghosts that have less population than the selected spawn point
            turnsBeforePopulationChange += turns * (1 + (colonizedStarSystem.PopulationCount - this.BestSystem.PopulationsSpawnPoint.PopulationCount));
        }

        // colonize every ghost of the BestSystem
        turnsBeforePopulationChange += turns * (this.BestSystem.MaximumPopulationCount - this.BestSystem.PopulationCount);

        // Tracks whether the target has already been passed in the list. A ghost with equal
        // population that comes earlier is filled first and counts one step, while one that comes
        // later is skipped. This follows the first-in-list tie rule of
        // GetMostSuitableGhostForPopulationGain.
        bool found = false;
        for (int iColonizedSystem = 0; iColonizedSystem < this.ColonizedStarSystems.Count; iColonizedSystem++)
        {
            ColonizedStarSystem colonizedSystem = this.ColonizedStarSystems[iColonizedSystem];
            if (colonizedSystem == colonizedStarSystem)
            {
                found = true;
                continue;
            }

            if (colonizedSystem.State != StarSystemState.Ghost)
            {
                continue;
            }

            if (canSpawnPopulationOnSelectedSpawnPoint && colonizedSystem == this.BestSystem.PopulationsSpawnPoint)
            {
                continue;
            }

            if (colonizedSystem.PopulationCount >= colonizedSystem.MaximumPopulationCount)
            {
                continue;
            }

            // Ghosts holding less population than the target must be brought level first. For
            // example, a target holding 3 and a ghost holding 1 add 2 steps, which is 8 turns at 4
            // turns per step.
            int missingPopulation = colonizedStarSystem.PopulationCount - colonizedSystem.PopulationCount;
            // Ghosts already holding more than the target are filled after it, so they add
            // nothing.
            if (missingPopulation < 0)
            {
                continue;
            }

            if (missingPopulation == 0)
            {
                if (found)
                {
                    continue;
                }
                missingPopulation++;
            }
            turnsBeforePopulationChange += turns * missingPopulation;
        }
        // Fractional turns round up. For example, 9.2 becomes 10.
        return (int)Math.Ceiling(turnsBeforePopulationChange);
    }

    /// <summary>
    /// Recomputes migration only for colonies flagged dirty, or for every colony when
    /// AllMigrationDirty is set, and clears each flag after its colony updates.
    /// </summary>
    private void ClientUpdateMigration()
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            if (this.AllMigrationDirty || colonizedStarSystem.MigrationDirty)
            {
                colonizedStarSystem.UpdateMigration();
                colonizedStarSystem.MigrationDirty = false;
            }
        }

        // Reset after the loop, so a forced update applies to a single pass.
        this.AllMigrationDirty = false;
    }

    /// <summary>
    /// On the server at turn end, makes each colony's spaceport send its population through the
    /// server controller. The coroutine yields nothing, so all of its work runs on the first
    /// MoveNext.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_SendSpaceportPopulations(string context, string name)
    {
        for (int iColonizedSystem = 0; iColonizedSystem < this.ColonizedStarSystems.Count; iColonizedSystem++)
        {
            this.ColonizedStarSystems[iColonizedSystem].Spaceport.ServerSendPopulation(base.Empire.PlayerControllers.Server);
        }
        yield break;
    }

    /// <summary>
    /// For each colony that has a migration destination and migrable population, checks whether its
    /// migration growth stock has reached one growth step. When it has, the method posts an order
    /// that ships one unit of the chosen population's affinity to the destination.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_ComputeMigration(string context, string name)
    {
        for (int iColonizedSystem = 0; iColonizedSystem < this.ColonizedStarSystems.Count; iColonizedSystem++)
        {
            ColonizedStarSystem sourceColony = this.ColonizedStarSystems[iColonizedSystem];
            if (sourceColony.MigrationDestinationSystem == null)
            {
                continue;
            }

            if (sourceColony.MigrablePopulationCount <= 0)
            {
                continue;
            }

            float growthLow;
            float growthHigh;
            sourceColony.GetGrowthLimits(out growthLow, out growthHigh);

            // For example, limits 40 and 100 give a threshold of 60. A stock of 55 waits another
            // turn, while a stock of 60 migrates.
            float growthThreshold = growthHigh - growthLow;
            Game.Assert(growthThreshold > 0f, "Invalid Growth threshold on {0}: {1}", new object[] { sourceColony, growthThreshold });

            if (sourceColony.SystemMigrationGrowthStock < growthThreshold)
            {
                continue;
            }

            Population populationToMigrate = GetPopulationWithHighestScoreOrHighestCount<Population>(sourceColony, sourceColony.GetUnmigrablePopulations(false));

            // A null result means no population was picked, so the colony posts no order this turn
            // even though its stock is full.
            if (populationToMigrate == null)
            {
                continue;
            }

            // Exactly one population unit moves per colony per turn, whatever the stock exceeds
            // the threshold by.
            TransitingPopulation[] migratingPopulation = new TransitingPopulation[]
                {
                    new TransitingPopulation(populationToMigrate.Affinity, 1, false)
                };

            // The order carries the destination system's empire index, not this empire's. Its cost
            // type charges both the migration growth stock and the population.
            Order orderSendAutomatedShip = new OrderSendAutomatedShip(sourceColony.MigrationDestinationSystem.Empire.Index, sourceColony.GUID, sourceColony.MigrationDestinationSystem.GUID, migratingPopulation, OrderSendAutomatedShip.AutomatedShipCostType.SystemMigrationGrowthAndPopulation);
            base.Empire.PlayerControllers.Server.PostOrder(orderSendAutomatedShip);
        }
        yield break;
    }

    /// <summary>
    /// On the client at turn end, each Outpost either advances its incoming migration flux or, when
    /// it is not receiving migration, counts another turn spent without a colony.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_PrepareOutpostMigration(string context, string name)
    {
        for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
            if (colonizedStarSystem.State != StarSystemState.Outpost)
            {
                continue;
            }

            if (colonizedStarSystem.IsReceivingOutpostMigration)
            {
                colonizedStarSystem.OutpostMigrationFlux.EndTurn();
            }
            else
            {
                colonizedStarSystem.TurnsSpentWithoutAColony += 1;
            }
        }
        yield break;
    }

    /// <summary>
    /// Only outposts whose migration flux countdown has reached zero or below and whose stock is
    /// positive get an order. That order ships the whole stock from OutpostMigrationSource to the
    /// outpost.
    /// </summary>
    private IEnumerator GameServerState_Turn_Ended_ComputeOutpostMigration(string context, string name)
    {
        // post send automated ship orders for every outpost who is ready for an infection
        for (int iColonizedSystem = 0; iColonizedSystem < this.ColonizedStarSystems.Count; iColonizedSystem++)
        {
            ColonizedStarSystem colonizedSystem = this.ColonizedStarSystems[iColonizedSystem];
            if (colonizedSystem.State != StarSystemState.Outpost)
            {
                continue;
            }

            if (!colonizedSystem.IsReceivingOutpostMigration)
            {
                continue;
            }

            // A positive count means the flux is still waiting, so no ship is requested yet.
            if (colonizedSystem.OutpostMigrationFlux.TurnsBeforeAutomatedShipRequest > 0f)
            {
                continue;
            }

            float outpostMigrationGrowthStock = colonizedSystem.OutpostMigrationFlux.SystemOutpostMigrationGrowthStock;
            if (outpostMigrationGrowthStock <= 0f)
            {
                continue;
            }

            Order orderSendAutomatedShip = new OrderSendAutomatedShip(this.empire.Index, colonizedSystem.OutpostMigrationSource.GUID, colonizedSystem.GUID, outpostMigrationGrowthStock, OrderSendAutomatedShip.AutomatedShipCostType.SystemOutpostMigrationGrowth);
            base.Empire.PlayerControllers.Server.PostOrder(orderSendAutomatedShip);
        }
        yield break;
    }

    /// <summary>
    /// Rejects the order when the empire has no home system, when the politics name is not in the
    /// database, or when the count is zero or negative. The processor repeats the first two checks
    /// but not the count check.
    /// </summary>
    private bool AddRepresentativesPreprocessor(OrderAddRepresentatives order)
    {
        if (this.HomeSystem == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire has no HomeSystem.", new object[] { this.empire, order.GetType() });
            return false;
        }

        IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
        global::Game.AssertNotNull(database);
        PoliticsDefinition politicsDefinition;
        if (!database.TryGetValue(order.PoliticsName, out politicsDefinition))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve PoliticsDefinition '{2}'", new object[] { this.empire, order.GetType(), order.PoliticsName });
            return false;
        }

        if (order.Count <= 0)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid count {2}", new object[] { this.empire, order.GetType(), order.Count });
            return false;
        }

        return true;
    }

    /// <summary>
    /// Adds order.Count representatives of the given politics and affinity to the home system's
    /// council. If the home system or the definition has gone missing since preprocessing, it logs
    /// an error and changes nothing.
    /// </summary>
    private IEnumerator AddRepresentativesProcessor(OrderAddRepresentatives order)
    {
        if (this.HomeSystem == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Empire has no HomeSystem.", new object[] { this.empire, order.GetType() });
            yield break;
        }

        IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
        global::Game.AssertNotNull(database);
        PoliticsDefinition politicsDefinition;
        if (!database.TryGetValue(order.PoliticsName, out politicsDefinition))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve PoliticsDefinition '{2}'", new object[] { this.empire, order.GetType(), order.PoliticsName });
            yield break;
        }

        Council council = this.HomeSystem.GetCouncil();
        global::Game.AssertNotNull(council);
        council.AddFakeRepresentatives(politicsDefinition, order.PopulationAffinity, order.Count);
    }

    /// <summary>
    /// A negative Count removes bubbles, and the removal needs an existing stock entry that can
    /// cover it. For example, a stock of 3 rejects -5 (3 - 5 = -2) but accepts -2.
    /// </summary>
    private bool AddTimeBubbleStockPreprocessor(OrderAddTimeBubbleStock order)
    {
        IDatabase<TimeBubbleDefinition> database = Databases.GetDatabase<TimeBubbleDefinition>(false);
        TimeBubbleDefinition timeBubbleDefinition = database.GetValue(order.DefinitionName);
        if (timeBubbleDefinition == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TimeBubbleDefinition '{2}'", new object[] { base.Empire, order.GetType(), order.DefinitionName });
            return false;
        }

        if (order.Count < 0)
        {
            int count;
            if (!this.TimeBubblesStock.TryGetValue(timeBubbleDefinition, out count) || (count + order.Count < 0))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Insufficient {2} stock", new object[] { base.Empire, order.GetType(), order.DefinitionName });
                return false;
            }
        }

        // This cap applies to additions. For example, 9 held, a cap of 10 and a Count of 2 give
        // 11, which is rejected. A negative Count lowers the sum, so it passes this check.
        if (this.TimeBubblesCount + order.Count > this.MaximumTimeBubblesCount)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot add {2} {3} (max bubbles: {4})", new object[] { base.Empire, order.GetType(), order.Count, order.DefinitionName, this.MaximumTimeBubblesCount });
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only the definition lookup is repeated here. The stock and cap checks rely on the
    /// preprocessor, and Count, which may be negative, goes straight to AddBubbleToStock.
    /// </summary>
    private IEnumerator AddTimeBubbleStockProcessor(OrderAddTimeBubbleStock order)
    {
        IDatabase<TimeBubbleDefinition> database = Databases.GetDatabase<TimeBubbleDefinition>(false);
        TimeBubbleDefinition timeBubbleDefinition = database.GetValue(order.DefinitionName);
        if (timeBubbleDefinition == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve TimeBubbleDefinition '{2}'", new object[] { base.Empire, order.GetType(), order.DefinitionName });
            yield break;
        }

        this.AddBubbleToStock(timeBubbleDefinition, order.Count);
    }

    /// <summary>
    /// Checks that the population exists, has a positive count and can be boosted, and that the
    /// treasury can afford the boost. On success it stores the resource name, cost and duration on
    /// the order, where the processor reads them.
    /// </summary>
    private bool ApplyPopulationBoostPreprocessor(OrderApplyPopulationBoost order)
    {
        Population population;
        if(!this.PopulationsByAffinity.TryGetValue(order.PopulationName, out population))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve population {2}", new object[] { this.empire, order.GetType(), order.PopulationName });
            return false;
        }

        if (population.Count <= 0)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} count = 0", new object[] { this.empire, order.GetType(), order.PopulationName });
            return false;
        }

        if (!population.CanBeBoosted)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be boosted", new object[] { this.empire, order.GetType(), order.PopulationName });
            return false;
        }

        IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
        Gui.AssertNotNull(populationsManagementService);
        ResourceStock populationBoostCost = populationsManagementService.GetPopulationBoostCost(this.empire, order.PopulationName);

        Game.AssertNotNull(this.departmentOfTheTreasury);
        // The boost cost is negated, so a cost of 50 is checked as a transfer of -50. The check
        // may change this value through ref, and whatever it holds afterwards becomes order.Cost.
        float missingResourceValue = -populationBoostCost.Stock;
        if (!this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, populationBoostCost.ResourceName, ref missingResourceValue))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot afford {2} {3}", new object[] { this.empire, order.GetType(), populationBoostCost.Stock, populationBoostCost.ResourceName });
            return false;
        }

        order.ResourceName = populationBoostCost.ResourceName;
        order.Cost = missingResourceValue;
        order.Duration = populationsManagementService.GetPopulationBoostDuration(this.empire);
        return true;
    }

    /// <summary>
    /// Pays first with the cost computed in preprocessing. If the transfer fails, no boost is
    /// applied, no refresh happens and no event is raised.
    /// </summary>
    private IEnumerator ApplyPopulationBoostProcessor(OrderApplyPopulationBoost order)
    {
        if (!this.departmentOfTheTreasury.TryTransferResources(this.empire, order.ResourceName, order.Cost))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[] { this.empire, order.GetType(), order.Cost, order.ResourceName });
            yield break;
        }

        IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
        Gui.AssertNotNull(populationsManagementService);
        populationsManagementService.ApplyPopulationBoost(this.empire, order.PopulationName, order.Duration);

        // Refreshes the empire after the boost, before the event is sent to listeners.
        this.empire.Refresh(false);

        this.eventService.Target.Notify(new EventPopulationBoostApplied(this.empire, order.PopulationName));
    }

    /// <summary>
    /// Checks every desire in the order: its affinity must exist in the empire, the aspiration
    /// database must be present, and the desire name must be defined. A single bad entry rejects
    /// the whole order.
    /// </summary>
    private bool ApplyPopulationDesiresPreprocessor(OrderApplyPopulationDesires order)
    {
        for (int i = 0; i < order.DesiresToApply.Count; i++)
        {
            OrderApplyPopulationDesires.DesireToApplyData desireToApplyData = order.DesiresToApply[i];
            Population population = this.GetPopulationByAffinity(desireToApplyData.Affinity);

            if (population == null)
            {
                Diagnostics.LogError("Order preprocessing failed because the affinity '{0}' is not present in the empire #{1}.", new object[] { desireToApplyData.Affinity, order.EmpireIndex });
                return false;
            }

            StaticString desireName = desireToApplyData.Name;
            PopulationAspirationDefinition populationAspirationDefinition = null;
            IDatabase<PopulationAspirationDefinition> databaseAspirations = Databases.GetDatabase<PopulationAspirationDefinition>(false);

            if (databaseAspirations == null)
            {
                Diagnostics.LogError("Order preprocessing failed because the aspiration database can not be found.");
                return false;
            }

            if (desireName == null || !databaseAspirations.TryGetValue(desireName, out populationAspirationDefinition))
            {
                Diagnostics.LogError("Order preprocessing failed because the desire '{0}' is not defined", desireName);
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Adds each desire's aspiration to its population in list order. If an entry fails partway
    /// through, the aspirations already added stay in place, and both the refresh and the election
    /// state change are skipped.
    /// </summary>
    private IEnumerator ApplyPopulationDesiresProcessor(OrderApplyPopulationDesires order)
    {
        for (int i = 0; i < order.DesiresToApply.Count; i++)
        {
            OrderApplyPopulationDesires.DesireToApplyData desireToApplyData = order.DesiresToApply[i];
            Population population = this.GetPopulationByAffinity(desireToApplyData.Affinity);

            if (population == null)
            {
                Diagnostics.LogWarning("Order processing failed because the affinity '{0}' is not present in the empire #{1}.", desireToApplyData.Affinity, order.EmpireIndex);
                yield break;
            }

            StaticString desireName = desireToApplyData.Name;
            PopulationAspirationDefinition populationAspirationDefinition = null;
            IDatabase<PopulationAspirationDefinition> databaseAspirations = Databases.GetDatabase<PopulationAspirationDefinition>(false);

            if (databaseAspirations == null)
            {
                Diagnostics.LogWarning("Order processing failed because the aspiration database can not be found.");
                yield break;
            }

            if (desireName == null || !databaseAspirations.TryGetValue(desireName, out populationAspirationDefinition))
            {
                Diagnostics.LogWarning("Order processing failed because the desire '{0}' is not defined", desireName);
                yield break;
            }

            population.AddActiveAspiration(populationAspirationDefinition);
        }

        // Refreshes once after all aspirations are added. The election then moves to
        // ProcessedPopulationDesires, but only when the empire has a DepartmentOfDomesticAffairs
        // agency.
        this.RefreshPopulationsAspirations();

        DepartmentOfDomesticAffairs doda = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (doda != null)
        {
            doda.Election.ChangeState(Election.ElectionProcessingState.ProcessedPopulationDesires);
        }
    }

    /// <summary>
    /// Finds the star system by GUID and triggers the first suppression action whose Name matches
    /// the order, then stops. It logs a warning when the system is unknown, when its actions array
    /// is null, or when no action matches.
    /// </summary>
    private IEnumerator ApplyRebellionSuppressionActionProcessor(OrderApplyRebellionSuppressionAction order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        ColonizedStarSystem colonizedStarSystem;
        if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(order.StarSystemGUID, out colonizedStarSystem))
        {
            Diagnostics.LogWarning("Order processing failed because StarSystemGUID '{0}' is unknown", order.StarSystemGUID);
            yield break;
        }

        if (colonizedStarSystem.RebellionSuppressionActions == null)
        {
            Diagnostics.LogWarning("Order processing failed because RebellionSuppressionActions is uninitialized", order.StarSystemGUID);
            yield break;
        }

        for (int i = 0; i < colonizedStarSystem.RebellionSuppressionActions.Length; i++)
        {
            RebellionSuppressionAction rebellionSuppressionAction = colonizedStarSystem.RebellionSuppressionActions[i];
            // Only the first match is triggered, because the coroutine ends right after it.
            if (rebellionSuppressionAction.Name == order.ActionName)
            {
                rebellionSuppressionAction.TriggerAction();
                yield break;
            }
        }

        Diagnostics.LogWarning("Order processing RebellionSuppressionAction '{0}' is unknown", order.ActionName);
    }

    /// <summary>
    /// Rejects an empty affinity, an affinity the empire cannot assimilate, and an affinity whose
    /// population count is too low. The processor repeats all three checks before it calls
    /// AssimilatePopulation.
    /// </summary>
    private bool AssimilatePopulationPreprocessor(OrderAssimilatePopulation order)
    {
        if (StaticString.IsNullOrEmpty(order.AssimilatedPopulationAffinity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid AssimilatedPopulationAffinity", new object[] { this.empire, order.GetType() });
            return false;
        }

        if (!this.CanAssimilatePopulation(order.AssimilatedPopulationAffinity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot be assimilated.", new object[] { this.empire, order.GetType(), order.AssimilatedPopulationAffinity });
            return false;
        }

        if (!this.HasEnoughPopulationForAssimilation(order.AssimilatedPopulationAffinity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Empire has not enough {2} population count.", new object[] { this.empire, order.GetType(), order.AssimilatedPopulationAffinity });
            return false;
        }

        return true;
    }

    /// <summary>
    /// Applies the assimilation only when all three preprocessor checks still hold. An empty
    /// affinity is logged as an error, while the other two failures are logged as warnings.
    /// </summary>
    private IEnumerator AssimilatePopulationProcessor(OrderAssimilatePopulation order)
    {
        if (StaticString.IsNullOrEmpty(order.AssimilatedPopulationAffinity))
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid AssimilatedPopulationAffinity", new object[] { this.empire, order.GetType() });
            yield break;
        }

        if (!this.CanAssimilatePopulation(order.AssimilatedPopulationAffinity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} processor failed: {2} cannot be assimilated.", new object[] { this.empire, order.GetType(), order.AssimilatedPopulationAffinity });
            yield break;
        }

        if (!this.HasEnoughPopulationForAssimilation(order.AssimilatedPopulationAffinity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} processor failed: Empire has not enough {2} population count.", new object[] { this.empire, order.GetType(), order.AssimilatedPopulationAffinity });
            yield break;
        }

        this.AssimilatePopulation(order.AssimilatedPopulationAffinity);
    }
}
