/// <summary>
/// Shows a garrison's money upkeep in a table cell and refreshes it when the garrison raises
/// Refreshed. The GuiGarrison setter moves the event subscription from the old garrison to the new
/// one. Bind sets it only for GuiGarrison data, and Unbind sets it to null to unsubscribe.
/// </summary>
public class GuiTableCellUpkeep : GuiTableCell
{
    #region Fields

    public AgePrimitiveLabel Label;

    private GuiGarrison privateGuiGarrison;

    #endregion

    #region Properties

    public GuiGarrison GuiGarrison
    {
        get { return this.privateGuiGarrison; }
        private set
        {
            if (this.privateGuiGarrison != null)
            {
                this.privateGuiGarrison.Garrison.Refreshed -= this.Garrison_Refreshed;
            }

            this.privateGuiGarrison = value;
            if (this.privateGuiGarrison != null)
            {
                this.privateGuiGarrison.Garrison.Refreshed += this.Garrison_Refreshed;
            }
        }
    }
    #endregion

    #region IGuiPanelHelper implementation

    public override void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
    {
        base.Bind(columnInfo, data, false);

        // Other data leaves the garrison and tooltip unset, so Refresh does not touch the label.
        if (data is GuiGarrison)
        {
            this.Tooltip.Content = "%FleetUpkeepDescription";
            this.GuiGarrison = data as GuiGarrison;
        }
    }

    public override void Refresh()
    {
        base.Refresh();

        if (this.GuiGarrison != null)
        {
            this.Label.Text = Gui.FormatMoneyUpkeep("GarrisonMoneyUpkeep", this.GuiGarrison.Upkeep, this.ColumnInfo.DigitsNumber);
        }
    }

    public override void Unbind()
    {
        this.GuiGarrison = null;

        base.Unbind();
    }
    #endregion

    #region Callbacks

    private void Garrison_Refreshed(object sender)
    {
        // Events that arrive while the cell is hidden are dropped; the label updates on the next
        // explicit refresh.
        if (!this.Shown)
        {
            return;
        }

        this.Refresh();
    }
    #endregion
}
