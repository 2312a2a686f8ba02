/*
 * Marketplace entry for a resource for sale. It fetches the shared GuiResource for the tradable's
 * resource name and forwards title, category, tooltip and image to it, with color taken for the
 * player's empire.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// The GuiBuyable implementation for resources.
/// </summary>
public class GuiBuyableResource : GuiBuyable
{
    #region Constructor
    public GuiBuyableResource(Tradable tradable)
        : base(tradable)
    {
        TradableResource tradableResource = tradable as TradableResource;
        Gui.AssertNotNull(tradableResource);
        Gui.Assert(!string.IsNullOrEmpty(tradableResource.ResourceName));

        // The resource name is asserted to be non-empty before this lookup.
        this.GuiResource = Gui.GuiWrapperProviderService.GetGuiResource(tradableResource.ResourceName);
        Gui.AssertNotNull(this.GuiResource);
    }
    #endregion

    #region GuiWrapper Implementation
    public GuiResource GuiResource { get; private set; }
    #endregion

    #region IGuiWrapper Members

    public override string Title
    {
        get 
        {
            return this.GuiResource.Title;
        }
    }

    public override string Category
    {
        get 
        {
            return this.GuiResource.Category;
        }
    }

    public override Color Color
    {
        get 
        {
            // The resource color depends on the viewing empire, so the player's empire is passed
            // in.
            return this.GuiResource.GetColor(Gui.PlayerEmpire);
        }
    }

    public override string TooltipClass
    {
        get 
        {
            return this.GuiResource.TooltipClass;
        }
    }

    public override object TooltipTarget
    {
        get
        {
            return this.GuiResource;
        }
    }

    public override bool ShowSmallIcon
    {
        get
        {
            // Unlike the base class, resources show a small icon.
            return true;
        }
    }
    #endregion

    #region Methods
    public override Texture2D GetImage(Cyrotor.StaticString size)
    {
        return this.GuiResource.GetImage(size);
    }
    #endregion


    protected override float GetTradableValue(int quantity)
    {
        // Buyout value for the requested quantity, which can be more than one for resources.
        return this.Tradable.GetValue(TradableTransactionType.Buyout, quantity);
    }
}
