using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Test;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// SerializeElements compares the stored version against 1 before reading or writing the mining
/// probe list, so data saved below that version leaves miningProbes as the empty list the field
/// starts with.
/// </summary>
[SerializationVersion(1u)]
[OrderProcessor(typeof(OrderAttackMiningProbes), "AttackMiningProbes")]
[OrderProcessor(typeof(OrderBailiffReport), "BailiffReport")]
[OrderProcessor(typeof(OrderCreateRecipe), "CreateRecipe")]
[OrderProcessor(typeof(OrderTransferResource), "TransferResource")]
[OrderProcessor(typeof(OrderUpdateRecipe), "UpdateRecipe")]
public class DepartmentOfTheTreasury : Agency
{
    /// <summary>
    /// Resource names used as keys in resource and converter lookups and compared against
    /// ICost.ResourceName. SystemProduction and EmpireResearch are the only resources that receive
    /// production cost reductions. SystemTurnBased is special-cased when counting turns,
    /// EmpireMoney collects converted retrofit costs, EmpireEmpirePoint pays truce refusal and
    /// point buyouts, and EmpireHonor is the resource that honor events transfer.
    /// </summary>
    public static class Resources
    {
        public static readonly StaticString SystemGrowth = "SystemGrowth";

        public static readonly StaticString SystemProduction = "SystemProduction";

        public static readonly StaticString EmpireMoney = "EmpireMoney";

        public static readonly StaticString EmpireEmpirePoint = "EmpireEmpirePoint";

        public static readonly StaticString EmpireResearch = "EmpireResearch";

        public static readonly StaticString EmpireManpower = "EmpireManpower";

        public static readonly StaticString EmpireLifeforce = "EmpireLifeforce";

        public static readonly StaticString SystemTurnBased = "SystemTurnBased";

        public static readonly StaticString ActionPoint = "ActionPoint";

        public static readonly StaticString SystemInfluence = "SystemInfluence";

        public static readonly StaticString ShipProbe = "ShipProbe";

        public static readonly StaticString ShipMiningProbe = "ShipMiningProbe";

        public static readonly StaticString EmpireOutpostSupply = "EmpireOutpostSupply";

        public static readonly StaticString OutpostProgress = "OutpostProgress";

        public static readonly StaticString SystemMigrationGrowth = "SystemMigrationGrowth";

        public static readonly StaticString SystemManpower = "SystemManpower";

        public static readonly StaticString SystemOutpostMigrationGrowth = "SystemOutpostMigrationGrowth";

        public static readonly StaticString PirateReinforcements = "PirateReinforcements";

        public static readonly StaticString PowerPoints = "PowerPoints";

        public static readonly StaticString PirateMarks = "PirateMarks";

        public static readonly StaticString EmpireHonor = "EmpireHonor";

        public static readonly StaticString EmpireHonorStock = "EmpireHonorStock";

        public static readonly StaticString EmpireProcessingPower = "EmpireProcessingPower";

        public static readonly StaticString ShipDetectionProbe = "ShipDetectionProbe";
    }

    public static readonly StaticString MoneyGainOnConstructionConverterName = "MoneyGainOnConstructionComplete";

    public static readonly StaticString EmpirePointGainOnConstructionConverterName = "EmpirePointGainOnConstructionComplete";

    /// <summary>
    /// Registry keys of the interpreter formulas for repair, retrofit, outpost buyout, outpost
    /// refund and forced-truce refusal costs. Each formula is read and tokenized to reverse Polish
    /// notation on first use, and the tokens are then cached in the matching static field and
    /// reused for every empire.
    /// </summary>
    private static readonly string RepairCostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/RepairCostFormula";

    private static readonly string RetrofitCostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/RetrofitCostFormula";

    private static readonly string OutpostBuyoutCostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/OutpostBuyoutCostFormula";

    private static readonly string OutpostBuyoutRefoundFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/OutpostBuyoutRefoundFormula";

    private static readonly string ForceTruceRefusalFormaluKey = "Gameplay/Diplomacy/WarInstance/ForcedTruce/RefusalCost";

    /// <summary>
    /// Converter names passed as the target of TryConvertCostTo. Costs are first converted into the
    /// Buyout currency and from it into the paying resource, upgrade costs go through Retrofit, and
    /// accumulated construction stocks through Refund.
    /// </summary>
    private static readonly StaticString BuyoutConverterName = "Buyout";

    private static readonly StaticString RetrofitConverterName = "Retrofit";

    private static readonly StaticString RefundConverterName = "Refund";

    /// <summary>
    /// Name under which cost evaluations register the stock location simulation object in the
    /// interpreter context; TryConvertCostTo registers the same string literally.
    /// </summary>
    private static readonly StaticString StockLocation = "StockLocation";

    /// <summary>
    /// Variable names under which the repair, retrofit, outpost and truce formulas find the ship
    /// and the empire.
    /// </summary>
    private static readonly StaticString ShipVarName = "Ship";

    private static readonly StaticString EmpireVarName = "Empire";

    /// <summary>
    /// Formula text read from the registry on first use; only the token arrays below are evaluated.
    /// </summary>
    private static string repairCostFormula;

    private static string retrofitCostFormula;

    private static string outpostBuyoutCostFormula;

    private static string outpostBuyoutRefoundFormula;

    private static string forceTruceRefusalCostFormula;

    /// <summary>
    /// Tokenized formulas. Null means not yet loaded, which is the condition each getter checks
    /// before reading the registry.
    /// </summary>
    private static object[] repairCostFormulaTokens;

    private static object[] retrofitCostFormulaTokens;

    private static object[] outpostBuyoutCostFormulaTokens;

    private static object[] outpostBuyoutRefoundFormulaTokens;

    private static object[] forceTruceRefusalCostFormulaTokens;

    /// <summary>
    /// Scratch array holding one summed reduction per priority level, reused by
    /// ComputeCostWithReduction and also used as its lock object. It starts with one slot, and
    /// AddReductionValuePerPriority grows it to the highest priority seen plus one, so it never
    /// shrinks.
    /// </summary>
    private static float[] costReductionValueByPriority = new float[1];

    public static readonly StaticString HonorScoreVariableName = "Honor";

    private static readonly StaticString DefaultHonorThresholdSetName = "HonorThresholdSetEmpireDefault";

    private static readonly StaticString HonorStockPropertyName = "EmpireHonorStock";

    /// <summary>
    /// Single interpreter context shared by every static cost helper and every empire. Methods here
    /// lock it for the whole register-and-evaluate sequence because two evaluations would otherwise
    /// overwrite each other's variables. Only CalculateInfluenceConversionCost and OnRelease clear
    /// it, so a name registered by one call stays visible to later evaluations until it is
    /// registered again.
    /// </summary>
    private static InterpreterContext interpreterContext = new InterpreterContext();

    public static readonly StaticString UnlockLuxuryPropertyName = "LuxuryUnlockLevel";

    /// <summary>
    /// Construction only hands the empire to Agency; databases, services, passes and recipe
    /// ingredients are set up later in OnInitialize.
    /// </summary>
    public DepartmentOfTheTreasury(Empire empire) : base(empire)
    {
    }

    /// <summary>
    /// Returns false, rather than throwing, for an empire without this agency. The amount is passed
    /// by reference, so a positive amount comes back clamped to the free space at the resolved
    /// location; a negative one is left as is and only tested against the minimum stock.
    /// </summary>
    public static bool CanTransferResources(Empire empire, StaticString resourceName, ref float amount)
    {
        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        if (agency != null)
        {
            return agency.IsTransferOfResourcePossible(empire.SimulationObject, resourceName, ref amount);
        }

        return false;
    }

    /// <summary>
    /// Treats a provider with no cost array as affordable and stops at the first cost the stock
    /// location cannot pay. Each cost is resolved with production reductions against the caller's
    /// interpreter context, which is not locked here.
    /// </summary>
    public static bool CanAffordCosts(ICostResolutionContext context, ICostProvider costProvider, InterpreterContext interpreterContext)
    {
        if (costProvider.Costs == null)
        {
            return true;
        }

        for (int i = 0; i < costProvider.Costs.Length; i++)
        {
            if (!CanAffordCost(context, costProvider, costProvider.Costs[i], interpreterContext))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Resolves the cost with production reductions, negates it to express a withdrawal and asks
    /// the empire's treasury whether the stock location can pay it. For example, a cost of 30
    /// against a stock of 50 and a minimum of 0 gives 50 - 30 = 20, which is not below 0, so it is
    /// affordable. A null cost counts as free.
    /// </summary>
    public static bool CanAffordCost(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (initialCost == null)
        {
            return true;
        }

        float productionCostWithBonus = GetProductionCostWithBonus(context, costProvider, initialCost, interpreterContextVariables);
        Game.AssertNotNull(context.Empire);
        DepartmentOfTheTreasury agency = context.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);
        float amount = -productionCostWithBonus;
        return agency.IsTransferOfResourcePossible(context.StockLocationSimulationObject, initialCost.ResourceName, ref amount);
    }

    /// <summary>
    /// Same check as the overload above, but it evaluates the cost in the caller's interpreter
    /// context instead of the shared one, so the caller must already have registered the variables
    /// the cost formula reads.
    /// </summary>
    public static bool CanAffordCost(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, InterpreterContext interpreterContext)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (initialCost == null)
        {
            return true;
        }

        float productionCostWithBonus = GetProductionCostWithBonus(context, costProvider, initialCost, interpreterContext);
        Game.AssertNotNull(context.Empire);
        DepartmentOfTheTreasury agency = context.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);
        float amount = -productionCostWithBonus;
        return agency.IsTransferOfResourcePossible(context.StockLocationSimulationObject, initialCost.ResourceName, ref amount);
    }

    /// <summary>
    /// Evaluates the raw cost in the shared context with the resolution context's object registered
    /// under ContextName, its stock location under StockLocation and any extra variables. It then
    /// hands the value to the private overload that applies production reductions. A null cost
    /// yields 0.
    /// </summary>
    public static float GetProductionCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (initialCost == null)
        {
            return 0f;
        }

        float initialCostValue = 0f;
        // The lock spans registration and evaluation so no other caller can replace a variable
        // between them.
        lock (interpreterContext)
        {
            interpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, context.SimulationObject);
            interpreterContext.Register(StockLocation, context.StockLocationSimulationObject);
            if (interpreterContextVariables != null)
            {
                for (int i = 0; i < interpreterContextVariables.Length; i++)
                {
                    interpreterContext.Register(interpreterContextVariables[i].Key, interpreterContextVariables[i].Value);
                }
            }

            initialCostValue = initialCost.GetValue(interpreterContext);
        }

        return GetProductionCostWithBonus(context, costProvider, initialCost, initialCostValue);
    }

    /// <summary>
    /// Evaluates in the caller's context without locking or registering anything, then applies the
    /// same reductions.
    /// </summary>
    public static float GetProductionCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, InterpreterContext interpreterContext)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (initialCost == null)
        {
            return 0f;
        }

        float cost = initialCost.GetValue(interpreterContext);
        return GetProductionCostWithBonus(context, costProvider, initialCost, cost);
    }

    /// <summary>
    /// Same registrations and evaluation as GetProductionCostWithBonus, but returns the raw value
    /// without any cost reduction or flooring at zero.
    /// </summary>
    public static float GetProductionCost(ICostResolutionContext context, ICost initialCost, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (initialCost == null)
        {
            return 0f;
        }

        float value = 0f;
        lock (interpreterContext)
        {
            interpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, context.SimulationObject);
            interpreterContext.Register(StockLocation, context.StockLocationSimulationObject);
            if (interpreterContextVariables != null)
            {
                for (int i = 0; i < interpreterContextVariables.Length; i++)
                {
                    interpreterContext.Register(interpreterContextVariables[i].Key, interpreterContextVariables[i].Value);
                }
            }

            value = initialCost.GetValue(interpreterContext);
        }

        return value;
    }

    /// <summary>
    /// Raw value evaluated in the caller's context, with no lock, registration or reduction.
    /// </summary>
    public static float GetProductionCost(ICostResolutionContext context, ICost initialCost, InterpreterContext interpreterContext)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (initialCost == null)
        {
            return 0f;
        }

        return initialCost.GetValue(interpreterContext);
    }

    /// <summary>
    /// Computes what finishing a construction at once costs in resourceName. Each non-instant cost
    /// is resolved with production reductions, the stock already accumulated for it is subtracted,
    /// and any positive remainder is converted into the Buyout currency and summed. The sum is
    /// scaled by 1 + BuyoutCostModifier, converted into the requested resource and reduced by
    /// buyout reductions. Example: 100 production with 40 stocked leaves 60; a Buyout factor of 2
    /// gives 120, a modifier of 0.5 gives 180, a factor of 1 into money keeps 180, and a 25%
    /// reduction leaves 135.
    /// </summary>
    public static float GetBuyoutCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, StaticString resourceName)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (costProvider == null)
        {
            throw new ArgumentNullException("costProvider");
        }

        if (resourceName == null)
        {
            throw new ArgumentNullException("resourceName");
        }

        float totalBuyoutCost = 0f;
        if (costProvider.Costs != null)
        {
            for (int i = 0; i < costProvider.Costs.Length; i++)
            {
                // Instant and on-completion costs are paid outside the accumulation, so they are
                // never bought out.
                if (costProvider.Costs[i].Instant || costProvider.Costs[i].InstantOnCompletion)
                {
                    continue;
                }

                float productionCostWithBonus = GetProductionCostWithBonus(context, costProvider, costProvider.Costs[i]);
                // CurrentStocks is indexed in step with Costs, so entry i holds the amount already
                // gathered for cost i.
                if (costProvider.CurrentStocks != null)
                {
                    productionCostWithBonus -= costProvider.CurrentStocks[i].Stock;
                }

                // A cost that is already fully stocked contributes nothing rather than a negative
                // amount.
                if (productionCostWithBonus > 0f)
                {
                    float convertedCost = ConvertCostsTo(BuyoutConverterName, costProvider.Costs[i].ResourceName, productionCostWithBonus, context);
                    totalBuyoutCost += convertedCost;
                }
            }
        }

        totalBuyoutCost *= 1f + costProvider.BuyoutCostModifier;
        // When no converter exists, amount stays 0, so the method returns 0, which CanBuyout
        // reports as an already bought out construction.
        if (!TryConvertCostTo(resourceName, BuyoutConverterName, totalBuyoutCost, context, out var amount))
        {
            Game.LogError("[Buyout] Cannot convert buyout to {0} : no resource converter from \"Buyout\" to \"{0}\" is defined", resourceName);
        }

        // Multiplies by (1 - reduction) for each priority level holding buyout reductions; see
        // ComputeCostWithReduction.
        return ComputeCostWithReduction(context, costProvider, amount, CostReduction.ReductionType.Buyout);
    }

    /// <summary>
    /// Sums GetRepairCost over the list; disposed ships add 0, and an empty list gives 0.
    /// </summary>
    public static float GetRepairCost(Empire empire, List<Ship> ships)
    {
        float totalRepairCost = 0f;
        for (int i = 0; i < ships.Count; i++)
        {
            totalRepairCost += GetRepairCost(empire, ships[i]);
        }

        return totalRepairCost;
    }

    /// <summary>
    /// Evaluates the registry repair formula with Ship and Empire registered. A disposed ship costs
    /// nothing, and a formula exception is logged and also yields 0.
    /// </summary>
    public static float GetRepairCost(Empire empire, Ship ship)
    {
        if (ship.Disposed)
        {
            return 0f;
        }

        // The formula is read and tokenized only once and then reused for every ship and empire.
        if (repairCostFormulaTokens == null)
        {
            repairCostFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(RepairCostFormulaKey);
            repairCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(repairCostFormula);
            Game.AssertNotNull(repairCostFormulaTokens);
        }

        lock (interpreterContext)
        {
            interpreterContext.Register(ShipVarName, ship.SimulationObject);
            interpreterContext.Register(EmpireVarName, empire.SimulationObject);
            try
            {
                // Execute returns an object that is cast to float; returning from inside the lock
                // still releases it.
                float result = (float)Interpreter.Execute(repairCostFormulaTokens, interpreterContext);
                return result;
            }
            catch (Exception ex)
            {
                Game.LogError("Exception raised when executing RepairCostFormula: '{0}'", ex);
            }
        }

        return 0f;
    }

    /// <summary>
    /// Collects retrofit costs for every ship whose design is not the latest design of its model,
    /// merging the per-ship lists by resource through RetrofitCost.Combine. Ships already on the
    /// latest design add nothing, so a fleet that is fully up to date gives an empty list.
    /// </summary>
    public static List<RetrofitCost> GetRetrofitCosts(Empire empire, List<Ship> ships)
    {
        DepartmentOfDefense departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
        List<RetrofitCost> combinedRetrofitCosts = new List<RetrofitCost>();
        for (int i = 0; i < ships.Count; i++)
        {
            Ship ship = ships[i];
            ShipDesign latestShipDesignOfModel = departmentOfDefense.GetLatestShipDesignOfModel(ship.ShipDesign.Model);
            if (latestShipDesignOfModel != ship.ShipDesign)
            {
                List<RetrofitCost> retrofitCosts = GetRetrofitCosts(empire, ship, latestShipDesignOfModel);
                RetrofitCost.Combine(ref combinedRetrofitCosts, retrofitCosts);
            }
        }

        return combinedRetrofitCosts;
    }

    /// <summary>
    /// Builds a ship's retrofit bill. It takes the positive per-resource difference between the new
    /// and old design costs and converts it through the Retrofit converter into EmpireMoney, or
    /// keeps it as its own resource when the empire holds that resource directly. The retrofit
    /// formula and the repair cost are then added to money, and every entry is multiplied by the
    /// empire's RetrofitCostMultiplier. Example: 30 production converted at 2 gives 60 money; a
    /// formula value of 10 and a repair of 5 bring it to 75, and a multiplier of 0.8 returns 60.
    /// </summary>
    public static List<RetrofitCost> GetRetrofitCosts(Empire empire, Ship ship, ShipDesign newShipDesign)
    {
        if (retrofitCostFormulaTokens == null)
        {
            retrofitCostFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(RetrofitCostFormulaKey);
            retrofitCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(retrofitCostFormula);
            Game.AssertNotNull(retrofitCostFormulaTokens);
        }

        // ConvertShipDesignUpgradeCostsToRetrofitCosts always leaves an EmpireMoney key in
        // convertedCosts, which lets the += additions below run without a missing-key exception.
        Dictionary<StaticString, float> costs = new Dictionary<StaticString, float>();
        ComputeShipDesignUpgradeCost(empire, ship.ShipDesign, newShipDesign, ref costs);
        Dictionary<StaticString, float> convertedCosts = new Dictionary<StaticString, float>();
        ConvertShipDesignUpgradeCostsToRetrofitCosts(empire, ref costs, ref convertedCosts);
        lock (interpreterContext)
        {
            interpreterContext.Register(ShipVarName, ship.SimulationObject);
            interpreterContext.Register(EmpireVarName, empire.SimulationObject);
            try
            {
                float value = (float)Interpreter.Execute(retrofitCostFormulaTokens, interpreterContext);
                // A formula exception is logged, and the money entry then keeps only the converted
                // upgrade cost.
                convertedCosts[Resources.EmpireMoney] += value;
            }
            catch (Exception ex)
            {
                Game.LogError("Exception raised when executing RetrofitCostFormula: '{0}'", ex);
            }
        }

        convertedCosts[Resources.EmpireMoney] += GetRepairCost(empire, ship);
        // The multiplier applies to every resource, including the repair and formula parts already
        // added to money.
        float retrofitCostMultiplier = empire.GetPropertyValue(SimulationProperties.Empire.RetrofitCostMultiplier);
        List<RetrofitCost> multipliedRetrofitCosts = new List<RetrofitCost>();
        foreach (KeyValuePair<StaticString, float> item in convertedCosts)
        {
            multipliedRetrofitCosts.Add(new RetrofitCost(item.Key, item.Value * retrofitCostMultiplier));
        }

        return multipliedRetrofitCosts;
    }

    /// <summary>
    /// Scrap value of a ship, computed from its design's costs with the ScrapShip converter; a null
    /// context or ship throws.
    /// </summary>
    public static float GetScrapValue(ICostResolutionContext context, Ship ship)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (ship == null)
        {
            throw new ArgumentNullException(ShipVarName);
        }

        ShipDesign shipDesign = ship.ShipDesign;
        Game.AssertNotNull(shipDesign);
        return GetScrapValue(context, shipDesign, ship.SimulationObject, "ScrapShip");
    }

    /// <summary>
    /// Scrap value of a star system improvement, computed from its definition's costs with the
    /// ScrapImprovement converter.
    /// </summary>
    public static float GetScrapValue(ICostResolutionContext context, StarSystemImprovement improvement)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (improvement == null)
        {
            throw new ArgumentNullException("improvement");
        }

        StarSystemImprovementDefinition starSystemImprovementDefinition = improvement.StarSystemImprovementDefinition;
        Game.AssertNotNull(starSystemImprovementDefinition);
        return GetScrapValue(context, starSystemImprovementDefinition, improvement.SimulationObject, "ScrapImprovement");
    }

    /// <summary>
    /// Only refundable industry constructions return anything: each resource already stocked into
    /// the construction is converted through the Refund converter and summed. Resources without a
    /// Refund converter add 0, and any other construction returns 0.
    /// </summary>
    public static float GetRefundValue(ICostResolutionContext context, Construction construction)
    {
        float refundValue = 0f;
        IndustryConstructibleElement industryConstructibleElement = construction.ConstructibleElement as IndustryConstructibleElement;
        if (industryConstructibleElement != null && industryConstructibleElement.IsRefundable)
        {
            for (int i = 0; i < construction.CurrentStocks.Length; i++)
            {
                IStock stock = construction.CurrentStocks[i];
                refundValue += ConvertCostsTo(RefundConverterName, stock.ResourceName, stock.Stock, context);
            }
        }

        return refundValue;
    }

    /// <summary>
    /// Evaluates the outpost buyout formula with Empire registered and, when a planet is given,
    /// Planet as well. A null empire throws; a formula exception is logged twice, as a message and
    /// as an exception, and yields 0.
    /// </summary>
    public static float GetOutpostBuyoutCost(Planet planet, Cyrotor.Unity.Game.Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException(EmpireVarName);
        }

        if (outpostBuyoutCostFormulaTokens == null)
        {
            outpostBuyoutCostFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(OutpostBuyoutCostFormulaKey);
            outpostBuyoutCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(outpostBuyoutCostFormula);
            Game.AssertNotNull(outpostBuyoutCostFormulaTokens);
        }

        float result = 0f;
        lock (interpreterContext)
        {
            interpreterContext.Register(EmpireVarName, empire.SimulationObject);
            if (planet != null)
            {
                interpreterContext.Register("Planet", planet.SimulationObject);
            }

            try
            {
                result = (float)Interpreter.Execute(outpostBuyoutCostFormulaTokens, interpreterContext);
            }
            catch (Exception exception)
            {
                Game.LogError("Exception raised when executing OutpostBuyoutCostFormula: '{0}'", exception);
                Game.LogException(exception);
            }
        }

        return result;
    }

    /// <summary>
    /// Same pattern as GetOutpostBuyoutCost but with the refund formula, so the two values come
    /// from separately configured formulas.
    /// </summary>
    public static float GetOutpostBuyoutRefound(Planet planet, Cyrotor.Unity.Game.Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException(EmpireVarName);
        }

        if (outpostBuyoutRefoundFormulaTokens == null)
        {
            outpostBuyoutRefoundFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(OutpostBuyoutRefoundFormulaKey);
            outpostBuyoutRefoundFormulaTokens = Interpreter.TokenizeToReversePolishNotation(outpostBuyoutRefoundFormula);
            Game.AssertNotNull(outpostBuyoutRefoundFormulaTokens);
        }

        float result = 0f;
        lock (interpreterContext)
        {
            interpreterContext.Register(EmpireVarName, empire.SimulationObject);
            if (planet != null)
            {
                interpreterContext.Register("Planet", planet.SimulationObject);
            }

            try
            {
                result = (float)Interpreter.Execute(outpostBuyoutRefoundFormulaTokens, interpreterContext);
            }
            catch (Exception exception)
            {
                Game.LogError("Exception raised when executing OutpostBuyoutRefoundFormula: '{0}'", exception);
                Game.LogException(exception);
            }
        }

        return result;
    }

    /// <summary>
    /// Evaluates the forced-truce refusal formula with Empire registered. Unlike the other formula
    /// getters, it loads the tokens inside the lock, so two callers cannot tokenize the formula at
    /// the same time. An exception is logged and yields 0.
    /// </summary>
    public static float GetForceTruceRefusalCost(Empire empire)
    {
        lock (interpreterContext)
        {
            if (forceTruceRefusalCostFormulaTokens == null)
            {
                forceTruceRefusalCostFormula = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue(ForceTruceRefusalFormaluKey);
                forceTruceRefusalCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(forceTruceRefusalCostFormula);
                Game.AssertNotNull(forceTruceRefusalCostFormulaTokens);
            }

            try
            {
                interpreterContext.Register(EmpireVarName, empire.SimulationObject);
                float result = (float)Interpreter.Execute(forceTruceRefusalCostFormulaTokens, interpreterContext);
                return result;
            }
            catch (Exception ex)
            {
                Game.LogError("Exception raised when executing GetForceTruceRefusalCost: '{0}'", ex);
            }
        }

        return 0f;
    }

    /// <summary>
    /// Negates the refusal cost and checks that the empire's EmpireEmpirePoint stock stays at or
    /// above its minimum after paying it.
    /// </summary>
    public static bool CanAffordForceTruceRefusalCost(Empire empire)
    {
        float forceTruceRefusalCost = GetForceTruceRefusalCost(empire);
        float amount = -forceTruceRefusalCost;
        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);
        return agency.IsTransferOfResourcePossible(empire, Resources.EmpireEmpirePoint, ref amount);
    }

    /// <summary>
    /// Returns an array parallel to initialCosts in which every cost is replaced by an instant
    /// ConstructionCost carrying its value after production reductions. With a null context or a
    /// null array, the input is returned unchanged, not copied.
    /// </summary>
    public static ICost[] GetFinalCosts(ICostResolutionContext context, ICostProvider costProvider, ICost[] initialCosts, KeyValuePair<StaticString, object>[] interpreterContextVariables = null)
    {
        if (context == null || initialCosts == null)
        {
            return initialCosts;
        }

        ICost[] finalCosts = new ICost[initialCosts.Length];
        for (int i = 0; i < initialCosts.Length; i++)
        {
            ICost cost = initialCosts[i];
            finalCosts[i] = new ConstructionCost(cost.ResourceName, GetProductionCostWithBonus(context, costProvider, cost, interpreterContextVariables), instant: true, instantOnCompletion: false);
        }

        return finalCosts;
    }

    /// <summary>
    /// Applies every cost reduction of the given type. Values of the same priority are summed and
    /// capped at 1, and each priority then scales the amount by (1 - sum), so priorities compound.
    /// Example: priority 0 holding 0.2 and 0.1 and priority 1 holding 0.5 turn 100 into 100 * 0.7 *
    /// 0.5 = 35. Without a provider or reductions, the amount is returned unchanged. The static
    /// scratch array is both the working buffer and the lock, so concurrent callers wait for each
    /// other.
    /// </summary>
    private static float ComputeCostWithReduction(ICostResolutionContext context, ICostProvider costProvider, float amount, CostReduction.ReductionType type)
    {
        lock (costReductionValueByPriority)
        {
            float reducedAmount = amount;
            if (costProvider != null && costProvider.CostReductions != null)
            {
                // Slots are zeroed first because the array still holds the sums of the previous
                // call.
                for (int i = 0; i < costReductionValueByPriority.Length; i++)
                {
                    costReductionValueByPriority[i] = 0f;
                }

                for (int j = 0; j < costProvider.CostReductions.Length; j++)
                {
                    if (costProvider.CostReductions[j] != null)
                    {
                        AddReductionValuePerPriority(costProvider.CostReductions[j], type, context, ref costReductionValueByPriority);
                    }
                }

                // Priority slots that no reduction touched stay 0 and multiply by 1.
                for (int k = 0; k < costReductionValueByPriority.Length; k++)
                {
                    reducedAmount *= 1f - costReductionValueByPriority[k];
                }
            }

            return reducedAmount;
        }
    }

    /// <summary>
    /// For each entry of the reduction whose type matches, adds the stock location's value of the
    /// entry's property into the slot of its priority, growing the array when that priority lies
    /// beyond its end. Only the upper bound of 1 is applied, so a negative property value raises
    /// the cost instead of lowering it.
    /// </summary>
    private static void AddReductionValuePerPriority(CostReduction costReduction, CostReduction.ReductionType type, ICostResolutionContext context, ref float[] reductionPerPriority)
    {
        if (costReduction.PropertyByType == null)
        {
            return;
        }

        for (int i = 0; i < costReduction.PropertyByType.Length; i++)
        {
            if (costReduction.PropertyByType[i].Type != type)
            {
                continue;
            }

            if (reductionPerPriority.Length < costReduction.PropertyByType[i].Priority + 1)
            {
                // Array.Resize replaces the array through the ref parameter; when it is called
                // with the static field, this updates the field itself, and the new slots start at
                // 0.
                Array.Resize(ref reductionPerPriority, costReduction.PropertyByType[i].Priority + 1);
            }

            float propertyValue = context.StockLocationSimulationObject.GetPropertyValue(costReduction.PropertyByType[i].PropertyName);
            reductionPerPriority[costReduction.PropertyByType[i].Priority] = Mathf.Min(1f, reductionPerPriority[costReduction.PropertyByType[i].Priority] + propertyValue);
        }
    }

    /// <summary>
    /// Only SystemProduction and EmpireResearch costs receive reductions, and only when they are
    /// not instant; the reduced value is floored at 0. Every other resource, and instant production
    /// or research, is returned exactly as evaluated.
    /// </summary>
    private static float GetProductionCostWithBonus(ICostResolutionContext context, ICostProvider costProvider, ICost initialCost, float cost)
    {
        Game.AssertNotNull(context);
        Game.AssertNotNull(costProvider);
        Game.AssertNotNull(initialCost);
        if (initialCost.ResourceName != Resources.SystemProduction && initialCost.ResourceName != Resources.EmpireResearch)
        {
            return cost;
        }

        if (!initialCost.Instant)
        {
            cost = ComputeCostWithReduction(context, costProvider, cost, CostReduction.ReductionType.Production);
            cost = Mathf.Max(cost, 0f);
        }

        return cost;
    }

    /// <summary>
    /// Evaluates each cost of the constructible with the scrapped element registered as
    /// ScrappedElement, converts each value through the named scrap converter and sums the results.
    /// Costs whose resource has no such converter are skipped, and a negative total is raised to 0.
    /// </summary>
    private static float GetScrapValue(ICostResolutionContext context, IConstructible constructible, SimulationObject element, StaticString converterName)
    {
        if (context == null)
        {
            throw new ArgumentNullException("context");
        }

        if (constructible == null)
        {
            throw new ArgumentNullException("constructible");
        }

        if (element == null)
        {
            throw new ArgumentNullException("element");
        }

        float scrapValue = 0f;
        lock (interpreterContext)
        {
            interpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, context.SimulationObject);
            interpreterContext.Register(StockLocation, context.StockLocationSimulationObject);
            interpreterContext.Register("ScrappedElement", element);
            if (constructible.Costs != null)
            {
                for (int i = 0; i < constructible.Costs.Length; i++)
                {
                    ICost cost = constructible.Costs[i];
                    float value = cost.GetValue(interpreterContext);
                    if (TryConvertCostTo(converterName, cost.ResourceName, value, context, out var result))
                    {
                        scrapValue += result;
                    }
                }
            }
        }

        scrapValue = Mathf.Max(scrapValue, 0f);
        return scrapValue;
    }

    /// <summary>
    /// Fills costs with the amount by which the new design costs more than the old one, per
    /// resource. Old costs are subtracted and new costs added in a temporary dictionary, and only
    /// positive totals are kept. Example: old 50 production against new 80 production plus 10 of
    /// another resource gives production 30 and the other resource 10; a resource that became
    /// cheaper is dropped. A null new design or the same design adds nothing. Costs are evaluated
    /// with the empire as StockLocation.
    /// </summary>
    private static void ComputeShipDesignUpgradeCost(Empire empire, ShipDesign oldShipDesign, ShipDesign newShipDesign, ref Dictionary<StaticString, float> costs)
    {
        Dictionary<StaticString, float> dictionary = new Dictionary<StaticString, float>();
        if (newShipDesign == null)
        {
            return;
        }

        lock (interpreterContext)
        {
            interpreterContext.Register(StockLocation, empire.SimulationObject);
            if (newShipDesign != oldShipDesign)
            {
                for (int i = 0; i < oldShipDesign.Costs.Length; i++)
                {
                    ICost oldCost = oldShipDesign.Costs[i];
                    float oldCostValue = oldCost.GetValue(interpreterContext);
                    if (dictionary.ContainsKey(oldCost.ResourceName))
                    {
                        dictionary[oldCost.ResourceName] -= oldCostValue;
                    }
                    else
                    {
                        dictionary.Add(oldCost.ResourceName, 0f - oldCostValue);
                    }
                }

                for (int j = 0; j < newShipDesign.Costs.Length; j++)
                {
                    ICost newCost = newShipDesign.Costs[j];
                    float newCostValue = newCost.GetValue(interpreterContext);
                    if (dictionary.ContainsKey(newCost.ResourceName))
                    {
                        dictionary[newCost.ResourceName] += newCostValue;
                    }
                    else
                    {
                        dictionary.Add(newCost.ResourceName, newCostValue);
                    }
                }
            }

            foreach (KeyValuePair<StaticString, float> item in dictionary)
            {
                if (item.Value > 0f)
                {
                    // Dictionary.Add throws on a key that is already present, so costs has to
                    // arrive empty, as GetRetrofitCosts passes it.
                    costs.Add(item.Key, item.Value);
                }
            }
        }
    }

    /// <summary>
    /// Routes each upgrade cost. A resource with a Retrofit converter is converted and added to
    /// EmpireMoney, a resource stored directly on the empire is carried over unchanged, and any
    /// other resource is dropped. EmpireMoney is added with 0 when nothing was converted into it.
    /// </summary>
    private static void ConvertShipDesignUpgradeCostsToRetrofitCosts(Empire empire, ref Dictionary<StaticString, float> shipDesignUpgradeCosts, ref Dictionary<StaticString, float> convertedCosts)
    {
        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        foreach (KeyValuePair<StaticString, float> shipDesignUpgradeCost in shipDesignUpgradeCosts)
        {
            if (TryConvertCostTo(RetrofitConverterName, shipDesignUpgradeCost.Key, shipDesignUpgradeCost.Value, empire, out var amount))
            {
                if (convertedCosts.ContainsKey(Resources.EmpireMoney))
                {
                    convertedCosts[Resources.EmpireMoney] += amount;
                }
                else
                {
                    convertedCosts.Add(Resources.EmpireMoney, amount);
                }
            }
            else if (agency.HasResource(empire, shipDesignUpgradeCost.Key))
            {
                if (convertedCosts.ContainsKey(shipDesignUpgradeCost.Key))
                {
                    convertedCosts[shipDesignUpgradeCost.Key] += shipDesignUpgradeCost.Value;
                }
                else
                {
                    convertedCosts.Add(shipDesignUpgradeCost.Key, shipDesignUpgradeCost.Value);
                }
            }
        }

        if (!convertedCosts.ContainsKey(Resources.EmpireMoney))
        {
            convertedCosts[Resources.EmpireMoney] = 0f;
        }
    }

    /// <summary>
    /// Estimates how many turns a construction needs, reporting its slowest resource. Non-instant
    /// costs are grouped by resource, and for each group the missing amount is divided by the
    /// location's net income per turn and rounded up. The result is -1 with no costs, and
    /// int.MaxValue when prerequisites fail, income is not positive or an on-completion cost is
    /// unaffordable. With previousConstructionSurplus, a caller walks a queue: each construction
    /// takes the previous one's leftover instead of the real stock and leaves its own.
    /// </summary>
    public static void GetRemainingTurns(Empire empire, ICostResolutionContext context, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider, ICostProvider costProvider, List<IStock> previousConstructionSurplus, out int worstNumberOfTurn, out float worstStock, out float worstCost, out bool checkPrerequisites, params string[] prerequisiteTags)
    {
        worstNumberOfTurn = -1;
        worstStock = -1f;
        worstCost = -1f;
        PrerequisiteContext prerequisiteContext = new PrerequisiteContext(context.SimulationObject);
        prerequisiteContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, context.SimulationObject);
        checkPrerequisites = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, prerequisiteProvider, metaPrerequisiteProvider, prerequisiteTags);
        // Failing prerequisites report int.MaxValue turns and leave worstStock and worstCost at
        // -1.
        if (!checkPrerequisites)
        {
            worstNumberOfTurn = int.MaxValue;
            return;
        }

        if (costProvider.Costs == null)
        {
            return;
        }

        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        for (int i = 0; i < costProvider.Costs.Length; i++)
        {
            ICost cost = costProvider.Costs[i];
            if (cost.Instant || cost.InstantOnCompletion)
            {
                continue;
            }

            // A resource already seen at an earlier non-instant index was handled there, so this
            // entry is skipped to avoid counting it twice.
            if (i > 0)
            {
                bool isResourceAlreadyCounted = false;
                for (int previousIndex = i - 1; previousIndex >= 0; previousIndex--)
                {
                    if (costProvider.Costs[previousIndex].Instant || costProvider.Costs[previousIndex].InstantOnCompletion)
                    {
                        continue;
                    }

                    if (costProvider.Costs[previousIndex].ResourceName == cost.ResourceName)
                    {
                        isResourceAlreadyCounted = true;
                        break;
                    }
                }

                if (isResourceAlreadyCounted)
                {
                    continue;
                }
            }

            float productionCostWithBonus = GetProductionCostWithBonus(context, costProvider, cost);
            float stock = ((costProvider.CurrentStocks != null) ? costProvider.CurrentStocks[i].Stock : 0f);
            // Later costs of the same resource are merged into this one, together with their
            // accumulated stock.
            for (int j = i + 1; j < costProvider.Costs.Length; j++)
            {
                if (!costProvider.Costs[j].Instant && !costProvider.Costs[j].InstantOnCompletion && costProvider.Costs[j].ResourceName == cost.ResourceName)
                {
                    productionCostWithBonus += GetProductionCostWithBonus(context, costProvider, costProvider.Costs[j]);
                    if (costProvider.CurrentStocks != null)
                    {
                        stock += costProvider.CurrentStocks[j].Stock;
                    }
                }
            }

            float availableStock = 0f;
            IStock surplusStock = null;
            if (previousConstructionSurplus != null)
            {
                // A turn-based cost that follows a construction with leftover surplus adds one
                // turn and discards the surplus; turn-based costs get no surplus entry of their
                // own.
                if (cost.ResourceName == Resources.SystemTurnBased)
                {
                    if (previousConstructionSurplus.Count > 0)
                    {
                        worstNumberOfTurn++;
                        previousConstructionSurplus.Clear();
                    }
                }
                else
                {
                    // A surplus entry for this resource means an earlier construction in the queue
                    // already drew on the real stock, so only its leftover is available.
                    surplusStock = previousConstructionSurplus.Find((IStock match) => match.ResourceName == cost.ResourceName);
                    if (surplusStock != null)
                    {
                        availableStock = surplusStock.Stock;
                    }
                    else
                    {
                        // The first construction to draw on this resource reads the actual stock
                        // at the stock location and creates the entry that will hold its leftover.
                        if (!agency.TryGetResourceStockValue(context.StockLocationSimulationObject, cost.ResourceName, out availableStock))
                        {
                            Diagnostics.LogError("Can't get resource stock value (resource name: '{0}') on simulation object (name: '{1}').", cost.ResourceName, context);
                        }

                        surplusStock = new ResourceStock(cost.ResourceName, 0f);
                        previousConstructionSurplus.Add(surplusStock);
                    }
                }
            }

            int turnCount = 0;
            // Example: a cost of 100 with 20 accumulated and 30 available leaves 50 missing.
            float missingAmount = productionCostWithBonus - stock - availableStock;
            if (missingAmount <= 0f)
            {
                turnCount = 0;
                if (surplusStock != null)
                {
                    surplusStock.Stock = 0f - missingAmount;
                }
            }
            else
            {
                agency.TryGetNetResourceValue(context.StockLocationSimulationObject, cost.ResourceName, out var netResourceValue);
                // With no positive income the cost can never be met, so it is reported as
                // int.MaxValue turns and nothing is left over.
                if ((double)netResourceValue <= 0.0)
                {
                    turnCount = int.MaxValue;
                    if (surplusStock != null)
                    {
                        surplusStock.Stock = 0f;
                    }
                }
                else
                {
                    // Continuing the example, an income of 15 gives ceil(50 / 15) = 4 turns. An
                    // infinite missing amount is mapped to int.MaxValue directly rather than
                    // through CeilToInt.
                    turnCount = ((!float.IsPositiveInfinity(missingAmount)) ? Mathf.CeilToInt(missingAmount / netResourceValue) : int.MaxValue);
                    if (surplusStock != null)
                    {
                        // Four turns at 15 produce 60, so floor(60 - 50) = 10 is left for the next
                        // construction; the floor keeps the surplus a whole number.
                        float producedAmount = (float)turnCount * netResourceValue;
                        int surplusAmount = (int)Math.Floor(producedAmount - missingAmount);
                        surplusStock.Stock = Mathf.Max(0, surplusAmount);
                    }
                }
            }

            // Only the slowest resource is kept, together with its accumulated stock and total
            // cost.
            if (worstNumberOfTurn < turnCount)
            {
                worstNumberOfTurn = turnCount;
                worstStock = stock;
                worstCost = productionCostWithBonus;
            }
        }

        // When nothing has to wait (0 turns, or -1 when every cost is instant), costs paid on
        // completion must be affordable now; otherwise the construction is reported as blocked
        // with int.MaxValue.
        if (worstNumberOfTurn <= 0)
        {
            for (int k = 0; k < costProvider.Costs.Length; k++)
            {
                ICost onCompletionCost = costProvider.Costs[k];
                if (onCompletionCost.InstantOnCompletion)
                {
                    float amount = 0f - GetProductionCostWithBonus(context, costProvider, onCompletionCost);
                    if (!agency.IsTransferOfResourcePossible(context.StockLocationSimulationObject, onCompletionCost.ResourceName, ref amount))
                    {
                        worstNumberOfTurn = int.MaxValue;
                        return;
                    }
                }
            }
        }

        // A provider that consumes the resource surplus always takes at least one turn and leaves
        // no leftover for the constructions after it.
        if (costProvider is IResourceSurplusConsumer resourceSurplusConsumer && resourceSurplusConsumer.ConsumeResourceSurplus)
        {
            worstNumberOfTurn = Math.Max(1, worstNumberOfTurn);
            previousConstructionSurplus?.Clear();
        }
    }

    /// <summary>
    /// Simpler estimate for a single construction, with no prerequisites, no on-completion check
    /// and no queue surplus, so only the construction's own accumulated stock counts.
    /// worstNumberOfTurn stays -1 when there are no costs or every cost is instant.
    /// </summary>
    public static void GetRemainingTurns(Empire empire, ICostResolutionContext context, ICostProvider costProvider, out int worstNumberOfTurn)
    {
        worstNumberOfTurn = -1;
        if (costProvider.Costs == null)
        {
            return;
        }

        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        for (int i = 0; i < costProvider.Costs.Length; i++)
        {
            ICost cost = costProvider.Costs[i];
            if (cost.Instant || cost.InstantOnCompletion)
            {
                continue;
            }

            if (i > 0)
            {
                bool isResourceAlreadyCounted = false;
                for (int previousIndex = i - 1; previousIndex >= 0; previousIndex--)
                {
                    if (costProvider.Costs[previousIndex].Instant || costProvider.Costs[previousIndex].InstantOnCompletion)
                    {
                        continue;
                    }

                    if (costProvider.Costs[previousIndex].ResourceName == cost.ResourceName)
                    {
                        isResourceAlreadyCounted = true;
                        break;
                    }
                }

                if (isResourceAlreadyCounted)
                {
                    continue;
                }
            }

            float productionCostWithBonus = GetProductionCostWithBonus(context, costProvider, cost);
            float currentStock = ((costProvider.CurrentStocks != null) ? costProvider.CurrentStocks[i].Stock : 0f);
            for (int j = i + 1; j < costProvider.Costs.Length; j++)
            {
                if (!costProvider.Costs[j].Instant && !costProvider.Costs[j].InstantOnCompletion && costProvider.Costs[j].ResourceName == cost.ResourceName)
                {
                    productionCostWithBonus += GetProductionCostWithBonus(context, costProvider, costProvider.Costs[j]);
                    if (costProvider.CurrentStocks != null)
                    {
                        currentStock += costProvider.CurrentStocks[j].Stock;
                    }
                }
            }

            // availableStock stays 0 here, so the stock already held at the location is not
            // counted.
            float availableStock = 0f;
            int turnCount = 0;
            float missingAmount = productionCostWithBonus - currentStock - availableStock;
            if (missingAmount <= 0f)
            {
                turnCount = 0;
            }
            else
            {
                agency.TryGetNetResourceValue(context.StockLocationSimulationObject, cost.ResourceName, out var netResourceValue);
                if ((double)netResourceValue <= 0.0)
                {
                    turnCount = int.MaxValue;
                }
                else
                {
                    turnCount = ((!float.IsPositiveInfinity(missingAmount)) ? Mathf.CeilToInt(missingAmount / netResourceValue) : int.MaxValue);
                }
            }

            if (worstNumberOfTurn < turnCount)
            {
                worstNumberOfTurn = turnCount;
            }
        }
    }

    /// <summary>
    /// Same estimate as the overload above, but costs are evaluated in the prerequisite context's
    /// interpreter context, and the return value says whether prerequisites passed. On false,
    /// remainingTurns stays -1; on true, it is -1 when nothing needs to accumulate.
    /// </summary>
    public static bool GetRemainingTurns(Empire empire, ICostResolutionContext context, IPrerequisiteProvider prerequisiteProvider, IMetaPrerequisiteProvider metaPrerequisiteProvider, ICostProvider costProvider, PrerequisiteContext prerequisiteContext, out int remainingTurns, string[] prerequisiteTags)
    {
        remainingTurns = -1;
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, prerequisiteProvider, metaPrerequisiteProvider, prerequisiteTags))
        {
            return false;
        }

        if (costProvider.Costs == null)
        {
            return true;
        }

        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        for (int i = 0; i < costProvider.Costs.Length; i++)
        {
            ICost cost = costProvider.Costs[i];
            if (cost.Instant || cost.InstantOnCompletion)
            {
                continue;
            }

            bool isResourceAlreadyCounted = false;
            for (int previousIndex = i - 1; previousIndex >= 0; previousIndex--)
            {
                if (costProvider.Costs[previousIndex].Instant || costProvider.Costs[previousIndex].InstantOnCompletion)
                {
                    continue;
                }

                if (costProvider.Costs[previousIndex].ResourceName == cost.ResourceName)
                {
                    isResourceAlreadyCounted = true;
                    break;
                }
            }

            if (isResourceAlreadyCounted)
            {
                continue;
            }

            float productionCostWithBonus = GetProductionCostWithBonus(context, costProvider, cost, prerequisiteContext.InterpreterContext);
            float currentStock = ((costProvider.CurrentStocks != null) ? costProvider.CurrentStocks[i].Stock : 0f);
            for (int j = i + 1; j < costProvider.Costs.Length; j++)
            {
                if (!costProvider.Costs[j].Instant && !costProvider.Costs[j].InstantOnCompletion && costProvider.Costs[j].ResourceName == cost.ResourceName)
                {
                    productionCostWithBonus += GetProductionCostWithBonus(context, costProvider, costProvider.Costs[j], prerequisiteContext.InterpreterContext);
                    if (costProvider.CurrentStocks != null)
                    {
                        currentStock += costProvider.CurrentStocks[j].Stock;
                    }
                }
            }

            float availableStock = 0f;
            int turnCount = 0;
            float missingAmount = productionCostWithBonus - currentStock - availableStock;
            if (missingAmount <= 0f)
            {
                turnCount = 0;
            }
            else
            {
                agency.TryGetNetResourceValue(context.StockLocationSimulationObject, cost.ResourceName, out var netResourceValue);
                if ((double)netResourceValue <= 0.0)
                {
                    turnCount = int.MaxValue;
                }
                else
                {
                    turnCount = ((!float.IsPositiveInfinity(missingAmount)) ? Mathf.CeilToInt(missingAmount / netResourceValue) : int.MaxValue);
                }
            }

            if (remainingTurns < turnCount)
            {
                remainingTurns = turnCount;
            }
        }

        return true;
    }

    /// <summary>
    /// Raised after the current threshold changes, unless the refresh was silent.
    /// </summary>
    public event EventHandler HonorThresholdChanged;

    /// <summary>
    /// Raised after a different threshold set is installed.
    /// </summary>
    public event EventHandler HonorThresholdSetChanged;

    public HonorThresholdSetDefinition CurrentHonorThresholdSet { get; private set; }

    public HonorThresholdDefinition CurrentHonorThreshold { get; private set; }

    /// <summary>
    /// Installs the default threshold set from the database. If the entry is missing, the error is
    /// logged and no set is installed, so CurrentHonorThreshold stays null.
    /// </summary>
    private void InitializeHonorThresholds()
    {
        IDatabase<HonorThresholdSetDefinition> database = Databases.GetDatabase<HonorThresholdSetDefinition>(false);
        Game.AssertNotNull(database);
        if (database.TryGetValue(DefaultHonorThresholdSetName, out var value))
        {
            SetHonorThresholdSet(value);
        }
        else
        {
            Game.LogError("the honor threshold set {0} is not in the database.", DefaultHonorThresholdSetName);
        }
    }

    /// <summary>
    /// Replaces the threshold set only when it differs. The current threshold's descriptors are
    /// removed and the threshold is cleared before the refresh, so the refresh treats any matching
    /// threshold of the new set as a change. It then adds that threshold's descriptors and raises
    /// HonorThresholdChanged before HonorThresholdSetChanged.
    /// </summary>
    private void SetHonorThresholdSet(HonorThresholdSetDefinition thresholdSet)
    {
        if (thresholdSet != CurrentHonorThresholdSet)
        {
            if (CurrentHonorThreshold != null)
            {
                if (CurrentHonorThreshold != null && CurrentHonorThreshold.Descriptors != null)
                {
                    for (int i = 0; i < CurrentHonorThreshold.Descriptors.Length; i++)
                    {
                        empire.RemoveDescriptor(CurrentHonorThreshold.Descriptors[i]);
                    }
                }

                CurrentHonorThreshold = null;
            }

            CurrentHonorThresholdSet = thresholdSet;
            RefreshCurrentHonorThreshold(silent: false);
            if (this.HonorThresholdSetChanged != null)
            {
                this.HonorThresholdSetChanged(this, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Picks, from the current set, the threshold with the highest MinValue that is not above the
    /// empire's honor stock; on equal MinValue the first one wins. Example: thresholds at 0, 50 and
    /// 100 with a stock of 70 select 50. When the choice changes, the old threshold's descriptors
    /// are removed from the empire and the new one's are added; if none qualifies, the empire ends
    /// with no threshold descriptors.
    /// </summary>
    private void RefreshCurrentHonorThreshold(bool silent = false)
    {
        float honorStock = empire.GetPropertyValue(HonorStockPropertyName);
        HonorThresholdDefinition bestThreshold = null;
        if (CurrentHonorThresholdSet != null)
        {
            for (int i = 0; i < CurrentHonorThresholdSet.HonorThresholdDefinitions.Length; i++)
            {
                HonorThresholdDefinition candidateThreshold = CurrentHonorThresholdSet.HonorThresholdDefinitions[i];
                // The negated comparison also skips a candidate when either value is NaN.
                if (!(candidateThreshold.MinValue <= honorStock))
                {
                    continue;
                }

                if (bestThreshold == null || bestThreshold.MinValue < candidateThreshold.MinValue)
                {
                    bestThreshold = candidateThreshold;
                }
            }
        }

        if (bestThreshold != CurrentHonorThreshold)
        {
            if (CurrentHonorThreshold != null && CurrentHonorThreshold.Descriptors != null)
            {
                for (int j = 0; j < CurrentHonorThreshold.Descriptors.Length; j++)
                {
                    empire.RemoveDescriptor(CurrentHonorThreshold.Descriptors[j]);
                }
            }

            CurrentHonorThreshold = bestThreshold;
            if (CurrentHonorThreshold != null && CurrentHonorThreshold.Descriptors != null)
            {
                for (int k = 0; k < CurrentHonorThreshold.Descriptors.Length; k++)
                {
                    empire.AddDescriptor(CurrentHonorThreshold.Descriptors[k]);
                }
            }

            if (!silent && this.HonorThresholdChanged != null)
            {
                this.HonorThresholdChanged(this, new EventArgs());
            }
        }
    }

    /// <summary>
    /// Turns honor-providing events about this empire into honor transfers, provided the empire can
    /// use honor. An exception while computing the gain is logged and treated as no gain. A loss is
    /// capped at the current stock, so a stock of 10 and a gain of -25 transfer -10.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        if (e.RaisedEvent is IHonorProviderEvent honorProviderEvent && honorProviderEvent.Empire == empire && empire.CanUseHonor)
        {
            float honorGain = 0f;
            try
            {
                honorGain = honorProviderEvent.ComputeHonorGain(empire);
            }
            catch (Exception ex)
            {
                Game.LogError("Error while evaluating honor gain for event {0} for empire {1}", e.RaisedEvent, empire);
                Game.LogException(ex);
            }

            // A zero gain is not transferred at all.
            if (honorGain != 0f)
            {
                if (honorGain < 0f)
                {
                    float propertyValue = empire.GetPropertyValue(SimulationProperties.Empire.EmpireHonorStock);
                    honorGain = Math.Max(0f - propertyValue, honorGain);
                }

                // TryTransferResources also checks the honor stock's minimum and clamps gains to
                // its maximum.
                TryTransferResources(empire.SimulationObject, Resources.EmpireHonor, honorGain);
            }
        }
    }

    /// <summary>
    /// Subscribed in OnLoad only for empires that can use honor; reacts to changes of the honor
    /// stock property alone.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange_Honor(object sender, ResourcePropertyChangeEventArgs e)
    {
        if (e.ResourcePropertyName == HonorStockPropertyName)
        {
            RefreshCurrentHonorThreshold();
        }
    }

    /// <summary>
    /// Collection passes change stocks silently, so the threshold is refreshed once at the end of
    /// each pass instead.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded_Honor(object sender, EventArgs e)
    {
        RefreshCurrentHonorThreshold();
    }

    /// <summary>
    /// Unlocked recipe slots in unlock order; a slot's position in this list is the slot index that
    /// recipes and orders use. Serialized as RecipeSlots.
    /// </summary>
    private List<RecipeSlot> availableRecipeSlots = new List<RecipeSlot>();

    /// <summary>
    /// Scratch list reused by the collection and clamping passes to receive validated locations; it
    /// is cleared before each use.
    /// </summary>
    private List<SimulationObject> clampResourceLocationWorkingList = new List<SimulationObject>();

    /// <summary>
    /// Mining probes owned by this empire. The list is serialized, and its probes are disposed by
    /// DestroyMiningProbe, the lifetime pass or OnRelease.
    /// </summary>
    private List<MiningProbe> miningProbes = new List<MiningProbe>();

    /// <summary>
    /// Nothing is stored as attributes; all persistent state goes through SerializeElements.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    /// <summary>
    /// Serializes recipe slots, the buyout-unlocked flag and, from version 1 on, the mining probes.
    /// Restored recipes and probes are registered again in OnLoad and OnLoadGame.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        availableRecipeSlots = serializer.SerializeElement("RecipeSlots", availableRecipeSlots);
        // Persisting this flag keeps the buyout-unlocked notification from being raised again
        // after loading.
        privateIsBuyoutUnlocked = serializer.SerializeElement("BuyoutUnlocked", privateIsBuyoutUnlocked);
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1)
        {
            miningProbes = serializer.SerializeElement("MiningProbes", miningProbes);
        }
    }

    /// <summary>
    /// Validates an attack on mining probes and precomputes the loot. The fleet must exist and be a
    /// valid attack initiator. Every probe must exist, sit at the fleet's node, belong to another
    /// empire that may be attacked, and have no waiting turns left; any failing probe rejects the
    /// whole order. Each probe property's Net value times the gains multiplier is added to
    /// order.Gains when positive, so the processor only has to pay out.
    /// </summary>
    private bool AttackMiningProbesPreprocessor(OrderAttackMiningProbes order)
    {
        if (!gameEntityRepository.Target.TryGetValue<Fleet>(order.FleetGUID, out var fleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.FleetGUID);
            return false;
        }

        AttackFleetActionDefinition attackFleetActionDefinition = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference) as AttackFleetActionDefinition;
        Game.AssertNotNull(attackFleetActionDefinition);
        // The fleet's ability to start an attack is checked once, before any probe is examined.
        if (!attackFleetActionDefinition.IsInitiatorValid(fleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot attack.", empire, order.GetType(), fleet);
            return false;
        }

        float gainsMultiplier = empire.GetPropertyValue(SimulationProperties.Empire.MiningProbeDestructionGainsMultiplier);
        for (int i = 0; i < order.MiningProbeGUIDs.Length; i++)
        {
            if (!gameEntityRepository.Target.TryGetValue<MiningProbe>(order.MiningProbeGUIDs[i], out var attackedProbe))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.MiningProbeGUIDs[i]);
                return false;
            }

            // Fleet and probe must share the node position of the star system holding the probe's
            // planet.
            if (fleet.NodePosition != attackedProbe.Planet.StarSystemNode.NodePosition)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} and {3} are not on the same position.", empire, order.GetType(), fleet, attackedProbe);
                return false;
            }

            // An empire's own probes can never be attacked.
            if (attackedProbe.Empire == empire)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: cannot attack self.", empire, order.GetType());
                return false;
            }

            if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, attackedProbe.Empire, DiplomaticAbilityDefinition.Names.AttackOwnedFleets))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot attack {3}'s fleets.", empire, order.GetType(), empire, attackedProbe.Empire);
                return false;
            }

            // The diplomatic object this empire keeps for the probe's owner holds the number of
            // turns left before an attack is allowed.
            DepartmentOfForeignAffairs agency = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
            Gui.AssertNotNull(agency);
            SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(attackedProbe.Empire.Index);
            // A missing diplomatic object does not block the attack; only a positive wait count
            // does.
            if (diplomaticEmpireSimulationObject != null)
            {
                float turnsBeforeAttackIsAllowed = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed);
                if (turnsBeforeAttackIsAllowed > 0f)
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot attack {3}'s fleets because of Contextual diplomacy.", empire, order.GetType(), empire, attackedProbe.Empire);
                    return false;
                }
            }

            // A zero, negative or NaN multiplier skips the gain computation but still lets the
            // order pass.
            if (!(gainsMultiplier > 0f))
            {
                continue;
            }

            for (int j = 0; j < MiningProbe.Properties.Length; j++)
            {
                StaticString staticString = MiningProbe.Properties[j];
                StaticString propertyName = "Net" + staticString;
                // Example: a net value of 20 with a multiplier of 0.5 adds 10 to that resource;
                // two such probes add 20.
                float probeGain = attackedProbe.GetPropertyValue(propertyName) * gainsMultiplier;
                if (probeGain > 0f)
                {
                    order.Gains.TryGetValue(staticString, out var previousGain);
                    order.Gains[staticString] = previousGain + probeGain;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Applies the attack. For each probe, an EventProbeDestroyed is sent and the probe is
    /// destroyed through its owner's treasury, since that agency holds the probe list. Gains are
    /// paid to the attacker only after every probe was found; a missing probe ends the processor
    /// before any payout.
    /// </summary>
    private IEnumerator AttackMiningProbesProcessor(OrderAttackMiningProbes order)
    {
        IEventService service = Services.GetService<IEventService>();
        Game.AssertNotNull(service);
        for (int i = 0; i < order.MiningProbeGUIDs.Length; i++)
        {
            if (!gameEntityRepository.Target.TryGetValue<MiningProbe>(order.MiningProbeGUIDs[i], out var attackedProbe))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.MiningProbeGUIDs);
                yield break;
            }

            // The event names the probe's owner first and the attacker second.
            service.Notify(new EventProbeDestroyed(attackedProbe.Empire, empire, attackedProbe));
            DepartmentOfTheTreasury agency = attackedProbe.Empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(agency);
            agency.DestroyMiningProbe(attackedProbe);
        }

        // Positive transfers go through TryTransferResources, so each gain is capped at the free
        // space of the attacker's stock.
        foreach (KeyValuePair<StaticString, float> gain in order.Gains)
        {
            TryTransferResources(empire, gain.Key, gain.Value);
        }
    }

    /// <summary>
    /// Rejects a report without instructions; the bailiff pass posts one only when auctions
    /// produced some.
    /// </summary>
    private bool BailiffReportPreprocessor(OrderBailiffReport order)
    {
        if (order.Instructions == null || order.Instructions.Count == 0)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid instructions", empire, order.GetType());
            return false;
        }

        return true;
    }

    /// <summary>
    /// Only relays the auction instructions as an EventBailiffReport; the sales themselves were
    /// already posted during the bailiff pass.
    /// </summary>
    private IEnumerator BailiffReportProcessor(OrderBailiffReport order)
    {
        IEventService service = Services.GetService<IEventService>();
        Game.AssertNotNull(service);
        service.Notify(new EventBailiffReport(empire, order.Instructions));
        yield break;
    }

    /// <summary>
    /// Generates the recipe GUID here and stores it in the order, so the processor creates the
    /// recipe under the same GUID. The order is rejected unless a recipe built from its resources
    /// and slot is Valid.
    /// </summary>
    private bool CreateRecipePreprocessor(OrderCreateRecipe order)
    {
        order.RecipeGUID = gameEntityRepository.Target.GenerateGUID();
        if (!order.RecipeGUID.IsValid)
        {
            Game.LogError("The Recipe GUID generation failed!");
            return false;
        }

        Recipe recipe = BuildRecipe(order.RecipeGUID, order.Resources, order.SlotIndex);
        if (recipe == null || recipe.Validity != RecipeValidityState.Valid)
        {
            Game.LogWarning("The Recipe creation failed: the recipe is not valid!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rebuilds the recipe with the preprocessed GUID and checks validity again against the state
    /// at processing time. It then stores the recipe in its slot, registers it with the entity and
    /// constructible repositories and announces it. Any failure only logs a warning and stops.
    /// </summary>
    private IEnumerator CreateRecipeProcessor(OrderCreateRecipe order)
    {
        if (!order.RecipeGUID.IsValid)
        {
            Game.LogWarning("The Recipe GUID is not valid!");
            yield break;
        }

        Recipe recipe = BuildRecipe(order.RecipeGUID, order.Resources, order.SlotIndex);
        if (recipe == null || recipe.Validity != RecipeValidityState.Valid)
        {
            Game.LogWarning("The Recipe creation failed: the recipe is not valid!");
            yield break;
        }

        AddRecipe(recipe);
        RegisterRecipe(recipe);
        IEventService service = Services.GetService<IEventService>();
        if (service != null)
        {
            service.Notify(new EventRecipeCreated(base.Empire, recipe));
        }
    }

    /// <summary>
    /// Checks a resource transfer order. The target is the empire, unless ContextGUID names another
    /// entity, which must be a simulation object wrapper. Affordability is tested on a local copy
    /// of the amount: a negative amount must keep the stock at or above its minimum, while a
    /// positive one always passes because it is only clamped.
    /// </summary>
    private bool TransferResourcePreprocessor(OrderTransferResource order)
    {
        SimulationObjectWrapper simulationObjectWrapper = base.Empire;
        if (order.ContextGUID.IsValid)
        {
            if (!gameEntityRepository.Target.TryGetValue(order.ContextGUID, out var entity))
            {
                Game.LogWarning("[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.ContextGUID);
                return false;
            }

            simulationObjectWrapper = entity as SimulationObjectWrapper;
            if (simulationObjectWrapper == null)
            {
                Game.LogWarning("[{0}] {1} preprocessor failed: {2} is not a SimulationObjectWrapper", empire, order.GetType(), entity);
                return false;
            }
        }

        // Checked after the target is resolved; an empty name would make
        // IsTransferOfResourcePossible throw ArgumentNullException.
        if (StaticString.IsNullOrEmpty(order.ResourceName))
        {
            Game.LogWarning("[{0}] {1} preprocessor failed: The resource name is not valid.", empire, order.GetType());
            return false;
        }

        float amount = order.Amount;
        if (!IsTransferOfResourcePossible(simulationObjectWrapper, order.ResourceName, ref amount))
        {
            Game.LogWarning("[{0}] {1} preprocessor failed because the cost of {2:0.00} of '{3}' is not affordable.", empire, order.GetType(), order.Amount, order.ResourceName);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Performs the transfer on the same target as the preprocessor. TryTransferResources checks
    /// and clamps the amount again, so a positive amount can end smaller than order.Amount.
    /// </summary>
    private IEnumerator TransferResourceProcessor(OrderTransferResource order)
    {
        SimulationObjectWrapper simulationObjectWrapper = base.Empire;
        if (order.ContextGUID.IsValid)
        {
            if (!gameEntityRepository.Target.TryGetValue(order.ContextGUID, out var entity))
            {
                Game.LogError("[{0}] {1} processor failed: Could not retrieve entity #{2}", empire, order.GetType(), order.ContextGUID);
                yield break;
            }

            simulationObjectWrapper = entity as SimulationObjectWrapper;
            if (simulationObjectWrapper == null)
            {
                Game.LogError("[{0}] {1} processor failed: {2} is not a SimulationObjectWrapper", empire, order.GetType(), entity);
                yield break;
            }
        }

        if (StaticString.IsNullOrEmpty(order.ResourceName))
        {
            Game.LogError("[{0}] {1} processor failed: The resource name is not valid.", empire, order.GetType());
        }
        else if (!TryTransferResources(simulationObjectWrapper.SimulationObject, order.ResourceName, order.Amount))
        {
            Game.LogError("[{0}] {1} processor failed: Cannot transfer {2:0.00} '{3}' on {4}.", empire, order.GetType(), order.Amount, order.ResourceName, simulationObjectWrapper);
        }
    }

    /// <summary>
    /// Checks a recipe update. A new GUID is generated into the order, the old GUID must name a
    /// Recipe in the repository, the slot index must match that recipe, and at least one resource
    /// must be given. The candidate is then built while the old recipe is temporarily taken out of
    /// its slot, so neither the slot-taken test nor the already-exists test sees the recipe being
    /// replaced.
    /// </summary>
    private bool UpdateRecipePreprocessor(OrderUpdateRecipe order)
    {
        order.RecipeGUID = gameEntityRepository.Target.GenerateGUID();
        if (!order.RecipeGUID.IsValid)
        {
            Game.LogWarning("The Recipe GUID generation failed!");
            return false;
        }

        if (!gameEntityRepository.Target.TryGetValue(order.OldRecipeGUID, out var value))
        {
            Game.LogWarning("The Recipe to update is not in the repository");
            return false;
        }

        if (!(value is Recipe recipe))
        {
            Game.LogWarning("The GUID provided for the recipe to update does not correspond to a Recipe entity");
            return false;
        }

        if (!order.RecipeGUID.IsValid)
        {
            Game.LogWarning("The Recipe GUID generation failed!");
            return false;
        }

        if (order.SlotIndex != recipe.SlotIndex)
        {
            Game.LogWarning("Cannot update recipe, incorrect slot index !");
            return false;
        }

        // An empty or missing resource list rejects the order without a log entry.
        if (order.Resources == null || order.Resources.Count <= 0)
        {
            return false;
        }

        // Only a slot that currently holds the old recipe is emptied; otherwise the build sees the
        // slot as it is.
        RecipeSlot recipeSlot = (order.SlotIndex >= 0 && order.SlotIndex < availableRecipeSlots.Count && availableRecipeSlots[order.SlotIndex].Recipe == recipe) ? availableRecipeSlots[order.SlotIndex] : null;
        Recipe builtRecipe;
        if (recipeSlot != null)
        {
            recipeSlot.Recipe = null;
        }

        try
        {
            builtRecipe = BuildRecipe(order.RecipeGUID, order.Resources, order.SlotIndex);
        }
        finally
        {
            // The finally block puts the old recipe back even when BuildRecipe throws, so
            // validation never leaves the slot altered.
            if (recipeSlot != null)
            {
                recipeSlot.Recipe = recipe;
            }
        }

        if (builtRecipe == null || builtRecipe.Validity != RecipeValidityState.Valid)
        {
            Game.LogWarning("The Recipe creation failed: the recipe is not valid!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Replaces the old recipe through ReplaceRecipe and announces the new one with
    /// EventRecipeCreated. ReplaceRecipe returns null when the old recipe no longer occupies its
    /// slot or the new one is invalid.
    /// </summary>
    private IEnumerator UpdateRecipeProcessor(OrderUpdateRecipe order)
    {
        if (!order.RecipeGUID.IsValid)
        {
            Game.LogWarning("The Recipe GUID is not valid!");
            yield break;
        }

        if (!gameEntityRepository.Target.TryGetValue(order.OldRecipeGUID, out var value))
        {
            Game.LogWarning("The Recipe to update is not in the repository");
            yield break;
        }

        if (!(value is Recipe oldRecipe))
        {
            Game.LogWarning("The GUID provided for the recipe to update does not correspond to a Recipe entity");
            yield break;
        }

        Recipe recipe = ReplaceRecipe(oldRecipe, order.RecipeGUID, order.Resources);
        if (recipe == null)
        {
            Game.LogWarning("Failed to replace the recipe");
            yield break;
        }

        IEventService service = Services.GetService<IEventService>();
        if (service != null)
        {
            service.Notify(new EventRecipeCreated(base.Empire, recipe));
        }
    }

    /// <summary>
    /// Ingredient definitions keyed by resource name, filled from the database in OnInitialize and
    /// set to null in OnRelease; BuildRecipe ignores names missing from it.
    /// </summary>
    private Dictionary<StaticString, RecipeIngredientDefinition> availableIngredients;

    private ReadOnlyCollection<RecipeSlot> availableRecipeSlotsReadOnly;

    private IDatabase<RecipeIngredientDefinition> recipeIngredientDatabase;

    private IDatabase<RecipeSpecialEffectDefinition> recipeSpecialEffectDatabase;

    private IDatabase<RecipeSlotDefinition> recipeSlotDatabase;

    /// <summary>
    /// Raised with Add or Remove when a slot receives or loses a recipe.
    /// </summary>
    public event CollectionChangeEventHandler RecipeCollectionChange;

    /// <summary>
    /// Created once and cached; it wraps the live list, so slots unlocked later also appear through
    /// it.
    /// </summary>
    public ReadOnlyCollection<RecipeSlot> AvailableRecipeSlots
    {
        get
        {
            if (availableRecipeSlotsReadOnly == null)
            {
                availableRecipeSlotsReadOnly = availableRecipeSlots.AsReadOnly();
            }

            return availableRecipeSlotsReadOnly;
        }
    }

    /// <summary>
    /// Builds a recipe and grades it without changing any state. Resource names are mapped to
    /// ingredient definitions, special effects are attached when their needed ingredients match,
    /// and then validity is decided. The recipe is always returned, valid or not, so callers must
    /// check Validity.
    /// </summary>
    public Recipe BuildRecipe(GameEntityGUID guid, IEnumerable<StaticString> resourceNames, int slotIndex)
    {
        if (resourceNames == null)
        {
            throw new ArgumentNullException("resourceNames");
        }

        List<RecipeIngredientDefinition> ingredients = new List<RecipeIngredientDefinition>();
        foreach (StaticString resourceName in resourceNames)
        {
            RecipeIngredientDefinition value = null;
            // Names without an ingredient definition are dropped silently, so they lower the
            // ingredient count instead of invalidating the recipe directly.
            if (availableIngredients.TryGetValue(resourceName, out value))
            {
                ingredients.Add(value);
            }
        }

        // A visible effect is attached only if every ingredient it needs is in the recipe and it
        // needs exactly as many ingredients as the recipe has. An effect needing two ingredients
        // therefore never attaches to a three-ingredient recipe.
        List<RecipeSpecialEffectDefinition> specialEffects = new List<RecipeSpecialEffectDefinition>();
        foreach (RecipeSpecialEffectDefinition specialEffect in recipeSpecialEffectDatabase)
        {
            if (specialEffect.Hidden)
            {
                continue;
            }

            bool hasAllIngredients = true;
            int checkedIngredientCount = 0;
            RecipeIngredientDefinition[] neededIngredients = specialEffect.NeededIngredients;
            foreach (RecipeIngredientDefinition item in neededIngredients)
            {
                // The loop stops at the first needed ingredient that is not in the recipe, leaving
                // hasAllIngredients false.
                hasAllIngredients = ingredients.Contains(item);
                checkedIngredientCount++;
                if (!hasAllIngredients)
                {
                    break;
                }
            }

            // After a full match, checkedIngredientCount is the number of needed ingredients,
            // which must equal the recipe size.
            if (checkedIngredientCount != ingredients.Count)
            {
                hasAllIngredients = false;
            }

            if (hasAllIngredients)
            {
                specialEffects.Add(specialEffect);
            }
        }

        // Ingredient types are graded first. Luxuries are always allowed, strategic resources only
        // when the empire's CanUseStrategicForRecipe property is positive, and every other type is
        // invalid.
        RecipeValidityState recipeValidityState = RecipeValidityState.Valid;
        for (int k = 0; k < ingredients.Count; k++)
        {
            switch (ingredients[k].Resource.ResourceType)
            {
                case ResourceDefinition.Type.Luxury:
                    break;
                case ResourceDefinition.Type.Strategic:
                    if (base.Empire.GetPropertyValue(SimulationProperties.Empire.CanUseStrategicForRecipe) <= 0f)
                    {
                        recipeValidityState = RecipeValidityState.InvalidIngredients;
                    }

                    break;
                default:
                    recipeValidityState = RecipeValidityState.InvalidIngredients;
                    break;
            }
        }

        // The slot checks below overwrite the type verdict, so InvalidIngredients survives only
        // when the slot is free and the ingredient count equals the slot size. An out-of-range
        // slot index is reported as RecipeSlotTaken because IsRecipeSlotTaken returns true for it.
        int numberOfIngredients = GetNbIngredientsOfSlot(slotIndex);
        if (IsRecipeSlotTaken(slotIndex))
        {
            recipeValidityState = RecipeValidityState.RecipeSlotTaken;
        }
        else if (numberOfIngredients <= 0)
        {
            recipeValidityState = RecipeValidityState.NoIngredientSlots;
        }
        else if (ingredients.Count <= 0 || ingredients.Count > numberOfIngredients)
        {
            // Example: a slot of 3 given 4 ingredients is WrongNumberOfIngredients, and given 2 it
            // is IncompleteIngredients; an empty ingredient list is WrongNumberOfIngredients.
            recipeValidityState = RecipeValidityState.WrongNumberOfIngredients;
        }
        else if (ingredients.Count < numberOfIngredients)
        {
            recipeValidityState = RecipeValidityState.IncompleteIngredients;
        }
        else
        {
            // The same definition listed twice, for instance through a repeated resource name,
            // makes the recipe DuplicateIngredients.
            for (int l = 0; l < ingredients.Count && recipeValidityState == RecipeValidityState.Valid; l++)
            {
                RecipeIngredientDefinition ingredient = ingredients[l];
                for (int m = l + 1; m < ingredients.Count && recipeValidityState == RecipeValidityState.Valid; m++)
                {
                    RecipeIngredientDefinition otherIngredient = ingredients[m];
                    if (ingredient == otherIngredient)
                    {
                        recipeValidityState = RecipeValidityState.DuplicateIngredients;
                    }
                }
            }

            // A recipe with this ingredient set in any slot makes the new one AlreadyExists.
            // Callers replacing a recipe take the old one out first so it does not match itself.
            for (int n = 0; n < availableRecipeSlots.Count && recipeValidityState == RecipeValidityState.Valid; n++)
            {
                Recipe recipe = availableRecipeSlots[n].Recipe;
                if (recipe != null && recipe.HasTheseIngredients(ingredients))
                {
                    recipeValidityState = RecipeValidityState.AlreadyExists;
                    break;
                }
            }
        }

        Recipe result = new Recipe(base.Empire.Index, guid, ingredients.ToArray(), specialEffects.ToArray(), slotIndex, recipeValidityState);
        return result;
    }

    /// <summary>
    /// Ingredient capacity of a slot from its definition, or 0 when no definition exists for the
    /// index.
    /// </summary>
    public int GetNbIngredientsOfSlot(int slotIndex)
    {
        RecipeSlotDefinition recipeSlotDefinition = RecipeSlotDefinition.GetRecipeSlotDefinition(slotIndex);
        if (recipeSlotDefinition != null)
        {
            return recipeSlotDefinition.NumberOfIngredients;
        }

        return 0;
    }

    /// <summary>
    /// An index outside the unlocked slots counts as taken, so it can never receive a recipe.
    /// </summary>
    public bool IsRecipeSlotTaken(int slotIndex)
    {
        if (slotIndex >= 0 && slotIndex < availableRecipeSlots.Count)
        {
            return availableRecipeSlots[slotIndex].Recipe != null;
        }

        return true;
    }

    /// <summary>
    /// Returns null both for an empty slot and for an index outside the unlocked slots.
    /// </summary>
    public Recipe GetRecipeBySlotIndex(int slotIndex)
    {
        if (slotIndex >= 0 && slotIndex < availableRecipeSlots.Count)
        {
            return availableRecipeSlots[slotIndex].Recipe;
        }

        return null;
    }

    /// <summary>
    /// Swaps a recipe in place, but only while oldRecipe still occupies its own slot. The old
    /// recipe is removed from the slot and both repositories before the new one is built, so the
    /// build does not count it as occupying the slot or already existing. If the new recipe is
    /// invalid, the method returns null with the slot left empty and the old recipe unregistered;
    /// otherwise the new recipe is stored, registered and returned.
    /// </summary>
    public Recipe ReplaceRecipe(Recipe oldRecipe, GameEntityGUID newRecipeGUID, List<StaticString> resources)
    {
        if (oldRecipe.SlotIndex >= 0 && oldRecipe.SlotIndex < availableRecipeSlots.Count && availableRecipeSlots[oldRecipe.SlotIndex].Recipe == oldRecipe)
        {
            RemoveRecipe(oldRecipe);
            UnregisterRecipe(oldRecipe);
            int slotIndex = oldRecipe.SlotIndex;
            Recipe recipe = BuildRecipe(newRecipeGUID, resources, slotIndex);
            if (recipe == null || recipe.Validity != RecipeValidityState.Valid)
            {
                return null;
            }

            AddRecipe(recipe);
            RegisterRecipe(recipe);
            return recipe;
        }

        return null;
    }

    /// <summary>
    /// Returns null for a resource that no ingredient definition uses.
    /// </summary>
    public RecipeIngredientDefinition GetIngredientFromResourceName(StaticString resourceName)
    {
        if (availableIngredients.TryGetValue(resourceName, out var value))
        {
            return value;
        }

        return null;
    }

    /// <summary>
    /// Overwrites whatever the slot held without unregistering it; the callers here only add after
    /// the slot was found free or its recipe was removed.
    /// </summary>
    private void AddRecipe(Recipe recipe)
    {
        Game.AssertNotNull(recipe);
        Game.Assert(recipe.SlotIndex >= 0 && recipe.SlotIndex < availableRecipeSlots.Count);
        availableRecipeSlots[recipe.SlotIndex].Recipe = recipe;
        if (this.RecipeCollectionChange != null)
        {
            this.RecipeCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, recipe));
        }
    }

    /// <summary>
    /// Does nothing unless the recipe is the one stored in its slot, so removing a stale recipe
    /// keeps the current one and raises no event.
    /// </summary>
    private void RemoveRecipe(Recipe recipe)
    {
        Game.AssertNotNull(recipe);
        if (recipe.SlotIndex >= 0 && recipe.SlotIndex < availableRecipeSlots.Count && availableRecipeSlots[recipe.SlotIndex].Recipe == recipe)
        {
            availableRecipeSlots[recipe.SlotIndex].Recipe = null;
            if (this.RecipeCollectionChange != null)
            {
                this.RecipeCollectionChange(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, recipe));
            }
        }
    }

    /// <summary>
    /// A recipe is registered both as a game entity and as a constructible; UnregisterRecipe
    /// removes it from both.
    /// </summary>
    private void RegisterRecipe(Recipe recipe)
    {
        gameEntityRepository.Target.Register(recipe);
        constructibleRepository.Target.Register(recipe);
    }

    private void UnregisterRecipe(Recipe recipe)
    {
        gameEntityRepository.Target.Unregister(recipe);
        constructibleRepository.Target.Unregister(recipe);
    }

    /// <summary>
    /// Unlocks recipe slots in database order. Definitions already unlocked are skipped, and the
    /// loop stops at the first locked definition whose prerequisites fail, so a later slot is not
    /// checked until every earlier one is unlocked. A new slot is created with the definition's
    /// position in the database values, and OnLoad renumbers slots by their list position.
    /// </summary>
    private void UpdateRecipeSlotsUnlock()
    {
        RecipeSlotDefinition[] values = recipeSlotDatabase.GetValues();
        for (int i = 0; i < values.Length; i++)
        {
            RecipeSlotDefinition recipeSlotDefinition = values[i];
            if (IsRecipeSlotUnlocked(recipeSlotDefinition))
            {
                continue;
            }

            PrerequisiteContext prerequisiteContext = new PrerequisiteContext(base.Empire);
            prerequisiteContext.Register(InterpreterContext.ContextName, base.Empire.SimulationObject);
            if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, recipeSlotDefinition))
            {
                break;
            }

            availableRecipeSlots.Add(new RecipeSlot(recipeSlotDefinition, i));
        }
    }

    private bool IsRecipeSlotUnlocked(RecipeSlotDefinition definition)
    {
        for (int i = 0; i < availableRecipeSlots.Count; i++)
        {
            if (availableRecipeSlots[i].RecipeSlotDefinition == definition)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Dictionary.Add throws if two ingredient definitions name the same resource.
    /// </summary>
    private void RegisterRecipeIngredients()
    {
        availableIngredients = new Dictionary<StaticString, RecipeIngredientDefinition>();
        foreach (RecipeIngredientDefinition item in recipeIngredientDatabase)
        {
            availableIngredients.Add(item.Resource.Name, item);
        }
    }

    private void UnregisterRecipeIngredients()
    {
        if (availableIngredients != null)
        {
            availableIngredients.Clear();
            availableIngredients = null;
        }
    }

    /// <summary>
    /// The same shared context the static helpers lock; code that uses it directly shares its
    /// registered variables with them.
    /// </summary>
    public static InterpreterContext CostInterpreterContext
    {
        get
        {
            return interpreterContext;
        }
    }

    /// <summary>
    /// Returns 0 when no converter from the source resource to the target exists or when the
    /// converter defines no modifier.
    /// </summary>
    public static float ConvertCostsTo(StaticString to, StaticString from, float amount, ICostResolutionContext context)
    {
        float result = 0f;
        TryConvertCostTo(to, from, amount, context, out result);
        return result;
    }

    /// <summary>
    /// Looks up the converter definition of the source resource and takes its first ToConverter
    /// whose target matches. An interpreter modifier is evaluated in the shared context with
    /// StockLocation and Input = amount registered; otherwise a flat modifier multiplies the
    /// amount, for example 2 * 30 = 60. Returns false, with result 0, when there is no definition,
    /// no matching target or neither modifier.
    /// </summary>
    public static bool TryConvertCostTo(StaticString to, StaticString from, float amount, ICostResolutionContext context, out float result)
    {
        result = 0f;
        ResourceConverterDefinition value;
        ResourceConverterDefinition.ToConverter converter = null;
        IDatabase<ResourceConverterDefinition> database = Databases.GetDatabase<ResourceConverterDefinition>(true);
        Game.AssertNotNull(database);
        if (database.TryGetValue(from, out value) && value.ToConverters != null)
        {
            for (int i = 0; i < value.ToConverters.Length; i++)
            {
                if (value.ToConverters[i].To == to)
                {
                    converter = value.ToConverters[i];
                    break;
                }
            }

            if (converter != null)
            {
                if (converter.InterpreterModifier != null)
                {
                    lock (interpreterContext)
                    {
                        interpreterContext.Register("StockLocation", context.StockLocationSimulationObject);
                        interpreterContext.Register("Input", amount);
                        result = converter.InterpreterModifier.GetValue(interpreterContext);
                    }
                }
                else if (converter.Modifier != null)
                {
                    result = converter.Modifier.Value * amount;
                }
                else
                {
                    return false;
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same lookup as the overload above, but an interpreter modifier is evaluated in the caller's
    /// context as given, without locking and without registering the amount, so the amount only
    /// matters for a flat modifier.
    /// </summary>
    public static bool TryConvertCostTo(StaticString to, StaticString from, float amount, InterpreterContext interpreterContext, out float result)
    {
        result = 0f;
        IDatabase<ResourceConverterDefinition> database = Databases.GetDatabase<ResourceConverterDefinition>(true);
        Game.AssertNotNull(database);
        if (!database.TryGetValue(from, out var value))
        {
            return false;
        }

        if (value.ToConverters == null)
        {
            return false;
        }

        ResourceConverterDefinition.ToConverter converter = null;
        for (int i = 0; i < value.ToConverters.Length; i++)
        {
            if (value.ToConverters[i].To == to)
            {
                converter = value.ToConverters[i];
                break;
            }
        }

        if (converter == null)
        {
            return false;
        }

        if (converter.InterpreterModifier != null)
        {
            result = converter.InterpreterModifier.GetValue(interpreterContext);
        }
        else if (converter.Modifier != null)
        {
            result = converter.Modifier.Value * amount;
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Game-scope test that builds a one-ingredient recipe for slot 0 of the active player's empire
    /// and posts a create order when it is valid, failing with the validity name otherwise.
    /// </summary>
    [UnitTestMethod("Game/Recipes", TestMethodAttribute.Scope.Game)]
    public static void UnitTest_CreateRecipe()
    {
        IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
        Cyrotor.Unity.Game.Empire empire = service.ActivePlayerController.Empire;
        List<StaticString> ingredientNames = new List<StaticString>();
        ingredientNames.Add("Luxury1");
        Recipe recipe = empire.GetAgency<DepartmentOfTheTreasury>().BuildRecipe(GameEntityGUID.Zero, ingredientNames, 0);
        if (recipe != null && recipe.Validity == RecipeValidityState.Valid)
        {
            OrderCreateRecipe order = new OrderCreateRecipe(empire.Index, recipe);
            service.ActivePlayerController.PostOrder(order);
        }
        else
        {
            Assert.Fail(recipe != null ? recipe.Validity.ToString() : string.Empty);
        }
    }

    /// <summary>
    /// Game-scope test that builds a one-ingredient recipe for slot 0 and posts an update of the
    /// recipe in that slot. RecipeSlotTaken is accepted because the update targets the recipe
    /// already held by the slot.
    /// </summary>
    [UnitTestMethod("Game/Recipes", TestMethodAttribute.Scope.Game)]
    public static void UnitTest_UpdateRecipe()
    {
        IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
        Cyrotor.Unity.Game.Empire empire = service.ActivePlayerController.Empire;
        List<StaticString> ingredientNames = new List<StaticString>();
        ingredientNames.Add("Luxury1");
        DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
        int slotIndex = 0;
        Recipe recipeBySlotIndex = agency.GetRecipeBySlotIndex(slotIndex);
        Recipe recipe = agency.BuildRecipe(GameEntityGUID.Zero, ingredientNames, slotIndex);
        if (recipe != null && (recipe.Validity == RecipeValidityState.Valid || recipe.Validity == RecipeValidityState.RecipeSlotTaken))
        {
            OrderUpdateRecipe order = new OrderUpdateRecipe(empire.Index, recipeBySlotIndex.GUID, recipe);
            service.ActivePlayerController.PostOrder(order);
        }
        else
        {
            Assert.Fail(string.Empty);
        }
    }

    /// <summary>
    /// Raised by OnResourcePropertyChange for non-silent changes, carrying the resource, the stock
    /// property, the location and the change amount.
    /// </summary>
    public event EventHandler<ResourcePropertyChangeEventArgs> ResourcePropertyChange;

    /// <summary>
    /// Raised once per location after CollectResource adds the net income, with that income as the
    /// amount.
    /// </summary>
    public event EventHandler<ResourcePropertyChangeEventArgs> ResourceCollected;

    /// <summary>
    /// Raised after each of the two collection passes; the honor threshold refresh listens to it.
    /// </summary>
    public event EventHandler ResourceCollectionPassEnded;

    /// <summary>
    /// True only when the property rounds to exactly 1: 0.6 counts as unlocked, while 0 or 2 do
    /// not.
    /// </summary>
    public bool IsBuyoutUnlocked
    {
        get
        {
            return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.BuyoutActivated)) == 1;
        }
    }

    public bool IsEmpirePointBuyoutUnlocked
    {
        get
        {
            return Mathf.RoundToInt(empire.GetPropertyValue(SimulationProperties.Empire.EmpirePointBuyoutActivated)) == 1;
        }
    }

    public bool CanUseStrategicForRecipe
    {
        get
        {
            return base.Empire.GetPropertyValue(SimulationProperties.Empire.CanUseStrategicForRecipe) > 0f;
        }
    }

    /// <summary>
    /// Cached wrapper over the live probe list, so it reflects later additions and removals.
    /// </summary>
    public ReadOnlyCollection<MiningProbe> MiningProbes
    {
        get
        {
            return readonlyMiningProbes ?? (readonlyMiningProbes = miningProbes.AsReadOnly());
        }
    }

    /// <summary>
    /// Evaluates the influence conversion cost of a colonized star system for this empire. Empire,
    /// ColonizedStarSystem and the system's current conversion progress toward this empire are
    /// registered before evaluation. An exception is logged and yields 0.
    /// </summary>
    public float CalculateInfluenceConversionCost(ColonizedStarSystem colonizedStarSystem)
    {
        RetrieveInfluenceConversionFormulasTokensIFN();
        lock (interpreterContext)
        {
            // Clearing drops every variable that earlier evaluations left in the shared context.
            interpreterContext.Clear();
            interpreterContext.Register("Empire", empire.SimulationObject);
            interpreterContext.Register("ColonizedStarSystem", colonizedStarSystem.SimulationObject);
            float influenceConversionProgress = colonizedStarSystem.GetInfluenceConversionProgress(empire);
            interpreterContext.Register("ConversionProgress", influenceConversionProgress);
            try
            {
                return (float)Interpreter.Execute(influenceConversionCostFormulaTokens, interpreterContext);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }
        }

        return 0f;
    }

    /// <summary>
    /// Checks whether a construction can be bought out with resourceName and reports the cost.
    /// Checks run in order, and the first failure adds one failure flag and returns false: the
    /// required buyout unlock, the no-buyout tag, an earlier buyout, a pending cancellation, a
    /// frozen system, a zero cost and finally affordability at the empire's own simulation object.
    /// buyoutCost is set once the cost is computed, even when the empire cannot pay it.
    /// </summary>
    public bool CanBuyout(Construction construction, StaticString resourceName, ColonizedStarSystem colonizedStarSystem, out float buyoutCost, List<FailureInfo> failureInfos = null, bool constructionIsTechnology = false)
    {
        buyoutCost = 0f;
        if (resourceName == Resources.EmpireEmpirePoint && !IsEmpirePointBuyoutUnlocked)
        {
            FailureInfo.Add(FailureFlags.BuyoutIncompatibleAffinity, failureInfos);
            return false;
        }

        if (resourceName == Resources.EmpireMoney && !IsBuyoutUnlocked)
        {
            FailureInfo.Add(FailureFlags.BuyoutTechnologyNotUnlocked, failureInfos);
            return false;
        }

        // A no-buyout construction that also has a SystemTurnBased cost is reported as turn-based
        // rather than as forbidden.
        if (construction.ConstructibleElement.Tags != null && construction.ConstructibleElement.Tags.Contains(ConstructibleTags.TagNoBuyout))
        {
            bool isTurnBased = false;
            for (int i = 0; i < construction.ConstructibleElement.Costs.Length; i++)
            {
                if (construction.ConstructibleElement.Costs[i].ResourceName == "SystemTurnBased")
                {
                    isTurnBased = true;
                    break;
                }
            }

            if (isTurnBased)
            {
                FailureInfo.Add(FailureFlags.ConstructionIsTurnBased, failureInfos);
            }
            else
            {
                FailureInfo.Add(FailureFlags.BuyoutForbiddenOnThisConstruction, failureInfos);
            }

            return false;
        }

        if (construction.IsAlreadyBoughtOut)
        {
            FailureInfo.Add(FailureFlags.ConstructionAlreadyBoughtOut, failureInfos);
            return false;
        }

        if (construction.WillBeCancelled())
        {
            FailureInfo.Add(FailureFlags.ConstructionWillBeCancelled, failureInfos);
            return false;
        }

        // A null system, as passed for technologies, skips the frozen-system check.
        if (colonizedStarSystem != null && colonizedStarSystem.Node.IsLocked)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
            return false;
        }

        buyoutCost = GetBuyoutCostWithBonus(construction.ConstructionContext, construction, resourceName);
        // A zero cost, which GetBuyoutCostWithBonus also returns when conversion fails, is
        // reported as already bought out.
        if (buyoutCost == 0f)
        {
            FailureInfo.Add(FailureFlags.ConstructionAlreadyBoughtOut, failureInfos);
            return false;
        }

        float amount = -buyoutCost;
        if (!IsTransferOfResourcePossible(construction.ConstructionContext.Empire.SimulationObject, resourceName, ref amount))
        {
            // The failure carries the missing cost as an instant cost. Only money and empire-point
            // buyouts of ordinary constructions, and empire-point buyouts of technologies, get a
            // specific flag; any other combination is added with StaticString.Empty.
            ICost cost = new ConstructionCost(resourceName, 0f - amount, instant: true, instantOnCompletion: false);
            StaticString failureFlag = StaticString.Empty;
            if (!constructionIsTechnology)
            {
                if (resourceName == Resources.EmpireMoney)
                {
                    failureFlag = FailureFlags.CannotAffordBuyout;
                }
                else if (resourceName == Resources.EmpireEmpirePoint)
                {
                    failureFlag = FailureFlags.CannotAffordEmpirePointBuyout;
                }
            }
            else if (resourceName == Resources.EmpireEmpirePoint)
            {
                failureFlag = FailureFlags.CannotAffordTechnologyEmpirePointBuyout;
            }

            FailureInfo.Add(failureFlag, cost, empire, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks whether this empire can convert another empire's colonized system with resourceName.
    /// A frozen or unconvertible system, a mothership empire facing no movable population, a
    /// non-positive influence cost or an unaffordable cost each add a failure flag.
    /// </summary>
    public bool CanBuyout(ColonizedStarSystem colonizedStarSystem, StaticString resourceName, out float buyoutCost, List<FailureInfo> failureInfos = null)
    {
        buyoutCost = 0f;
        // An empire's own system, and further below an empire whose CanConvertSystem property is
        // under 1, are refused without adding a failure flag.
        if (colonizedStarSystem.Empire.Index == empire.Index)
        {
            return false;
        }

        if (colonizedStarSystem.Node.IsLocked)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
            return false;
        }

        if (!colonizedStarSystem.CanBeConverted)
        {
            FailureInfo.Add(FailureFlags.CannotConvertSystem, failureInfos);
            return false;
        }

        if (empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.CanConvertSystem) < 1f)
        {
            return false;
        }

        if (empire.HasMotherships && colonizedStarSystem.MovablePopulationCount <= 0)
        {
            FailureInfo.Add(FailureFlags.NoValidPopulationOnSystem, failureInfos);
            return false;
        }

        buyoutCost = CalculateInfluenceConversionCost(colonizedStarSystem);
        if (buyoutCost <= 0f)
        {
            FailureInfo.Add(FailureFlags.BuyoutSystemImpossible, failureInfos);
            return false;
        }

        float amount = -buyoutCost;
        if (!IsTransferOfResourcePossible(empire.SimulationObject, resourceName, ref amount))
        {
            ICost cost = new ConstructionCost(resourceName, buyoutCost, instant: true, instantOnCompletion: false);
            FailureInfo.Add(FailureFlags.CannotAfford, cost, empire, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Technology buyout: no star system is checked, and the technology flag changes which
    /// affordability failure is reported.
    /// </summary>
    public bool CanBuyoutTechnology(Construction technology, StaticString resourceName, out float buyoutCost, List<FailureInfo> failureInfos = null)
    {
        return CanBuyout(technology, resourceName, null, out buyoutCost, failureInfos, constructionIsTechnology: true);
    }

    /// <summary>
    /// Lazily yields every object that the resource's location paths validate for this empire, one
    /// definition after another; an unknown resource logs a warning and yields nothing.
    /// </summary>
    public IEnumerable<SimulationObject> FindResourceLocations(StaticString resourceName)
    {
        if (!resourceDatabase.TryGetValue(resourceName, out var resourceDefinition))
        {
            Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
            yield break;
        }

        for (int locationPathIndex = 0; locationPathIndex < resourceDefinition.ResourceLocationDefinitions.Length; locationPathIndex++)
        {
            ResourceLocationDefinition locationDefinition = resourceDefinition.ResourceLocationDefinitions[locationPathIndex];
            SimulationObject[] locations = locationDefinition.LocationPath.GetValidatedObjects(base.Empire);
            // Paths that validate nothing are skipped without a log entry.
            if (locations == null || locations.Length == 0)
            {
                continue;
            }

            for (int i = 0; i < locations.Length; i++)
            {
                yield return locations[i];
            }
        }
    }

    public ResourceDefinition.Type GetResourceType(StaticString resourceName)
    {
        resourceDatabase.TryGetValue(resourceName, out var value);
        return value.ResourceType;
    }

    public ResourceDefinition GetResource(StaticString resourceName)
    {
        resourceDatabase.TryGetValue(resourceName, out var result);
        return result;
    }

    /// <summary>
    /// Resolves where the resource is stored for the reference location and returns that location
    /// definition's net property name. Null arguments throw; a missing resource or location returns
    /// false and logs unless silent.
    /// </summary>
    public bool TryGetNetResourceName(SimulationObject referenceLocation, StaticString resourceName, out StaticString name, bool silent = false)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        name = StaticString.Empty;
        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            if (!silent)
            {
                Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
            }

            return false;
        }

        if (!TryToFindResourceLocation(referenceLocation, value, out var _, out var resourceLocationDefinition))
        {
            if (!silent)
            {
                Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
            }

            return false;
        }

        name = resourceLocationDefinition.NetResourcePropertyName;
        return true;
    }

    /// <summary>
    /// Current net income per turn of the resource at the location resolved from referenceLocation,
    /// read from the net property.
    /// </summary>
    public bool TryGetNetResourceValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        value = 0f;
        SimulationProperty resourceProperty = GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Net);
        if (resourceProperty == null)
        {
            if (!silent)
            {
                Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation);
            }

            return false;
        }

        value = resourceProperty.Value;
        return true;
    }

    /// <summary>
    /// Free room for the resource, computed as maximum minus stock, for example 100 - 70 = 30.
    /// Fails only when the stock property is missing.
    /// </summary>
    public bool TryGetResourceAvailableSpaceValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        value = 0f;
        SimulationProperty stockProperty = GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Stock);
        SimulationProperty maximumProperty = GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Maximum);
        if (stockProperty == null)
        {
            if (!silent)
            {
                Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation.Name);
            }

            return false;
        }

        if (maximumProperty == null)
        {
            // A location without a maximum property has unlimited room.
            value = float.PositiveInfinity;
        }
        else
        {
            value = maximumProperty.Value - stockProperty.Value;
        }

        return true;
    }

    /// <summary>
    /// Current stock of the resource at the location resolved from referenceLocation.
    /// </summary>
    public bool TryGetResourceStockValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        value = 0f;
        SimulationProperty resourceProperty = GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Stock);
        if (resourceProperty == null)
        {
            if (!silent)
            {
                Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation.Name);
            }

            return false;
        }

        value = resourceProperty.Value;
        return true;
    }

    /// <summary>
    /// Reads stock and net after a single location resolution. Logs and returns false when the
    /// resource, its location or either property is missing, with both outputs left at 0.
    /// </summary>
    public bool TryGetResourceStockAndNet(SimulationObject referenceLocation, StaticString resourceName, out float stock, out float net)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        stock = 0f;
        net = 0f;
        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            Diagnostics.LogError("Can't find resource '{0}' in resource database.", resourceName);
            return false;
        }

        if (!TryToFindResourceLocation(referenceLocation, value, out var location, out var resourceLocationDefinition))
        {
            Diagnostics.LogError("Can't find resource location '{0}' (reference location: {1}).", resourceName, referenceLocation.Name);
            return false;
        }

        SimulationProperty stockProperty = GetResourceProperty(location, value, resourceLocationDefinition, ResourceDefinition.ResourceProperty.Stock);
        if (stockProperty == null)
        {
            return false;
        }

        SimulationProperty netProperty = GetResourceProperty(location, value, resourceLocationDefinition, ResourceDefinition.ResourceProperty.Net);
        if (netProperty == null)
        {
            return false;
        }

        stock = stockProperty.Value;
        net = netProperty.Value;
        return true;
    }

    /// <summary>
    /// Projected stock after one collection, stock plus net, for example 40 + 5 = 45; no minimum or
    /// maximum clamp is applied. On failure it logs and returns 0.
    /// </summary>
    public float GetResourceStockNextTurn(SimulationObject referenceLocation, StaticString resourceName)
    {
        if (!TryGetResourceStockAndNet(referenceLocation, resourceName, out var stock, out var net))
        {
            Game.LogError("Could not find resource '{0}' in '{1}'", resourceName, referenceLocation);
            return 0f;
        }

        return stock + net;
    }

    public bool TryGetResourceMaximumValue(SimulationObject referenceLocation, StaticString resourceName, out float value, bool silent = false)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        value = 0f;
        SimulationProperty resourceProperty = GetResourceProperty(referenceLocation, resourceName, ResourceDefinition.ResourceProperty.Maximum);
        if (resourceProperty == null)
        {
            if (!silent)
            {
                Game.LogError("Can't find resource stock of '{0}' in {1}.", resourceName, referenceLocation);
            }

            return false;
        }

        value = resourceProperty.Value;
        return true;
    }

    /// <summary>
    /// Resolves the location holding the resource and transfers through TransferResources, which
    /// rejects a withdrawal below the minimum and clamps a deposit to the free space.
    /// </summary>
    public bool TryTransferResources(SimulationObject referenceLocation, StaticString resourceName, float amount)
    {
        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
            return false;
        }

        if (!TryToFindResourceLocation(referenceLocation, value, out var location, out var resourceLocationDefinition))
        {
            Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
            return false;
        }

        return TransferResources(location, value, resourceLocationDefinition, amount);
    }

    /// <summary>
    /// Adds the amount to the resolved stock without the minimum, maximum or sealed-property
    /// checks, and without refreshing the location or raising change events. The property's current
    /// value plus the amount is written back as its base value.
    /// </summary>
    public bool TryTransferResourcesUnclamped(SimulationObject referenceLocation, StaticString resourceName, float amount)
    {
        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
            return false;
        }

        if (!TryToFindResourceLocation(referenceLocation, value, out var location, out var resourceLocationDefinition))
        {
            Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
            return false;
        }

        if (!location.ContainsProperty(resourceLocationDefinition.ResourceStockPropertyName))
        {
            Diagnostics.LogWarning("Can't find resource stock property '{0}' on {1}.", resourceName, location);
            return false;
        }

        float resourceStock = location.GetPropertyValue(resourceLocationDefinition.ResourceStockPropertyName);
        resourceStock += amount;
        location.SetPropertyBaseValue(resourceLocationDefinition.ResourceStockPropertyName, resourceStock);
        return true;
    }

    /// <summary>
    /// Finds the object and location definition that store the resource for referenceLocation.
    /// Definitions are tried in order, and the first whose path accepts referenceLocation itself
    /// wins at once. Otherwise, the first definition whose path resolves some other object is
    /// remembered, and that object is returned at the end. Both outputs are null, and the result
    /// false, when no definition resolves anything.
    /// </summary>
    public bool TryToFindResourceLocation(SimulationObject referenceLocation, ResourceDefinition resourceDefinition, out SimulationObject location, out ResourceLocationDefinition resourceLocationDefinition)
    {
        location = null;
        resourceLocationDefinition = null;
        SimulationObject foundLocation = null;
        ResourceLocationDefinition foundLocationDefinition = null;
        for (int i = 0; i < resourceDefinition.ResourceLocationDefinitions.Length; i++)
        {
            ResourceLocationDefinition candidateDefinition = resourceDefinition.ResourceLocationDefinitions[i];
            if (foundLocation != null)
            {
                // Once a candidate is remembered, later definitions are only tested for accepting
                // referenceLocation itself.
                if (candidateDefinition.LocationPath.IsDestinationValid(base.Empire, referenceLocation))
                {
                    location = referenceLocation;
                    resourceLocationDefinition = candidateDefinition;
                    return true;
                }

                continue;
            }

            SimulationObject foundObject = null;
            if (candidateDefinition.LocationPath.IsDestinationValid(base.Empire, referenceLocation, ref foundObject))
            {
                location = referenceLocation;
                resourceLocationDefinition = candidateDefinition;
                return true;
            }

            if (foundObject != null)
            {
                foundLocation = foundObject;
                foundLocationDefinition = candidateDefinition;
            }
        }

        if (foundLocation != null)
        {
            location = foundLocation;
            resourceLocationDefinition = foundLocationDefinition;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Null arguments throw; a missing resource or location logs a warning and returns false.
    /// Otherwise the check runs at the resolved location and, for a positive amount, clamps amount
    /// in place to the room left there.
    /// </summary>
    public bool IsTransferOfResourcePossible(SimulationObject referenceLocation, StaticString resourceName, ref float amount)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName, referenceLocation.Name);
            return false;
        }

        SimulationObject location = null;
        ResourceLocationDefinition resourceLocationDefinition;
        if (!TryToFindResourceLocation(referenceLocation, value, out location, out resourceLocationDefinition))
        {
            Diagnostics.LogWarning("Can't find resource location for resource '{0}' with base location at '{1}'.", resourceName, referenceLocation.Name);
            return false;
        }

        return IsTransferOfResourcePossible(location, value, resourceLocationDefinition, ref amount);
    }

    /// <summary>
    /// True only when the resource is stored directly on referenceLocation rather than on another
    /// object its location paths lead to.
    /// </summary>
    public bool HasResource(SimulationObject referenceLocation, StaticString resourceName)
    {
        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            Diagnostics.LogWarning("Can't find resource '{0}' in resource database.", resourceName);
            return false;
        }

        if (!TryToFindResourceLocation(referenceLocation, value, out var location, out var resourceLocationDefinition))
        {
            Diagnostics.LogWarning("Can't find resource location '{0}'.", resourceName);
            return false;
        }

        // The comparison is by reference, so a resource resolved to any other object returns
        // false.
        return location == referenceLocation;
    }

    /// <summary>
    /// A luxury counts as unlocked when the empire's LuxuryUnlockLevel is at least the luxury's
    /// level, so a level-2 luxury is unlocked at level 2. Unknown or non-luxury resources log an
    /// error and return false.
    /// </summary>
    public bool IsLuxuryUnlocked(StaticString resourceName)
    {
        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            Diagnostics.LogError("Can't find resource named '{0}'.", resourceName);
            return false;
        }

        if (!(value is LuxuryResourceDefinition luxuryResourceDefinition))
        {
            Diagnostics.LogError("resource named '{0}' is not a luxury.", resourceName);
            return false;
        }

        return empire.SimulationObject.GetPropertyValue(SimulationProperties.Empire.LuxuryUnlockLevel) >= (float)luxuryResourceDefinition.Level;
    }

    /// <summary>
    /// Clamps the base stock of every non-gameplay resource that can be stored on this one location
    /// between its minimum and maximum properties, treating a missing bound as unbounded, and
    /// reports each change.
    /// </summary>
    public void ClampResourceStocks(SimulationObject location)
    {
        if (resourceDefinitions == null)
        {
            return;
        }

        location.Refresh();
        for (int i = resourceDefinitions.Length, j = 0; j < i; j++)
        {
            ResourceDefinition resourceDefinition = resourceDefinitions[j];
            if (resourceDefinition.ResourceType == ResourceDefinition.Type.Gameplay)
            {
                continue;
            }

            for (int k = 0; k < resourceDefinition.ResourceLocationDefinitions.Length; k++)
            {
                ResourceLocationDefinition resourceLocationDefinition = resourceDefinition.ResourceLocationDefinitions[k];
                clampResourceLocationWorkingList.Clear();
                // Definitions whose path does not accept this location are skipped, so only
                // resources that can be stored on it are clamped.
                if (!resourceLocationDefinition.LocationPath.IsDestinationValid(base.Empire, location))
                {
                    continue;
                }

                float propertyBaseValue = location.GetPropertyBaseValue(resourceLocationDefinition.ResourceStockPropertyName);
                SimulationProperty minimumProperty = location.GetProperty(resourceLocationDefinition.MinimumResourceStockPropertyName);
                SimulationProperty maximumProperty = location.GetProperty(resourceLocationDefinition.MaximumResourceStockPropertyName);
                float min = ((minimumProperty != null) ? minimumProperty.Value : float.NegativeInfinity);
                float maximumStock = ((maximumProperty != null) ? maximumProperty.Value : float.PositiveInfinity);
                float clampedStock = Mathf.Clamp(propertyBaseValue, min, maximumStock);
                location.SetPropertyBaseValue(resourceLocationDefinition.ResourceStockPropertyName, clampedStock);
                location.Refresh();
                // The reported change is the clamped value minus the original base value, so a
                // base of 120 clamped to a maximum of 100 reports -20.
                OnResourcePropertyChange(resourceDefinition, resourceLocationDefinition.ResourceStockPropertyName, location, 0f - propertyBaseValue + clampedStock);
            }
        }
    }

    /// <summary>
    /// Creates a probe and wires it in: the probe is added to the list, loaded, attached to the
    /// empire as a child, the empire is refreshed, and the probe is registered as a game entity.
    /// </summary>
    public MiningProbe CreateMiningProbe(GameEntityGUID probeGuid, Planet planet, int lifetime, float depositValueMultiplier, float planetStatsMultiplier, float depletionPerTurn)
    {
        MiningProbe miningProbe = new MiningProbe(probeGuid, empire, planet, lifetime, depositValueMultiplier, planetStatsMultiplier, depletionPerTurn);
        miningProbes.Add(miningProbe);
        miningProbe.Load(empire);
        empire.AddChild(miningProbe);
        empire.Refresh();
        gameEntityRepository.Target.Register(miningProbe);
        return miningProbe;
    }

    /// <summary>
    /// Reverses CreateMiningProbe: unregisters the probe, removes it from the list, disposes it and
    /// refreshes the empire. AttackMiningProbesProcessor calls it on the owner's agency.
    /// </summary>
    public void DestroyMiningProbe(MiningProbe miningProbe)
    {
        gameEntityRepository.Target.Unregister(miningProbe);
        miningProbes.Remove(miningProbe);
        miningProbe.Dispose();
        empire.Refresh();
    }

    /// <summary>
    /// A deposit can be exploited when the empire's Allow&lt;depositName&gt; property is above
    /// float.Epsilon; otherwise a MustHaveTechnology failure naming Technology&lt;depositName&gt;
    /// is added.
    /// </summary>
    public static bool CanExploitResourceDeposit(StaticString depositName, ResourceDepositDefinition.ResourceRarity depositRarity, Empire empire, List<FailureInfo> failureInfos)
    {
        string text = $"Allow{depositName}";
        StaticString propertyName = text;
        // Any value above float.Epsilon grants access, so a property of 1 does and a property of 0
        // does not.
        if (empire.GetPropertyValue(propertyName) > float.Epsilon)
        {
            return true;
        }

        text = $"Technology{depositName}";
        FailureInfo.Add(FailureFlags.MustHaveTechnology, text, failureInfos);
        return false;
    }

    /// <summary>
    /// Refuses outpost buyout in a system whose state descriptor marks it as exploited. It also
    /// refuses a system influenced by another empire when this empire's diplomatic relation with
    /// that empire has BlockOutpostBuyout. A system influenced by no one, or by this empire, passes
    /// the influence check.
    /// </summary>
    public static bool CanBuyoutOutpostInStarSystem(StarSystemNode starSystem, Empire empire)
    {
        if (starSystem.SimulationObject != null && starSystem.SimulationObject.GetDescriptorNameFromType(StarSystemNode.StarSystemStateDescriptorType) == StarSystemNode.StarSystemStateExploitedDescriptorName)
        {
            return false;
        }

        ColonizedStarSystem systemWhichInfluences = starSystem.SystemWhichInfluences;
        if (systemWhichInfluences != null)
        {
            Empire influencingEmpire = systemWhichInfluences.Empire;
            if (influencingEmpire.Index != empire.Index)
            {
                DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
                if (agency != null)
                {
                    DiplomaticRelation diplomaticRelation = agency.GetDiplomaticRelation(influencingEmpire);
                    if (diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.BlockOutpostBuyout))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Resource definitions looked up by name by every stock query and transfer; assigned in
    /// OnInitialize and set to null in OnRelease.
    /// </summary>
    private IDatabase<ResourceDefinition> resourceDatabase;

    /// <summary>
    /// Service references taken in OnInitialize and set to null in OnRelease; the end-turn and
    /// event services are also used to register and remove callbacks.
    /// </summary>
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

    private Cyrotor.WeakReference<IConstructibleRepositoryService> constructibleRepository;

    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

    private Cyrotor.WeakReference<IEndTurnService> endTurnService;

    private Cyrotor.WeakReference<IEventService> eventService;

    private DepartmentOfScience departmentOfScience;

    /// <summary>
    /// Set once the buyout unlock has been announced; serialized so the announcement is not
    /// repeated.
    /// </summary>
    private bool privateIsBuyoutUnlocked;

    /// <summary>
    /// Order awaited by the bailiff pass; BailiffSaleDone sets currentTicket to null, which lets
    /// GameServerState_ComputeBailiff continue.
    /// </summary>
    private Ticket currentTicket;

    /// <summary>
    /// Sales completed in the current auction, incremented by BailiffSaleDone and reset before each
    /// auction.
    /// </summary>
    private int bailiffSaleCount;

    /// <summary>
    /// Snapshot of all resource definitions taken in OnInitialize; the collection and clamping
    /// passes do nothing while it is null.
    /// </summary>
    private ResourceDefinition[] resourceDefinitions;

    /// <summary>
    /// Tokens of the influence conversion formula, loaded per agency on first use. They stay null
    /// if loading failed, so the next call tries again.
    /// </summary>
    private object[] influenceConversionCostFormulaTokens;

    private ReadOnlyCollection<MiningProbe> readonlyMiningProbes;

    /// <summary>
    /// Initialization order matters: the databases are fetched before RegisterRecipeIngredients
    /// reads the ingredient database, and services are resolved before callbacks are attached to
    /// them. The science agency may be absent, in which case buyout announcements and slot unlocks
    /// get no technology trigger. The turn passes are registered last.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        resourceDatabase = Databases.GetDatabase<ResourceDefinition>(true);
        recipeIngredientDatabase = Databases.GetDatabase<RecipeIngredientDefinition>(true);
        recipeSpecialEffectDatabase = Databases.GetDatabase<RecipeSpecialEffectDefinition>(true);
        recipeSlotDatabase = Databases.GetDatabase<RecipeSlotDefinition>(true);
        RegisterRecipeIngredients();
        resourceDefinitions = resourceDatabase.GetValues();
        gameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
        Game.Assert(gameEntityRepository != null && gameEntityRepository.IsAlive);
        eventService = Services.GetServiceWeakRef<IEventService>();
        eventService.Target.EventRaised += EventService_EventRaised;
        constructibleRepository = Services.GetServiceWeakRef<IConstructibleRepositoryService>();
        Game.Assert(constructibleRepository != null && constructibleRepository.IsAlive);
        playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(playerControllerRepository != null && playerControllerRepository.IsAlive);
        endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
        Game.Assert(endTurnService != null && endTurnService.IsAlive);
        endTurnService.Target.RegisterValidator(EndTurnValidator);
        departmentOfScience = empire.GetAgency<DepartmentOfScience>();
        if (departmentOfScience != null)
        {
            departmentOfScience.TechnologyUnlocked += DepartmentOfScience_TechnologyUnlocked;
        }

        // Passes registered per phase: stock clamping at turn begin, bailiff auctions on the
        // server, probe refresh before collection, then collection, and finally late collection
        // and probe lifetime at turn end. The trailing strings name other passes, such as
        // CollectLateResources registered just above, that each registration refers to.
        base.Empire.RegisterPass("GameClientState_Turn_Begin", "ClampResourceStocks", GameClientState_Turn_Begin_ClampResourceStocks, "TransferExcessManpower");
        base.Empire.RegisterPass("GameServerState_Bailiff", "ExecuteBailiff", GameServerState_ComputeBailiff);
        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "RefreshMiningProbes", GameClientState_Turn_End_RefreshMiningProbes);
        base.Empire.RegisterPass("GameClientState_Turn_ResourcesCollection", "CollectResources", GameClientState_Turn_End_CollectResources);
        base.Empire.RegisterPass("GameClientState_Turn_End", "CollectLateResources", GameClientState_Turn_End_CollectLateResources, "UpgradeImprovements", "CancelUnavailableResearches", "UpdatePlanetReserves", "RefreshManpowerRefill", "NotifyReadyJuggernauts");
        base.Empire.RegisterPass("GameClientState_Turn_End", "ManageMiningProbes", GameClientState_Turn_End_ManageMiningProbes, "CollectLateResources");
    }

    /// <summary>
    /// Detaches every subscription, validator and service reference taken in OnInitialize and
    /// OnLoad, and disposes owned probes and recipe slots. It also clears the static interpreter
    /// context, which is shared with every other empire's agency and with the static cost helpers.
    /// </summary>
    protected override void OnRelease()
    {
        base.OnRelease();
        if (departmentOfScience != null)
        {
            departmentOfScience.TechnologyUnlocked -= DepartmentOfScience_TechnologyUnlocked;
        }

        if (empire.CanUseHonor)
        {
            ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange_Honor;
            ResourceCollectionPassEnded -= DepartmentOfTheTreasury_ResourceCollectionPassEnded_Honor;
        }

        gameEntityRepository = null;
        constructibleRepository = null;
        playerControllerRepository = null;
        if (endTurnService != null && endTurnService.IsAlive)
        {
            endTurnService.Target.UnregisterValidator(EndTurnValidator);
        }

        endTurnService = null;
        if (eventService != null && eventService.IsAlive)
        {
            eventService.Target.EventRaised -= EventService_EventRaised;
        }

        eventService = null;
        if (miningProbes != null)
        {
            for (int i = 0; i < miningProbes.Count; i++)
            {
                miningProbes[i].Dispose();
            }

            miningProbes.Clear();
        }

        resourceDatabase = null;
        recipeIngredientDatabase = null;
        recipeSpecialEffectDatabase = null;
        recipeSlotDatabase = null;
        if (availableRecipeSlots != null)
        {
            for (int j = 0; j < availableRecipeSlots.Count; j++)
            {
                availableRecipeSlots[j].Dispose();
            }

            availableRecipeSlots.Clear();
        }

        UnregisterRecipeIngredients();
        if (interpreterContext != null)
        {
            interpreterContext.Clear();
        }
    }

    /// <summary>
    /// Runs after deserialization. Honor thresholds and their listeners are set up only for empires
    /// that can use honor, each slot's Index is reset to its list position and its recipe is
    /// registered again, and slots whose prerequisites are now met are unlocked.
    /// </summary>
    protected override IEnumerator OnLoad()
    {
        yield return base.OnLoad();
        if (empire.CanUseHonor)
        {
            InitializeHonorThresholds();
            ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange_Honor;
            ResourceCollectionPassEnded += DepartmentOfTheTreasury_ResourceCollectionPassEnded_Honor;
        }

        for (int i = 0; i < availableRecipeSlots.Count; i++)
        {
            RecipeSlot recipeSlot = availableRecipeSlots[i];
            recipeSlot.Index = i;
            if (recipeSlot.Recipe != null)
            {
                RegisterRecipe(recipeSlot.Recipe);
            }
        }

        UpdateRecipeSlotsUnlock();
    }

    /// <summary>
    /// Reattaches deserialized probes the way CreateMiningProbe does, except that they are already
    /// in the list.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        for (int i = 0; i < miningProbes.Count; i++)
        {
            MiningProbe miningProbe = miningProbes[i];
            miningProbe.Load(empire);
            empire.AddChild(miningProbe);
            empire.Refresh();
            gameEntityRepository.Target.Register(miningProbe);
        }
    }

    /// <summary>
    /// Resolves the storage location of the resource, then reads the requested property there. An
    /// unknown resource logs an error and returns null; an unresolved location returns null
    /// silently, and the Try methods above then log their own error.
    /// </summary>
    private SimulationProperty GetResourceProperty(SimulationObject referenceLocation, StaticString resourceName, ResourceDefinition.ResourceProperty property)
    {
        if (referenceLocation == null)
        {
            throw new ArgumentNullException("referenceLocation");
        }

        if (StaticString.IsNullOrEmpty(resourceName))
        {
            throw new ArgumentNullException("resourceName");
        }

        if (!resourceDatabase.TryGetValue(resourceName, out var value))
        {
            Game.LogError("Can't find resource '{0}' in resource database.", resourceName);
            return null;
        }

        if (!TryToFindResourceLocation(referenceLocation, value, out var location, out var resourceLocationDefinition))
        {
            return null;
        }

        return GetResourceProperty(location, value, resourceLocationDefinition, property);
    }

    /// <summary>
    /// Maps the requested kind to the matching property name of the location definition; any kind
    /// not listed yields null.
    /// </summary>
    private SimulationProperty GetResourceProperty(SimulationObject location, ResourceDefinition resourceDefinition, ResourceLocationDefinition resourceLocationDefinition, ResourceDefinition.ResourceProperty property)
    {
        SimulationProperty result = null;
        switch (property)
        {
            case ResourceDefinition.ResourceProperty.Accumulator:
                result = location.GetProperty(resourceLocationDefinition.AccumulatorPropertyName);
                break;
            case ResourceDefinition.ResourceProperty.Count:
                result = location.GetProperty(resourceLocationDefinition.ResourceCountPropertyName);
                break;
            case ResourceDefinition.ResourceProperty.Maximum:
                result = location.GetProperty(resourceLocationDefinition.MaximumResourceStockPropertyName);
                break;
            case ResourceDefinition.ResourceProperty.Minimum:
                result = location.GetProperty(resourceLocationDefinition.MinimumResourceStockPropertyName);
                break;
            case ResourceDefinition.ResourceProperty.Net:
                result = location.GetProperty(resourceLocationDefinition.NetResourcePropertyName);
                break;
            case ResourceDefinition.ResourceProperty.Stock:
                result = location.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
                break;
        }

        return result;
    }

    /// <summary>
    /// Loads and tokenizes the influence conversion formula once per agency; an exception is logged
    /// and the tokens stay null.
    /// </summary>
    private void RetrieveInfluenceConversionFormulasTokensIFN()
    {
        if (influenceConversionCostFormulaTokens == null)
        {
            try
            {
                string value = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<string>(DepartmentOfTheInterior.InfluenceConversionCostFormulaRegistryKey);
                influenceConversionCostFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
            catch (Exception exception)
            {
                Game.LogException(exception);
            }
        }
    }

    /// <summary>
    /// Checks and clamps the amount, then writes the current value plus the amount as the stock's
    /// new base value, refreshes and raises the change. Example: a stock of 90 with a maximum of
    /// 100 turns a deposit of 25 into 10, leaving 100 and reporting 10. A withdrawal that would go
    /// below the minimum changes nothing and returns false.
    /// </summary>
    private bool TransferResources(SimulationObject location, ResourceDefinition resourceDefinition, ResourceLocationDefinition resourceLocationDefinition, float amount)
    {
        if (!IsTransferOfResourcePossible(location, resourceDefinition, resourceLocationDefinition, ref amount))
        {
            return false;
        }

        SimulationProperty property = location.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
        if (property == null)
        {
            Diagnostics.LogWarning("Property '{0}' does not exist in the simulation object '{1}'.", resourceLocationDefinition.ResourceStockPropertyName, location.Name);
            return false;
        }

        // Only sealed stock properties accept transfers; others are rejected with a warning.
        if (!property.PropertyDescriptor.IsSealed)
        {
            Diagnostics.LogWarning("The property '{0}' must be a sealed property.", resourceLocationDefinition.ResourceStockPropertyName);
            return false;
        }

        location.SetPropertyBaseValue(resourceLocationDefinition.ResourceStockPropertyName, property.Value + amount);
        location.Refresh();
        OnResourcePropertyChange(resourceDefinition, resourceLocationDefinition.ResourceStockPropertyName, location, amount);
        return true;
    }

    /// <summary>
    /// Adds one turn of net income to every location the resource's paths validate. The stock's
    /// base value becomes stock plus net with no clamping, which the turn-begin pass applies later,
    /// and a positive net is also added to the accumulator when one is named. Example: a stock of
    /// 40 and a net of 7 give 47 and add 7 to the accumulator. The change is raised silently, so
    /// conditional descriptors still update but ResourcePropertyChange is skipped, and
    /// ResourceCollected is raised instead.
    /// </summary>
    private void CollectResource(ResourceDefinition resourceDefinition)
    {
        for (int i = 0; i < resourceDefinition.ResourceLocationDefinitions.Length; i++)
        {
            ResourceLocationDefinition resourceLocationDefinition = resourceDefinition.ResourceLocationDefinitions[i];
            clampResourceLocationWorkingList.Clear();
            resourceLocationDefinition.LocationPath.FillValidatedObjects(base.Empire, clampResourceLocationWorkingList);
            for (int j = 0; j < clampResourceLocationWorkingList.Count; j++)
            {
                SimulationObject simulationObject = clampResourceLocationWorkingList[j];
                simulationObject.Refresh();
                SimulationProperty netProperty = simulationObject.GetProperty(resourceLocationDefinition.NetResourcePropertyName);
                if (netProperty == null)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Agency, "Property '{0}' does not exist in the simulation object '{1}'.", resourceLocationDefinition.NetResourcePropertyName, simulationObject.Name);
                    continue;
                }

                SimulationProperty stockProperty = simulationObject.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
                if (stockProperty == null)
                {
                    Diagnostics.LogWarning(Diagnostics.Flags.Agency, "Property '{0}' does not exist in the simulation object '{1}'.", resourceLocationDefinition.ResourceStockPropertyName, simulationObject.Name);
                    continue;
                }

                float resourceStock = stockProperty.Value + netProperty.Value;
                simulationObject.SetPropertyBaseValue(resourceLocationDefinition.ResourceStockPropertyName, resourceStock);
                if (!StaticString.IsNullOrEmpty(resourceLocationDefinition.AccumulatorPropertyName) && netProperty.Value > 0f)
                {
                    SimulationProperty accumulatorProperty = simulationObject.GetProperty(resourceLocationDefinition.AccumulatorPropertyName);
                    if (accumulatorProperty != null)
                    {
                        // An accumulator that is not sealed only triggers a warning and is still
                        // updated.
                        if (!accumulatorProperty.PropertyDescriptor.IsSealed)
                        {
                            Diagnostics.LogWarning("The property '{0}' must be a sealed property.", accumulatorProperty.Name);
                        }

                        simulationObject.SetPropertyBaseValue(resourceLocationDefinition.AccumulatorPropertyName, accumulatorProperty.Value + netProperty.Value);
                    }
                }

                simulationObject.Refresh();
                OnResourcePropertyChange(resourceDefinition, resourceLocationDefinition.ResourceStockPropertyName, simulationObject, netProperty.Value, silent: true);
                if (this.ResourceCollected != null)
                {
                    this.ResourceCollected(this, new ResourcePropertyChangeEventArgs(resourceDefinition, resourceLocationDefinition.ResourceStockPropertyName, simulationObject, netProperty.Value));
                }
            }
        }
    }

    /// <summary>
    /// Blocks ending the turn for the active local empire unless the end is forced. It does so
    /// while any bailiff property is negative and either no sale check is required or something can
    /// be sold, and then raises EventBailiffImminent listing the affected resources. Other empires
    /// and forced ends always pass.
    /// </summary>
    private bool EndTurnValidator(bool force)
    {
        if (playerControllerRepository.Target.ActivePlayerController.Empire == base.Empire && !force)
        {
            BailiffDefinition[] bailiffDefinitions = empire.Faction.BailiffDefinitions;
            if (bailiffDefinitions == null)
            {
                return true;
            }

            List<StaticString> bailiffResourceNames = new List<StaticString>();
            for (int i = 0; i < bailiffDefinitions.Length; i++)
            {
                BailiffDefinition bailiffDefinition = bailiffDefinitions[i];
                // A bailiff that requires a sale check must also find something to sell before it
                // blocks the turn.
                if (empire.GetPropertyValue(bailiffDefinition.PropertyName) < 0f && (!bailiffDefinition.CheckIfAnythingToSell || bailiffDefinition.HasAnythingToSell(empire)))
                {
                    bailiffResourceNames.Add(bailiffDefinition.ResourceName);
                }
            }

            if (bailiffResourceNames.Count > 0)
            {
                eventService.Target.Notify(new EventBailiffImminent(base.Empire, bailiffResourceNames));
                return false;
            }
        }

        return true;
    }

    private void NotifyBuyoutUnlocked()
    {
        IEventService service = Services.GetService<IEventService>();
        Game.AssertNotNull(service);
        service.Notify(new EventGameplayUnlockedBuyout(base.Empire));
    }

    /// <summary>
    /// Lets every probe process its end of turn, then refreshes the empire once for all of them;
    /// registered in the pre-collection phase.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_RefreshMiningProbes(string context, string name)
    {
        for (int i = 0; i < MiningProbes.Count; i++)
        {
            MiningProbes[i].EndTurn();
        }

        base.Empire.Refresh();
        yield break;
    }

    /// <summary>
    /// Collects every resource except gameplay, late-collect and development types, then raises
    /// ResourceCollectionPassEnded.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_CollectResources(string context, string name)
    {
        if (resourceDefinitions == null)
        {
            yield break;
        }

        for (int i = resourceDefinitions.Length, j = 0; j < i; j++)
        {
            ResourceDefinition resourceDefinition = resourceDefinitions[j];
            if (resourceDefinition.ResourceType == ResourceDefinition.Type.Gameplay || resourceDefinition.ResourceType == ResourceDefinition.Type.LateCollect || resourceDefinition.ResourceType == ResourceDefinition.Type.Development)
            {
                continue;
            }

            CollectResource(resourceDefinition);
        }

        if (this.ResourceCollectionPassEnded != null)
        {
            this.ResourceCollectionPassEnded(this, new EventArgs());
        }
    }

    /// <summary>
    /// Collects only late-collect resources in the turn-end phase and raises the same pass-ended
    /// event.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_CollectLateResources(string context, string name)
    {
        if (resourceDefinitions == null)
        {
            yield break;
        }

        for (int i = resourceDefinitions.Length, j = 0; j < i; j++)
        {
            ResourceDefinition resourceDefinition = resourceDefinitions[j];
            if (resourceDefinition.ResourceType == ResourceDefinition.Type.LateCollect)
            {
                CollectResource(resourceDefinition);
            }
        }

        if (this.ResourceCollectionPassEnded != null)
        {
            this.ResourceCollectionPassEnded(this, new EventArgs());
        }
    }

    /// <summary>
    /// Ages every probe by one turn and retires those whose remaining lifetime reaches 0, so a
    /// probe with 1 turn left is removed this turn. Iterating backwards keeps indices valid while
    /// probes are removed. A retired probe raises the local action ended event at its star system,
    /// then is unregistered, removed from the list and disposed.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_ManageMiningProbes(string context, string name)
    {
        for (int probeIndex = miningProbes.Count - 1; probeIndex >= 0; probeIndex--)
        {
            MiningProbe miningProbe = miningProbes[probeIndex];
            miningProbe.RemainingLifetime--;
            if (miningProbe.RemainingLifetime <= 0)
            {
                IEventService service = Services.GetService<IEventService>();
                EventJuggernautLocalActionEnded gameEvent = new EventJuggernautLocalActionEnded(base.Empire, miningProbe.Planet.StarSystemNode, LaunchMiningProbeFleetAction.ActionDefinitionReference);
                service.Notify(gameEvent);
                gameEntityRepository.Target.Unregister(miningProbe);
                miningProbes.Remove(miningProbe);
                miningProbe.Dispose();
                empire.Refresh();
            }
        }

        yield break;
    }

    /// <summary>
    /// At turn begin, clamps every stored stock of every non-gameplay resource, at each location
    /// its paths validate, into the range given by its minimum and maximum properties, treating a
    /// missing bound as unbounded. It writes the clamped current value as the base value and raises
    /// a change for each location.
    /// </summary>
    private IEnumerator GameClientState_Turn_Begin_ClampResourceStocks(string context, string name)
    {
        if (resourceDefinitions == null)
        {
            yield break;
        }

        for (int i = resourceDefinitions.Length, j = 0; j < i; j++)
        {
            ResourceDefinition resourceDefinition = resourceDefinitions[j];
            if (resourceDefinition.ResourceType == ResourceDefinition.Type.Gameplay)
            {
                continue;
            }

            for (int k = 0; k < resourceDefinition.ResourceLocationDefinitions.Length; k++)
            {
                ResourceLocationDefinition resourceLocationDefinition = resourceDefinition.ResourceLocationDefinitions[k];
                clampResourceLocationWorkingList.Clear();
                resourceLocationDefinition.LocationPath.FillValidatedObjects(base.Empire, clampResourceLocationWorkingList);
                for (int l = 0; l < clampResourceLocationWorkingList.Count; l++)
                {
                    SimulationObject simulationObject = clampResourceLocationWorkingList[l];
                    simulationObject.Refresh();
                    SimulationProperty stockProperty = simulationObject.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
                    if (stockProperty == null)
                    {
                        Diagnostics.LogWarning("Property '{0}' does not exist in the simulation object '{1}'.", resourceLocationDefinition.ResourceStockPropertyName, simulationObject.Name);
                        continue;
                    }

                    SimulationProperty minimumProperty = simulationObject.GetProperty(resourceLocationDefinition.MinimumResourceStockPropertyName);
                    SimulationProperty maximumProperty = simulationObject.GetProperty(resourceLocationDefinition.MaximumResourceStockPropertyName);
                    float min = ((minimumProperty != null) ? minimumProperty.Value : float.NegativeInfinity);
                    float maximumStock = ((maximumProperty != null) ? maximumProperty.Value : float.PositiveInfinity);
                    float clampedStock = Mathf.Clamp(stockProperty.Value, min, maximumStock);
                    simulationObject.SetPropertyBaseValue(resourceLocationDefinition.ResourceStockPropertyName, clampedStock);
                    simulationObject.Refresh();
                    OnResourcePropertyChange(resourceDefinition, resourceLocationDefinition.ResourceStockPropertyName, simulationObject, 0f - stockProperty.Value + clampedStock);
                }
            }
        }
    }

    /// <summary>
    /// Runs the faction's bailiffs on the server while their property is negative. Passes run in
    /// order; each auction gathers and sorts items and posts sale orders one at a time, waiting for
    /// the sale callback, refreshing the empire and stopping once the property reaches 0. All
    /// auction instructions produced are finally sent as one report order.
    /// </summary>
    private IEnumerator GameServerState_ComputeBailiff(string context, string name)
    {
        BailiffDefinition[] bailiffs = empire.Faction.BailiffDefinitions;
        if (bailiffs == null)
        {
            yield break;
        }

        List<AuctionInstruction> instructions = new List<AuctionInstruction>();
        PlayerController serverController = empire.PlayerControllers.Server;
        for (int bailiffIndex = 0; bailiffIndex < bailiffs.Length; bailiffIndex++)
        {
            BailiffDefinition bailiff = bailiffs[bailiffIndex];
            StaticString propertyPropertyName = bailiff.PropertyName;
            // A bailiff whose property is already 0 or above is finished before any pass runs.
            bool bailiffFinished = empire.GetPropertyValue(propertyPropertyName) >= 0f;

            for (int passIndex = 0; passIndex < bailiff.Passes.Length && !bailiffFinished; passIndex++)
            {
                BailiffPass pass = bailiff.Passes[passIndex];
                int failedAuctions = 0;
                int auctionIndex = 0;
                while (auctionIndex < pass.Auctions.Length && !bailiffFinished)
                {
                    IBailiffAuction auction = pass.Auctions[auctionIndex];
                    auction.GatherAuctionItems(empire);
                    auction.SortAuctionItems();
                    bailiffSaleCount = 0;
                    // The count starts at 0 and the loop runs while it is at most
                    // MaximumNumberOfSales, so a maximum of 2 allows up to three sales per
                    // auction.
                    while (bailiffSaleCount <= auction.MaximumNumberOfSales)
                    {
                        Cyrotor.Unity.Game.Orders.Order order = auction.SellNext(empire, ref instructions);
                        // An auction with nothing left to sell counts as failed for this round.
                        if (order == null)
                        {
                            failedAuctions++;
                            break;
                        }

                        serverController.PostOrder(order, out currentTicket, BailiffSaleDone);
                        // Yields one frame at a time until BailiffSaleDone clears currentTicket,
                        // so only one sale order is in flight.
                        while (currentTicket != null)
                        {
                            yield return null;
                        }

                        empire.Refresh();
                        // The property is read after the refresh so the sale's effect is included;
                        // reaching 0 ends this bailiff's passes and auctions.
                        bailiffFinished |= empire.GetPropertyValue(propertyPropertyName) >= 0f;
                        if (bailiffFinished)
                        {
                            break;
                        }
                    }

                    auctionIndex++;
                    // A looping pass restarts from its first auction while at least one auction of
                    // the round did not run out of items. With 3 auctions and 3 failures it stops;
                    // with 1 failure it runs again.
                    if (pass.Loop && auctionIndex == pass.Auctions.Length && failedAuctions < auctionIndex)
                    {
                        failedAuctions = 0;
                        auctionIndex = 0;
                    }
                }
            }
        }

        // BailiffReportPreprocessor rejects an empty report, so a report is posted only when
        // instructions exist.
        if (instructions.Count > 0)
        {
            Order bailiffReportOrder = new OrderBailiffReport(empire.Index, instructions);
            serverController.PostOrder(bailiffReportOrder);
        }
    }

    /// <summary>
    /// A withdrawal is possible when the stock minus it stays at or above the minimum: a stock of
    /// 50 with a minimum of 0 allows -50 but not -60. A deposit is always possible and is clamped
    /// in place to between 0 and the room below the maximum. With a maximum of 100, a stock of 90
    /// turns 25 into 10, and a stock already above the maximum turns any deposit into 0. Missing
    /// bounds are unbounded.
    /// </summary>
    private bool IsTransferOfResourcePossible(SimulationObject referenceLocation, ResourceDefinition resourceDefinition, ResourceLocationDefinition resourceLocationDefinition, ref float amount)
    {
        SimulationProperty stockProperty = referenceLocation.GetProperty(resourceLocationDefinition.ResourceStockPropertyName);
        if (stockProperty == null)
        {
            Diagnostics.LogWarning("Property '{0}' does not exist in the simulation object '{1}'.", resourceLocationDefinition.ResourceStockPropertyName, referenceLocation.Name);
            return false;
        }

        SimulationProperty minimumProperty = referenceLocation.GetProperty(resourceLocationDefinition.MinimumResourceStockPropertyName);
        SimulationProperty maximumProperty = referenceLocation.GetProperty(resourceLocationDefinition.MaximumResourceStockPropertyName);
        float minimumStock = ((minimumProperty != null) ? minimumProperty.Value : float.NegativeInfinity);
        float maximumStock = ((maximumProperty != null) ? maximumProperty.Value : float.PositiveInfinity);
        if (amount < 0f)
        {
            return stockProperty.Value + amount >= minimumStock;
        }

        amount = Math.Max(0f, Math.Min(amount, maximumStock - stockProperty.Value));
        return true;
    }

    /// <summary>
    /// Reacts to a stock change at a location. It re-evaluates conditional descriptors and raises
    /// ResourcePropertyChange unless silent. It also records a new lowest honor stock after an
    /// honor loss, and announces a luxury or strategic resource whose stock at the location now
    /// equals the amount just added.
    /// </summary>
    private void OnResourcePropertyChange(ResourceDefinition resourceDefinition, StaticString resourcePropertyName, SimulationObject location, float amount, bool silent = false)
    {
        if (resourceDefinition.ConditionalDescriptorsGroups != null)
        {
            List<SimulationDescriptor> descriptorsToAdd = new List<SimulationDescriptor>();
            // Every referenced descriptor is removed first and re-added only after all groups are
            // processed. A descriptor listed under several definitions therefore ends up present
            // if any of its entries passes both its own prerequisites and its group's.
            for (int i = 0; i < resourceDefinition.ConditionalDescriptorsGroups.Length; i++)
            {
                ResourceDefinition.ResourceConditionalDescriptorGroup resourceConditionalDescriptorGroup = resourceDefinition.ConditionalDescriptorsGroups[i];
                // A group without prerequisites counts as passing.
                bool groupPrerequisitesValid = resourceConditionalDescriptorGroup.Prerequisites == null || Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(location, resourceConditionalDescriptorGroup);
                for (int j = 0; j < resourceConditionalDescriptorGroup.ConditionalDescriptors.Length; j++)
                {
                    ResourceDefinition.ResourceConditionalDescriptorDefinition resourceConditionalDescriptorDefinition = resourceConditionalDescriptorGroup.ConditionalDescriptors[j];
                    bool descriptorPrerequisitesValid = groupPrerequisitesValid && Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(location, resourceConditionalDescriptorDefinition);
                    IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
                    for (int k = 0; k < resourceConditionalDescriptorDefinition.XmlSerializableSimulationDescriptorReferences.Length; k++)
                    {
                        SimulationDescriptorReference descriptorReference = resourceConditionalDescriptorDefinition.XmlSerializableSimulationDescriptorReferences[k];
                        // A descriptor missing from the database is logged and skipped; the others
                        // still update.
                        if (database.TryGetValue(descriptorReference, out var value))
                        {
                            location.RemoveDescriptor(value);
                            if (descriptorPrerequisitesValid)
                            {
                                descriptorsToAdd.Add(value);
                            }
                        }
                        else
                        {
                            Game.LogError("The descriptor '{0}' cannot be found in the database", descriptorReference);
                        }
                    }
                }
            }

            for (int l = 0; l < descriptorsToAdd.Count; l++)
            {
                location.AddDescriptor(descriptorsToAdd[l]);
            }

            location.Refresh();
        }

        if (this.ResourcePropertyChange != null && !silent)
        {
            this.ResourcePropertyChange(this, new ResourcePropertyChangeEventArgs(resourceDefinition, resourcePropertyName, location, amount));
        }

        // Only honor losses can lower the stock, so the lowest-stock record is checked only then.
        if (amount < 0f && resourceDefinition.Name == Resources.EmpireHonor)
        {
            // LowestEmpireHonorStock is only ever lowered here, so it keeps the lowest honor stock
            // reached.
            float honorStock = empire.GetPropertyValue(SimulationProperties.Empire.EmpireHonorStock);
            float lowestHonorStock = empire.GetPropertyValue(SimulationProperties.Empire.LowestEmpireHonorStock);
            if (honorStock < lowestHonorStock)
            {
                empire.SetPropertyBaseValue(SimulationProperties.Empire.LowestEmpireHonorStock, honorStock);
                empire.Refresh(silent: true);
            }
        }

        // A stock equal to the amount just added means the location held none before; for example,
        // 0 plus 3 collected gives 3. The acquisition event fires then, also for silent collection
        // changes.
        if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury || resourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
        {
            float locationStock = location.GetPropertyValue(resourcePropertyName);
            if (locationStock > float.Epsilon && locationStock == amount)
            {
                IEventService service = Services.GetService<IEventService>();
                Game.AssertNotNull(service);
                if (resourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
                {
                    service.Notify(new EventLuxuryResourceAcquired(empire, resourceDefinition.Name));
                }
                else
                {
                    service.Notify(new EventStrategicResourceAcquired(empire, resourceDefinition.Name));
                }
            }
        }
    }

    /// <summary>
    /// After each unlocked technology, announces buyout once, when the empire's buyout property
    /// first reads as unlocked, and unlocks any recipe slots whose prerequisites are now met.
    /// </summary>
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement technology)
    {
        // IsBuyoutUnlocked reads the live property while the private flag remembers the
        // announcement, so the event fires only once.
        if (IsBuyoutUnlocked && !privateIsBuyoutUnlocked)
        {
            privateIsBuyoutUnlocked = true;
            NotifyBuyoutUnlocked();
        }

        UpdateRecipeSlotsUnlock();
    }

    /// <summary>
    /// Completion callback of a bailiff sale order: counts the sale and clears currentTicket so the
    /// waiting bailiff coroutine continues.
    /// </summary>
    private void BailiffSaleDone(object sender, TicketRaisedEventArgs e)
    {
        bailiffSaleCount++;
        currentTicket = null;
    }
}
