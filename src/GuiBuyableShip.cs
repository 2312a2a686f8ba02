/*
 * Marketplace entry for a ship for sale. It wraps the tradable's ship in a GuiShip, forwards
 * title, category, color, tooltip and image to it, and exposes the ship's power, health, movement,
 * command points and manpower for display. Pricing and history come from GuiBuyable.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// The GuiBuyable implementation for Ships.
/// </summary>
public class GuiBuyableShip : GuiBuyable
{
    #region Constructor
    public GuiBuyableShip(Tradable tradable)
        : base(tradable)
    {
        // Asserts that the tradable is a TradableShip carrying a ship before wrapping it.
        TradableShip tradableShip = tradable as TradableShip;
        Gui.AssertNotNull(tradableShip);
        Gui.AssertNotNull(tradableShip.Ship);

        this.GuiShip = new GuiShip(tradableShip.Ship);
        Gui.AssertNotNull(this.GuiShip);
    }
    #endregion

    #region GuiWrapper implementation
    public override int Quantity
    {
        get
        {
            // in the current context the quantity for ships is always one.
            return 1;
        }
    }

    public GuiShip GuiShip { get; private set; }
    #endregion


    #region GuiShip Role & Size
    public string Role
    {
        get
        {
            return this.GuiShip.Role;
        }
    }

    public string Size
    {
        get
        {
            return this.GuiShip.Size;
        }
    }
    #endregion

    #region Various properties
    public float OffensiveMilitaryPower
    {
        get
        {
            // Read straight from the ship's properties, with no shown-multiplier scaling.
            return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.OffensiveMilitaryPower);
        }
    }

    public float DefensiveMilitaryPower
    {
        get
        {
            return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.DefensiveMilitaryPower);
        }
    }

    public float Health
    {
        get 
        {
            // A ship for sale reports its maximum health, not its current health.
            return this.GuiShip.MaximumHealth;
        }
    }

    public float Movement
    {
        get
        {
            // Maximum movement, the same as Manpower below, which uses maximum manpower.
            return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumMovement);
        }
    }

    public float CommandPoints
    {
        get
        {
            return this.GuiShip.CommandPoints;
        }
    }

    public float Manpower
    {
        get
        {
            return this.GuiShip.Ship.GetPropertyValue(SimulationProperties.Ship.MaximumShipManpower);
        }
    }
    #endregion

    #region IGuiWrapper Members

    public override string Title
    {
        get 
        {
            return this.GuiShip.Title;
        }
    }

    public override string Category
    {
        get { return this.GuiShip.Category; }
    }

    public override Color Color
    {
        get 
        {
            return this.GuiShip.Color;
        }
    }

    public override string TooltipClass
    {
        get 
        {
            return this.GuiShip.TooltipClass;
        }
    }

    public override object TooltipTarget
    {
        get
        {
            // Tooltips target the GuiShip rather than the Tradable.
            return this.GuiShip;
        }
    }

    public override bool ShowInspectButton
    {
        get
        {
            return true;
        }
    }
    #endregion

    #region Methods
    public override Texture2D GetImage(Cyrotor.StaticString size)
    {
        return this.GuiShip.GetImage(size);
    }
    #endregion


    protected override float GetTradableValue(int quantity)
    {
        // Buyout value for the requested quantity, even though Quantity always reports 1.
        return this.Tradable.GetValue(TradableTransactionType.Buyout, quantity);
    }
}
