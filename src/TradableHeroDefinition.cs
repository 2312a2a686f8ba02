/*
 * Prices heroes for the market. GetTradableDefinition maps a hero class reference to a tradable
 * definition name. GetTradableBaseValue picks the level to price at: the academy level for a bare
 * HeroDefinition, or the hero's own level for a Hero, minus its ship's repair cost when the hero
 * belongs to an empire. GetHeroBaseValue evaluates the BasePrice formula in the shared interpreter
 * context with Marketplace, SubCategory and Level bound.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;


[DebuggerDisplay("TradableHero {Name}")]
public class TradableHeroDefinition : TradableDefinition
{
    #region Static Readonly
    public static readonly StaticString ReadOnlyTradableDefinitionName = "TradableHero";

    public static readonly StaticString ReadOnlyTradableCategoryDefinitionName = "TradableCategoryHero";
    #endregion

    #region Methods
    public static TradableHeroDefinition GetTradableDefinition(HeroDefinition heroDefinition)
    {
        var classReference = (string)heroDefinition.ClassReference;

        var database = Databases.GetDatabase<TradableDefinition>();
        Diagnostics.Assert(database != null);

        var heroClass = "HeroClass";

        // This is only asserted; Remove below strips the prefix length regardless. For example,
        // "HeroClassX" becomes "X" and the name looked up is "TradableHeroX".
        Diagnostics.Assert(classReference.StartsWith(heroClass), "'{0}' doesn't start with '{1}'", classReference, heroClass);

        var shortClass = classReference.Remove(0, heroClass.Length);

        var definitionName = string.Format("TradableHero{0}", shortClass);
        TradableDefinition tradableDefinition;
        if (database.TryGetValue(definitionName, out tradableDefinition) == false)
            return default(TradableHeroDefinition);

        return tradableDefinition as TradableHeroDefinition;
    }

    public override float GetTradableBaseValue(object parameter)
    {
        if (parameter is HeroDefinition)
        {
            var heroDefinition = parameter as HeroDefinition;

            IGameService gameService = Services.GetService<IGameService>();
            Diagnostics.Assert(gameService != null);

            var game = gameService.Game as Game;
            Diagnostics.Assert(game != null);

            var academy = game.Academy;
            Diagnostics.Assert(academy != null);

            return this.GetHeroBaseValue(heroDefinition, academy.Level);
        }

        if (parameter is Hero)
        {
            var hero = parameter as Hero;
            var value = this.GetHeroBaseValue(hero.Definition, hero.Level);

            // Example: a formula value of 300 with a repair cost of 120 gives 180, while a repair
            // cost of 400 gives -100, which Math.Max raises to 0. A hero with no empire skips the
            // deduction.
            if (hero.Empire != null)
                value -= DepartmentOfTheTreasury.GetRepairCost(hero.Empire, hero.Ship);

            return Math.Max(0, value);
        }

        // Any other parameter type, including null, is priced at 0.
        return 0;
    }

    private float GetHeroBaseValue(HeroDefinition heroDefinition, int level)
    {
        var tradingManagementService = Services.GetService<ITradingManagementService>();
        Diagnostics.Assert(tradingManagementService != null);

        // The subcategory comes from the definition found for the hero's class, while the formula
        // tokens evaluated below are this instance's.
        var tradableDefinition = GetTradableDefinition(heroDefinition);
        Diagnostics.Assert(tradableDefinition != null);

        TradableSubCategory tradableSubCategory;
        if (tradingManagementService.TryGetTradableSubCategory(tradableDefinition.SubCategory.Name, out tradableSubCategory) == false)
            return 0;

        float result;

        // The lock stops another evaluation from clearing or re-registering the shared context
        // between these registrations and Execute.
        lock (InterpreterContext)
        {
            InterpreterContext.Clear();
            InterpreterContext.Register("Marketplace", tradingManagementService.SimulationObject);
            InterpreterContext.Register("SubCategory", tradableSubCategory.SimulationObject);
            InterpreterContext.Register("Level", level);

            try
            {
                result = (float)Interpreter.Execute(this.baseValueFormulaTokens, InterpreterContext);
            }
            catch (Exception ex)
            {
                // A formula failure is logged and prices the hero at 0 instead of propagating.
                Diagnostics.LogException(ex);
                result = 0;
            }
        }

        return result;
    }
    #endregion
}
