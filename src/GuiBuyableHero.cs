/*
 * Marketplace entry for a hero for sale. It wraps the tradable's hero in a GuiHero and forwards
 * title, category, color, tooltip and image to it, while pricing and history come from GuiBuyable.
 * The extra properties expose the hero's level, affinity, class, politics and mastery levels for
 * display.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The GuiBuyable implementation for Heroes.
/// </summary>
public class GuiBuyableHero : GuiBuyable
{
	#region Constructor
	public GuiBuyableHero(Tradable tradable)
		: base(tradable)
	{
        // Asserts that the tradable is a TradableHero carrying a hero before wrapping it.
        TradableHero tradableHero = tradable as TradableHero;
        Gui.AssertNotNull(tradableHero);
        Gui.AssertNotNull(tradableHero.Hero);

        this.GuiHero = new GuiHero(tradableHero.Hero);
        Gui.AssertNotNull(this.GuiHero);
    }
    #endregion

    #region GuiWrapper Implementation
    public GuiHero GuiHero { get; private set; }

    public override int Quantity
    {
        get 
        {
            // in the current context the quantity for heroes is always one.
            return 1;
        }
    }
    #endregion
    
    #region Props etc.
    public float Level
    {
        get 
        {
            return this.GuiHero.Level; 
        }
    }

    public GuiHeroProperty Affinity
    {
        get
        {
            return this.GuiHero.HeroAffinity;
        }
    }

    public GuiHeroProperty Class
    {
        get
        {
            return this.GuiHero.HeroClass;
        }
    }

    public GuiShip Ship
    {
        get 
        {
            // Builds a new GuiShip on every read instead of keeping one.
            return new GuiShip(this.GuiHero.Ship);
        }
    }

    public GuiPolitics Politics
    {
        get
        {
            return this.GuiHero.HeroPolitics;
        }
    }

    public string MasteryWit
    {
        get
        {
            // Current over maximum mastery, so level 2 of 5 gives "2/5". The other mastery getters
            // follow the same pattern.
            return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryWit), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryWit));
        }
    }

    public string MasteryLabour
    {
        get
        {
            return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryLabour), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryLabour));
        }
    }

    public string MasteryCommand
    {
        get
        {
            return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryCommand), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryCommand));
        }
    }

    public string MasteryCuriosity
    {
        get
        {
            return string.Format("{0}/{1}", this.GuiHero.GetMasteryLevel(SimulationProperties.Hero.HeroMasteryCuriosity), this.GuiHero.GetMaximumMasteryLevel(SimulationProperties.Hero.HeroMasteryCuriosity));
        }
    }
    #endregion

    #region IGuiWrapper Members

    public override string Title
    {
        get 
        {
            return this.GuiHero.Title;
        }
    }

    public override string Category
    {
        get { return this.GuiHero.Category; }
    }

    public override Color Color
    {
        get 
        {
            return this.GuiHero.Color;
        }
    }

    public override string TooltipClass
    {
        get 
        {
            return this.GuiHero.TooltipClass;
        }
    }

    public override object TooltipTarget
    {
        get
        {
            // Tooltips target the GuiHero rather than the Tradable that the base class uses.
            return this.GuiHero;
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
        return this.GuiHero.GetImage(size);
    }
    #endregion


    protected override float GetTradableValue(int quantity)
    {
        // Buyout value for the requested quantity, even though Quantity always reports 1.
        return this.Tradable.GetValue(TradableTransactionType.Buyout, quantity);
    }
}
