/*
 * Definition for tradable resources, with a StartingQuantity formula beside the inherited
 * BasePrice formula. GetStartingQuantity and GetResourceBaseValue both lock the shared interpreter
 * context and fill it through BindInterpreterContext with market, subcategory and galaxy-wide
 * figures for the resource. They then execute their formula tokens and return 0 when execution
 * throws. Definitions are found under the name "TradableResource" followed by the resource name.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;


public class TradableResourceDefinition : TradableDefinition
{
    #region Fields

    protected object[] startingQuantityFormulaTokens;

    private string startingQuantityFormula;

    #endregion

    #region Properties

    [XmlElement("StartingQuantity")]
    public string StartingQuantityFormula
    {
        get
        {
            return this.startingQuantityFormula;
        }
        protected set
        {
            this.startingQuantityFormula = value;
            // Tokenized once on assignment, like the BasePrice formula.
            this.startingQuantityFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
    }

    #endregion

    #region Methods

    public static TradableResourceDefinition GetTradableDefinition(StaticString resourceName)
    {
        var database = Databases.GetDatabase<TradableDefinition>();
        Diagnostics.Assert(database != null);

        string definitionName = string.Format("TradableResource{0}", resourceName);
        TradableDefinition definition;
        if (database.TryGetValue(definitionName, out definition) == false)
        {
            return default(TradableResourceDefinition);
        }
        
        // Null when the name is missing or the entry is not a resource definition.
        return definition as TradableResourceDefinition;
    }

    public int GetStartingQuantity(StaticString resourceName)
    {
        lock (InterpreterContext)
        {
            this.BindInterpreterContext(resourceName);

            try
            {
                // The formula result is rounded to the nearest whole unit; for example, 12.6
                // becomes 13.
                return UnityEngine.Mathf.RoundToInt((float)Interpreter.Execute(this.startingQuantityFormulaTokens, InterpreterContext));
            }
            catch (Exception ex)
            {
                Diagnostics.LogException(ex);
                return 0;
            }
        }
    }

    public override float GetTradableBaseValue(object parameter)
    {
        // Works with a StaticString or string parameter through ToString; a null parameter throws
        // NullReferenceException here, before any lock is taken.
        var resourceName = (StaticString)parameter.ToString();
        return this.GetResourceBaseValue(resourceName);
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // This runs after the base check, so a definition missing both formulas logs two errors.
        if (string.IsNullOrEmpty(this.StartingQuantityFormula))
        {
            Diagnostics.LogError("{0} {1} has no StartingQuantity", this.GetType(), this.Name);
        }
    }

    private float GetResourceBaseValue(StaticString resourceName)
    {
        lock (InterpreterContext)
        {
            this.BindInterpreterContext(resourceName);

            try
            {
                return (float)Interpreter.Execute(this.baseValueFormulaTokens, InterpreterContext);
            }
            catch (Exception ex)
            {
                Diagnostics.LogException(ex);
                return 0;
            }
        }
    }

    /// <summary>
    /// Must be called while holding the InterpreterContext lock, as both callers do, because it
    /// clears and refills the shared context. The definition is looked up again by resource name
    /// rather than taken from this instance.
    /// </summary>
    private void BindInterpreterContext(StaticString resourceName)
    {
        ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
        Diagnostics.Assert(tradingManagementService != null);

        TradableDefinition tradableDefinition = TradableResourceDefinition.GetTradableDefinition(resourceName);
        Diagnostics.Assert(tradableDefinition != null);

        TradableSubCategory tradableSubCategory;
        if (tradingManagementService.TryGetTradableSubCategory(tradableDefinition.SubCategory.Name, out tradableSubCategory) == false)
        {
            Diagnostics.LogError("Could not retrieve Category {0}", tradableDefinition.Category.Name);
            // This early return leaves the context as it was, so the caller executes its formula
            // with whatever was registered before.
            return;
        }

        IGameService gameService = Services.GetService<IGameService>();
        Diagnostics.Assert(gameService != null);

        var game = gameService.Game as Game;
        Diagnostics.Assert(game != null);

        var galaxy = game.Galaxy;
        Diagnostics.Assert(galaxy != null);

        int discoveredDepositCount = 0;
        int exploitedDepositCount = 0;

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Diagnostics.Assert(colonizedStarSystemRepositoryService != null);

        // Each deposit of this resource on any planet counts as discovered. It also counts as
        // exploited when some colonized system at the same node is in Colony state, and the break
        // stops a second colony from counting it twice. Example: a node with two matching deposits
        // and one colony gives 2 discovered and 2 exploited.
        foreach (StarSystemNode starSystemNode in galaxy.StarSystemNodes)
        {
            for (int iPlanet = 0; iPlanet < starSystemNode.Planets.Count; iPlanet++)
            {
                var planet = starSystemNode.Planets[iPlanet];
                for (int iResourceDeposit = 0; iResourceDeposit < planet.ResourceDeposits.Count; iResourceDeposit++)
                {
                    ResourceDeposit depositAtCenter = planet.ResourceDeposits[iResourceDeposit];
                    if (depositAtCenter.Definition.RelatedResourceDefinition.Name == resourceName)
                    {
                        discoveredDepositCount++;
                        foreach (var colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(starSystemNode.NodePosition))
                        {
                            if (colonizedStarSystem.State == StarSystemState.Colony)
                            {
                                exploitedDepositCount++;
                                break;
                            }
                        }
                    }
                }
            }
        }

        float totalBankAccount = 0.0f;
        float totalNetEmpireMoney = 0.0f;
        var empiresWithResourceNet = 0;
        // The totals cover major empires only, and the averages divide by their count.
        foreach (var majorEmpire in game.EnumerableMajorEmpires)
        {
            totalBankAccount += majorEmpire.GetPropertyValue(SimulationProperties.Empire.BankAccount);
            totalNetEmpireMoney += majorEmpire.GetPropertyValue(SimulationProperties.Empire.NetEmpireMoney);
        }
        
        var averageBankAccount = totalBankAccount / game.MajorEmpiresCount;
        var averageNetEmpireMoney = totalNetEmpireMoney / game.MajorEmpiresCount;

        // Unlike the totals, this loop walks every empire in game.Empires and counts those whose
        // treasury reports a stock above zero for the resource; empires without a treasury are
        // skipped.
        for (int i = 0; i < game.Empires.Length; i++)
        {
            var empire = game.Empires[i];
            DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            float value;
            if (departmentOfTheTreasury == null || !departmentOfTheTreasury.TryGetResourceStockValue(empire, resourceName, out value, false) || value <= 0.0f)
                continue;

            empiresWithResourceNet++;
        }    
        

        // The names registered here are the variables the formulas can refer to.
        InterpreterContext.Clear();
        InterpreterContext.Register("Marketplace", tradingManagementService.SimulationObject);
        InterpreterContext.Register("SubCategory", tradableSubCategory.SimulationObject);
        InterpreterContext.Register("DiscoveredDepositCount", discoveredDepositCount);
        InterpreterContext.Register("ExploitedDepositCount", exploitedDepositCount);
        InterpreterContext.Register("NumberOfMajorEmpires", game.MajorEmpiresCount);
        InterpreterContext.Register("TotalBankAccount", totalBankAccount);
        InterpreterContext.Register("AverageBankAccount", averageBankAccount);
        InterpreterContext.Register("TotalNetEmpireMoney", totalNetEmpireMoney);
        InterpreterContext.Register("AverageNetEmpireMoney", averageNetEmpireMoney);
        InterpreterContext.Register("EmpiresWithResourceNet", empiresWithResourceNet);
    }

    #endregion
}
