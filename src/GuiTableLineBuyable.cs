/// <summary>
/// Exposes a table line to trading code through ITradableItem: GuiTradable is the bound data cast
/// to IGuiTradable, null for other data, and Toggle is the line's selection toggle.
/// </summary>
public class GuiTableLineBuyable : GuiTableLine, ITradableItem
{
    #region ITradableItem implementation

    public IGuiTradable GuiTradable
    {
        get { return this.Data as IGuiTradable; }
    }

    public AgeControlToggle Toggle
    {
        get { return this.SelectionToggle; }
    }

    #endregion
}
