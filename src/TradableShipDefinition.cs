/*
 * Prices ships for the market. The definition used for a ship comes from its design's role.
 * GetShipBaseValue evaluates this definition's BasePrice formula in the locked shared interpreter
 * context, with Marketplace, the role's SubCategory and the Ship simulation object bound. It
 * returns 0 when the subcategory is missing or the formula throws.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;


[DebuggerDisplay("TradableShip {Name}")]
public class TradableShipDefinition : TradableDefinition
{
    #region Static Readonly

    public static readonly StaticString ReadOnlyTradableCategoryDefinitionName = "TradableCategoryShip";

    #endregion

    #region Methods

    public static TradableShipDefinition GetTradableDefinition(ShipRoleDefinition role)
    {
        // Null when the role has no tradable definition or that definition is not a ship
        // definition.
        return role.TradableDefinition as TradableShipDefinition;
    }

    public override float GetTradableBaseValue(object parameter)
    {
        var ship = parameter as Ship;
        // This is only asserted: a non-Ship parameter reaches GetShipBaseValue as null and throws
        // there on ship.ShipDesign.
        Diagnostics.Assert(ship != null);

        return this.GetShipBaseValue(ship);
    }

    private float GetShipBaseValue(Ship ship)
    {
        var tradingManagementService = Services.GetService<ITradingManagementService>();
        Diagnostics.Assert(tradingManagementService != null);

        var tradableDefinition = TradableShipDefinition.GetTradableDefinition(ship.ShipDesign.Role);
        Diagnostics.Assert(tradableDefinition != null);

        TradableSubCategory tradableSubCategory;
        if (tradingManagementService.TryGetTradableSubCategory(tradableDefinition.SubCategory.Name, out tradableSubCategory) == false)
        {
            return 0;
        }

        float result;

        lock (InterpreterContext)
        {
            InterpreterContext.Clear();
            InterpreterContext.Register("Marketplace", tradingManagementService.SimulationObject);
            InterpreterContext.Register("SubCategory", tradableSubCategory.SimulationObject);
            InterpreterContext.Register("Ship", ship.SimulationObject);

            try
            {
                result = (float)Interpreter.Execute(this.baseValueFormulaTokens, InterpreterContext);
            }
            catch (Exception ex)
            {
                Diagnostics.LogException(ex);
                result = 0;
            }
        }

        return result;
    }

    #endregion
}
